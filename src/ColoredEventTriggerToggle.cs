/*
 * A color-changing toggle that also fires an inspector-assigned click event each time it turns on,
 * after the base handling runs.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ColoredEventTriggerToggle : GraphicColorChangeToggle
{
    [SerializeField] private Button.ButtonClickedEvent OnToggleEnabled;
    protected override void OnToggleChanged(bool isOn)
    {
        base.OnToggleChanged(isOn);

        if(isOn)
            OnToggleEnabled.Invoke();
    }
}
