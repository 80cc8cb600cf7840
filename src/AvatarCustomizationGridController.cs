/*
 * Holds the profile controller that grid items fetch in their Start, plus a state flag that items
 * set to true when they are clicked.
 */
using UnityEngine;

public class AvatarCustomizationGridController : MonoBehaviour
{
    [SerializeField]
    private HUBProfileController _profileController;
    private bool _currentState = false;

    public void Start()
    {
    }

    public void SetGridState(bool state)
    {
        _currentState = state;
    }

    public HUBProfileController GetProfileController()
    {
        return _profileController;
    }
}
