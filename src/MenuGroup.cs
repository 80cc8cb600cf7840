using UnityEngine;
/// <summary>
/// Open/close logic for a collection of UI elements.
/// </summary>
[RequireComponent(typeof(MenuGroupAnimation))]
[RequireComponent(typeof(CanvasGroup))]
[RequireComponent(typeof(RectTransform))]
public class MenuGroup : MonoBehaviour
{
    /// <summary>
    /// Flag to determine if it's open or not.
    /// </summary>
    private bool isOpen = false;
    /// <summary>
    /// Menu animation we will use to open/close menu groups.
    /// </summary>
    private MenuGroupAnimation _menuAnimation;
    /// <summary>
    /// Canvas group we need to use locking UI elements while transitions occur.
    /// </summary>
    private CanvasGroup _canvasGroup;
    /// <summary>
    /// Our main rect transform.
    /// </summary>
    private RectTransform _rectTransform;

    /// <summary>
    /// Property to get the open/close state.
    /// </summary>
    public bool IsOpen { get { return isOpen; } }

    /// <summary>
    /// Use this for initialization.
    /// </summary>
    private void Awake()
    {
        _menuAnimation= GetComponent<MenuGroupAnimation>();
        _canvasGroup = GetComponent<CanvasGroup>();
        _rectTransform = GetComponent<RectTransform>();
    }

    /// <summary>
    /// Opens the menu group.
    /// </summary>
    public void Open()
    {
        // The state flag is set before the animation starts, so IsOpen reflects the target state
        // during transitions.
        isOpen = true;
        _menuAnimation.Open();
        // Blocking raycasts only while open keeps a closing or hidden group from catching clicks.
        _canvasGroup.blocksRaycasts = true;
    }

    /// <summary>
    /// Closes the menu group.
    /// </summary>
    public void Close(bool force = false)
    {
        isOpen = false;
        _menuAnimation.Close(force);
        _canvasGroup.blocksRaycasts = false;
    }
}
