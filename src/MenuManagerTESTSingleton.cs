/*
 * Lazily finds a scene instance with FindObjectOfType and caches it statically, looking again
 * whenever the cached object is null or destroyed; it also carries a settable main menu
 * controller.
 */
using UnityEngine;

public class MenuManagerTESTSingleton : MonoBehaviour
{
    private static MenuManagerTESTSingleton s_Instance;

    public MainMenuController _mainMenuController { get; set; }
    public static MenuManagerTESTSingleton instance
    {
        get
        {
            if (s_Instance == null)
            {
                s_Instance = FindObjectOfType(typeof(MenuManagerTESTSingleton)) as MenuManagerTESTSingleton;
            }
            return s_Instance;
        }
    }
}
