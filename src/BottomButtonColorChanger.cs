/*
 * Shows only one of a group of bottom buttons as selected. Hovering an unselected button previews
 * enabledColor, and a click makes it the selection and dims the previous one. The selection is
 * held in a static field shared by every instance, and a startEnabled button seeds it in Start.
 * Clicks are ignored while the main menu controller reports navigation busy; otherwise they mark
 * it busy under this component's ID and close any open NPC popup.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Object = UnityEngine.Object;

//Attached to bottom buttons to change color based off the enabled/disabled state
[RequireComponent(typeof(Button))]
public class BottomButtonColorChanger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
	private const string BOTTOMBUTTON_ID = "BottomButtonColorChanger";
    public Color enabledColor;
    public Color disabledColor;
    public bool startEnabled = false;
	Button thisButton;
	static Button currentlySelectedButton; //Static is used to make sure disabling happens across all available buttons

    void Start()
    {
		thisButton = GetComponent<Button>();
        if (startEnabled)
        {
            thisButton.targetGraphic.color = enabledColor;
            currentlySelectedButton = thisButton;
        }
        else
        {
			thisButton.targetGraphic.color = disabledColor;
        }

    }

    public void OnPointerEnter(PointerEventData eventData) 
	{
		// Hover only affects unselected buttons, so exiting never dims the selected one back to
		// disabledColor.
		if(thisButton != currentlySelectedButton)
			thisButton.targetGraphic.color = enabledColor;
    }

	public void OnPointerExit(PointerEventData eventData) 
	{
        if (thisButton != currentlySelectedButton)
            thisButton.targetGraphic.color = disabledColor;
    }

	public void OnPointerClick(PointerEventData eventData) 
	{
		if( ManagerSingleton<RainierManager>.instance._mainMenuController.navBusy )
			return;
		
		ManagerSingleton<RainierManager>.instance._mainMenuController.SetBusy( true, BOTTOMBUTTON_ID );
		
		thisButton.targetGraphic.color = enabledColor;
		
		if(currentlySelectedButton && currentlySelectedButton != thisButton)
			currentlySelectedButton.targetGraphic.color = disabledColor;
		
		currentlySelectedButton = thisButton;

		CurrentlyOpenNPCPopup.CloseCurrentlyOpen();
	}
}
