/*
 * Switches which serialized menu objects are active: primary menus behave as exclusive tabs, and
 * auxiliary menus share one popover panel that toggles open and closed.
 */
using System.Collections.Generic;
using UnityEngine;

public class DebugFooterControls : MonoBehaviour
{
    [SerializeField] private List<GameObject> auxiliaryMenus = new List<GameObject>();
    [SerializeField] private List<GameObject> primaryMenus = new List<GameObject>();
    [SerializeField] private GameObject auxiliaryPopoverPanel;
    
    /// <summary>
    /// Passing a menu that is not in primaryMenus hides every listed menu.
    /// </summary>
    public void ShowPrimaryMenu(GameObject primaryMenu)
    {
        foreach (var menu in primaryMenus)
        {
            menu.SetActive(menu == primaryMenu);
        }
    }
    
    public void ToggleAuxiliaryMenu(GameObject auxiliaryMenu)
    {
        // While the panel is open, any call just closes it, whichever menu was passed.
        if (auxiliaryPopoverPanel.activeSelf)
        {
            auxiliaryPopoverPanel.SetActive(false);
            return;
        }
        
        foreach (var menu in auxiliaryMenus)
        {
            menu.SetActive(menu == auxiliaryMenu);
        }
        
        auxiliaryPopoverPanel.SetActive(true);
    }
    

}
