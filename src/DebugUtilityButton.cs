// The game's own debug overlay: a plain labelled button in a panel header.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class DebugUtilityButton : DebugLayoverUiElement<DebugUtilityButton.SetupParams>
{
    [Serializable]
    public class SetupParams : DebugLayoverUiElementSetup<DebugUtilityButton>
    {
        [SerializeField] private UnityEvent onClick;

        /// <summary>
        /// The label serves as both display and access name.
        /// </summary>
        public SetupParams(string label, UnityEvent onClick) : base(label, label)
        {
            this.onClick = onClick ?? new UnityEvent();
        }

        public SetupParams(string label, Action onClick) : base(label, label)
        {
            this.onClick = new UnityEvent();
            // With a null action the event simply has no listeners, and Invoke does nothing.
            if (onClick != null) this.onClick.AddListener(() => onClick());
        }

        public void Invoke()
        {
            onClick?.Invoke();
        }
    }

    [SerializeField] private Button button;

    protected override void CustomSetup(SetupParams uiSetup)
    {
        // The pooled button may have served another model, so its runtime listeners are removed
        // before this model's Invoke is added; persistent listeners set in the inspector are not
        // affected.
        button.onClick.RemoveAllListeners();
        button.onClick.AddListener(uiSetup.Invoke);
    }

    protected override void CustomCleanup()
    {
        button.onClick.RemoveAllListeners();
    }
}
