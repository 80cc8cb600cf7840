/*
 * A labelled block of text whose content is pulled from a delegate each time it is refreshed. Its
 * preferred height comes from the setup packet.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DebugMessage : DebugLayoverUiElement<DebugMessage.SetupParams>
{
    public delegate string GetDefaultMessage();

    public class SetupParams : DebugLayoverUiElementSetup<DebugMessage>
    {
        /// <summary>
        /// Called on setup, on each UpdateTextWithMessageGetter, in the editor panel and by
        /// GetDescription, so it must not be null.
        /// </summary>
        public                       DebugMessage.GetDefaultMessage defaultMessageGetter;

        public float                 Height     { get; private set; }

        public SetupParams(string displayName, string accessName, float height, GetDefaultMessage startMessageGetter) : base(displayName: displayName, accessName: accessName)
        {
            this.defaultMessageGetter = startMessageGetter;
            Height                    = height;
        }

        public override void RenderToEditorPanel(IEasyDebugEditorPanelRenderer ezDebugEditor)
        {
            GUILayout.TextArea(defaultMessageGetter.Invoke());
        }

        public static SetupParams CreateStaticInfoMessage(string msg)
        {
            // Wraps the fixed string in a getter so that static and dynamic messages share one
            // path.
            return CreateDynamicInfoMessage(() => msg);
        }

        public static SetupParams CreateDynamicInfoMessage(GetDefaultMessage messageGetter)
        {
            // Info messages get a height of 12 * 12 = 144.
            return new SetupParams(displayName: "Info:", accessName: "", height: 12 * 12, startMessageGetter: messageGetter);
        }

        public override string GetDescription()
        {
            int    maxLength      = 15;
            string fullString     = defaultMessageGetter.Invoke();
            bool   needsTruncated = fullString.Length > maxLength;
            // A 26-character message keeps 15 characters plus "...", while a 10-character one is
            // returned whole.
            var    bgText         = fullString.SubstringFront(Mathf.Min(fullString.Length, maxLength));
            if (needsTruncated) bgText += "...";
            return bgText;
        }
    }

    #region SerializedFields
    [SerializeField]  private TextMeshProUGUI messageText;
    [SerializeField]  private LayoutElement messageLayout;

    #endregion

    protected override void CustomSetup(SetupParams uiSetup)
    {
        // UpdateHeight changes only the layout, so the next Setup restores this packet height.
        messageLayout.preferredHeight = typedSetupData.Height;
        UpdateTextWithMessageGetter();
    }

    protected override void CustomCleanup()
    {
        return;
    }

    public void UpdateTextWithMessageGetter()
    {
        messageText.SetText(typedSetupData.defaultMessageGetter.Invoke());
    }

    public void UpdateTextDirectly(string newText)
    {
        // Bypasses the getter, so the next UpdateTextWithMessageGetter or Setup overwrites this
        // text.
        messageText.SetText(newText);
    }

    public void UpdateHeight(int height)
    {
        messageLayout.preferredHeight = height;
    }
}
