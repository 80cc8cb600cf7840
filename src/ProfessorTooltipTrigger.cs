/*
 * Method for a UI event that shows the overlay manager's shared professor tooltip, using this
 * component's bodyID.
 */
using UnityEngine;

public class ProfessorTooltipTrigger : MonoBehaviour
{
    [Header("Assign ShowTooltip to the UI Event, such as OnClick")]
    [SerializeField] public string bodyID;
    
    public void ShowTooltip()
    {
        ManagerSingleton<OverlayManager>.instance.professorTooltip.ActivateWithText(bodyID);
    }
}
