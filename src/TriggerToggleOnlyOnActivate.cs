using UnityEngine;
using UnityEngine.UI;

// checks when toggle has changed
// if that value is "on".... InvokeUnityEvent
// This is meant to only respond to toggles that get turned ON based on the changed event, as opposed to being turned
// off as well
[RequireComponent(typeof(Toggle))]
public class TriggerToggleOnlyOnActivate : MonoBehaviour
{
    [SerializeField] private Toggle.ToggleEvent onToggleEnabled;

    /// <summary>
    /// Only an "on" change fires the event, so switching the toggle off does nothing here.
    /// </summary>
    public void OnToggleChanged(bool isOn)
    {
        if (isOn)
            onToggleEnabled.Invoke(isOn);
    }
}
