// The game's own debug overlay: an empty row of a set height between groups of rows.
using UnityEngine;
using UnityEngine.UI;

public class DebugVerticalSpacer : DebugLayoverUiElement<DebugVerticalSpacer.SetupParams>
{
    public class SetupParams : DebugLayoverUiElementSetup<DebugVerticalSpacer>
    {
        public SetupParams(float height) : base(string.Empty, string.Empty)
        {
            Height = height;
        }

        public float Height { get; }
    }

    [SerializeField] private LayoutElement layoutElement;

    protected override void CustomSetup(SetupParams uiSetup)
    {
        if (layoutElement) layoutElement.preferredHeight = uiSetup.Height;
    }

    protected override void CustomCleanup()
    {
    }
}
