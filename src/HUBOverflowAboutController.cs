/*
 * About screen handlers in the hub overflow menu; only OnClickDaldedorCom acts, opening an
 * external web page.
 */
using UnityEngine;

public class HUBOverflowAboutController : HUBScreenController
{
    public void OnClickSharingInfo()
    {
        
    }
    public void OnClickDaldedorCom()
    {
        Application.OpenURL("https://www.publisher.example");
    }
    public void OnClickCredits()
    {
        
    }
}
