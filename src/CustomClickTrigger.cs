/*
 * Raises OnClick, passing itself, for pointer clicks made with the configured inputType button
 * while allowClick is true; subclasses can override ProcessClick to change what an accepted click
 * does.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class CustomClickTrigger : MonoBehaviour, IPointerClickHandler
{
    public CustomClickTriggerEvent OnClick = new CustomClickTriggerEvent();
    public int index;
    public bool allowClick = true;
    public PointerEventData.InputButton inputType;

    public void OnPointerClick(PointerEventData eventData)
    {
        if (allowClick && (eventData.button == this.inputType))
        {
            this.ProcessClick();
        }
    }

    protected virtual void ProcessClick()
    {
        CustomClickTriggerEvent onClick = this.OnClick;
        if (onClick != null)
        {
            onClick.Invoke(this);
        }
    }
}
