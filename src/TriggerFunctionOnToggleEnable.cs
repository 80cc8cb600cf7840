/*
 * Invokes a parameterless event whenever ToggleChanged receives true; false is ignored.
 */
using LANNOLIX.Events;
using UnityEngine;
using UnityEngine.UI;

public class TriggerFunctionOnToggleEnable : MonoBehaviour
{
    [SerializeField]
    private Button.ButtonClickedEvent onToggleEnabled;

    public void ToggleChanged(bool isOn)
    {
        if(isOn)
        {
            onToggleEnabled.Invoke();
        }
    }
}
