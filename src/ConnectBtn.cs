/*
 * Holds references to a text input, a toggle and a status label, and exposes a connect handler for
 * UI wiring.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ConnectBtn : MonoBehaviour
{
    //Main connect fields
    public TMP_InputField input;
    public Toggle toggle;
    public TextMeshProUGUI status;

    public void ConnectToServer()
    {

    }
}
