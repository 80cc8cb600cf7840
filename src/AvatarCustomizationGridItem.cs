/*
 * Makes one category tile in the avatar customization grid. Start finds the new-item badge and
 * hides it, fetches the profile controller from the grid controller and wires the button's click
 * to OnCustomizationTypeSelected. A click clears the badge if it was flagged, marks the grid state
 * and tells the profile controller which category to show.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class AvatarCustomizationGridItem : MonoBehaviour
{
    [SerializeField]
    private AvatarCustomizationGridController _gridController;
    [SerializeField]
    private SharedSDKUtils.AvatarCustomizationType _type = SharedSDKUtils.AvatarCustomizationType.OTHER;
    private HUBProfileController _profileController;

    private GameObject _newCustomizationsObject;
    private bool _hasNewItems = false;
    private Button _localButton;

    public IEnumerator Start()
    {
        // Requires a child named NewItemIcon and a Button on this object.
        _newCustomizationsObject = _CoreUtils.FindChildByName(gameObject, "NewItemIcon");
        _localButton = gameObject.GetComponent<Button>();
        _hasNewItems = false;

        _newCustomizationsObject.SetActive(false);
        // _gridController must be assigned before Start, because it is read here without a check.
        _profileController = _gridController.GetProfileController();

        _localButton.onClick.AddListener(OnCustomizationTypeSelected);

        yield return null;
    }

    public void OnCustomizationTypeSelected()
    {
        if (_hasNewItems)
        {
            _hasNewItems = false;
            _newCustomizationsObject.SetActive(false);
        }

        if (_gridController)
        {
            _gridController.SetGridState(true);
        }

        if (_profileController)
        {
            // The enum value, cast to int, is passed as both the category and the state.
            _profileController.SelectCategory((int)_type);
            _profileController.SetState((int)_type);
        }
    }
}
