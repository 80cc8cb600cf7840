/*
 * Routes the inherited OnClick call to a serialized Unity button event, so listeners assigned in
 * the inspector handle the click.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class GenericInteractableButton : InteractableButton
{
    [SerializeField]
    private Button.ButtonClickedEvent onClick;

    public override void OnClick()
    {
        onClick.Invoke();
    }
}
