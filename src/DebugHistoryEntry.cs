/*
 * A command-history row that shows one stored console command, re-runs it through the command
 * runner, and can mark it as a favorite in an optional linked command set. The nested SetupParams
 * holds the runner, the set, the message display and an optional callback, and the row reads all
 * of them through it after Setup. Holding the pointer down for copyCommandPressDuration seconds
 * starts a coroutine that copies the command to the clipboard. Releasing the pointer or leaving
 * the row before then cancels the copy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DebugUi.Impl;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Task = System.Threading.Tasks.Task;

public class DebugHistoryEntry : DebugLayoverUiElement<DebugHistoryEntry.SetupParams>, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
{
    public class SetupParams : DebugLayoverUiElementSetup<DebugHistoryEntry>
    {
        /// <summary>
        /// The whole command string becomes the display name, with an empty access name. The
        /// command name is parsed out of it once here, so usability checks don't parse it again.
        /// </summary>
        public SetupParams(DebugCommandRunner commandRunner, DebugCommandSet linkedCommandSet, string commandString, IRuntimeMessageDisplay msgDisplay, Action favoriteStatusChanged = null)
            : base(commandString, "")
        {
            CommandRunner = commandRunner;
            LinkedCommandSet = linkedCommandSet;
            onFavoriteStatusChanged = favoriteStatusChanged;
            MsgDisplay = msgDisplay;
            CommandName = DebugCommandRunner.ExtractCommandNameFromConsoleString(commandString);
        }

        private Action onFavoriteStatusChanged;
        public DebugCommandRunner CommandRunner { get; }
        public DebugCommandSet LinkedCommandSet { get; }
        public override string GetDescription()
        {
            return FullCommandString;
        }

        public string CommandName { get; }

        public IRuntimeMessageDisplay MsgDisplay { get; }
        public string FullCommandString => DisplayName;

        public void InvokeFavoriteStatusChanged()
        {
            onFavoriteStatusChanged?.Invoke();
        }

        public void RunStoredCommand()
        {
            // Re-runs the stored text as if it had been typed into the console, so any arguments
            // saved in the string are parsed again.
            CommandRunner.ParseAndRunCommandFromCommandLine(DisplayName);
        }

        public override void RenderToEditorPanel(IEasyDebugEditorPanelRenderer ezDebugEditor)
        {
           
        }

    }
    [SerializeField] [Tooltip("What Toggle changes Fave status?")]
    private Toggle favoriteToggle;
    [SerializeField] [Tooltip("What button runs the command?")]
    private Button runButton;
    [SerializeField] [Tooltip("What UI changes color based on usability?")]
    private Graphic runButtonUsabilityIndicator;
    [SerializeField] 
    private float copyCommandPressDuration = 2f;

    private Coroutine trackedLongPressRoutine;

    #region Calculated Members

    private string FullCommandString => typedSetupData.FullCommandString;
    private string CommandName => typedSetupData.CommandName;

    private bool IsUsable => typedSetupData.CommandRunner.IsCommandUsable(CommandName);

    private bool IsSavedToLinkedCommandSet
    {
        get => typedSetupData.LinkedCommandSet?.IsCommandRegistered(FullCommandString) ?? false;
        set
        {
            // Without a linked set the setter does nothing, and the callback does not fire. Adding
            // is skipped when the string is already registered, so favoriting twice leaves one
            // entry. Otherwise the callback fires on every assignment, even when nothing changed.
            if (typedSetupData.LinkedCommandSet == null) return;

            if (!value) typedSetupData.LinkedCommandSet.Remove(FullCommandString);
            else if(!typedSetupData.LinkedCommandSet.IsCommandRegistered(FullCommandString))
                typedSetupData.LinkedCommandSet.Add(FullCommandString);
            
            typedSetupData.InvokeFavoriteStatusChanged();
        }
    }
    #endregion

    #region User Actions
    
    public void ReRunCommand()
    {
        typedSetupData.RunStoredCommand();
    }

    public void RefreshUsability()
    {
        UpdateButtonUsability(IsUsable);
    }

    public void CopyToClipboard()
    {
        Debug.Log("Command History copied to clipboard:\n " + FullCommandString);
        typedSetupData.MsgDisplay.DisplayMessage("Copied!");
        FullCommandString.CopyToClipboard();
    }

    public void ToggleFavorite(bool isFavorite)
    {
        IsSavedToLinkedCommandSet = isFavorite;
    }
    #endregion

    #region Base Implementations

    protected override bool PrettifyDisplayName => false;

    protected override void CustomSetup(SetupParams uiSetup)
    {
        // SetIsOnWithoutNotify syncs the toggle without raising its change event, so showing the
        // row never writes back to the set or fires the favorite callback.
        favoriteToggle.gameObject.SetActive(typedSetupData.LinkedCommandSet != null);
        favoriteToggle.SetIsOnWithoutNotify(IsSavedToLinkedCommandSet);
        RefreshUsability();
    }

    #endregion

    protected override void CustomCleanup()
    {
        return;
    }

    private void UpdateButtonUsability(bool isUsable)
    {
        runButton.interactable = isUsable;
        runButtonUsabilityIndicator.color = isUsable ? Color.green : Color.red;
    }

    private IEnumerator TrackLongPressDuration(float duration, Action onClick)
    {
        // The white base colour lets the cross-fade tints show unmixed. The text jumps to grey,
        // then fades to yellow over the full hold time as a progress cue.
        NameDisplayGraphic.color = Color.white;
        NameDisplayGraphic.CrossFadeColor(Color.grey, duration: 0f, false, false);
        NameDisplayGraphic.CrossFadeColor(Color.yellow, duration: duration, false, false);
        yield return new WaitForSeconds(duration);
        onClick?.Invoke();
        // Clearing the handle once the copy has run means a later pointer-up no longer stops this
        // routine. The green flash and the final reset still play out.
        trackedLongPressRoutine = null;

        float displayTime = .2f;
        NameDisplayGraphic.CrossFadeColor(Color.green, displayTime, true, false);
        yield return new WaitForSeconds(displayTime);
        ResetTextColor();
    }

    private void KillLongPressRoutine()
    {
        if (trackedLongPressRoutine != null)
            StopCoroutine(trackedLongPressRoutine);
        trackedLongPressRoutine = null;
        ResetTextColor();
    }

    private void ResetTextColor()
    {
        NameDisplayGraphic.color = Color.black;
        NameDisplayGraphic.CrossFadeColor(Color.black, 0f, true, false);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        // Any earlier press routine is stopped first, so two copies can't be pending at once.
        KillLongPressRoutine();
        trackedLongPressRoutine = StartCoroutine(TrackLongPressDuration(copyCommandPressDuration, CopyToClipboard));

        // StartCoroutine runs the routine up to its first yield before returning. These two lines
        // therefore come after its own colour calls and replace the yellow fade with a 0.3 second
        // blue one.
        NameDisplayGraphic.color = Color.grey;
        NameDisplayGraphic.CrossFadeColor(Color.blue, 0.3f, true, false);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        KillLongPressRoutine();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        KillLongPressRoutine();
    }
}
