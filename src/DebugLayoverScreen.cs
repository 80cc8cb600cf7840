/*
 * Base for debug screens whose visibility is the active state of a serialized canvas's GameObject;
 * subclasses supply a header title and may override the refresh hook.
 */
using UnityEngine;

public abstract class DebugLayoverScreen : DebugLayoverUiGroup
{
    [SerializeField]
    protected Canvas screenCanvas;

    public override bool IsVisible => screenCanvas.gameObject.activeSelf;
    public override void SetVisibility(bool isVisible)
    {
        screenCanvas.gameObject.SetActive(isVisible);
    }

    public abstract string HeaderTitle { get; }
    
    public void Refresh()
    {
        Refresh_Custom();
    }

    protected virtual void Refresh_Custom()
    {
        
    }
}
