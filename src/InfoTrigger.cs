/*
 * Opens the shared info popup with the header and body IDs set in the inspector, and is meant to
 * be bound to a UI event.
 */
using UnityEngine;

public class InfoTrigger : MonoBehaviour
{
    [Header("Assign ShowTooltip to the UI Event, such as OnClick")]
    [SerializeField] public string headerID;
    [SerializeField] public string bodyID;
    public void ShowTooltip()
    {
        OverlayManager.instance.infoPopup.ActivateWithText(headerID, bodyID);
    }
}
