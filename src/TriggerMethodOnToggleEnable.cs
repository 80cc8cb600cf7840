/*
 * Fires onToggleEnabled when a toggle's value becomes true; turning the toggle off does nothing.
 */
using UnityEngine;
using UnityEngine.Events;

public class TriggerMethodOnToggleEnable : MonoBehaviour
{

    [SerializeField]
    UnityEvent onToggleEnabled;

    public void ToggleValueChanged(bool newValue)
    {
        if(newValue)
        {
            onToggleEnabled.Invoke();
        }
    }
}
