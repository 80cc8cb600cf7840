/*
 * Keeps three debug match options (action timer, auto select and match length) in step across UI
 * toggles, PlayerPrefs and the static fields of MatchService. Awake reads the stored prefs and
 * pushes them into both the toggles and MatchService while the toggles' persistent listeners are
 * muted, so setting isOn does not fire the Inspector-wired handlers. The public toggle handlers
 * write the new state to PlayerPrefs, update MatchService and save. InitTimerPrefs applies the
 * same stored values to MatchService without any UI. The lobby code field gets a character
 * validator while the component is enabled and is filled from the stored "Lobby Code" at Start.
 */
using RainierClientSDK;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;

public class DebugMatchToggleSettings : MonoBehaviour
{
    public Toggle actionTimerToggle;
    public Toggle autoSelectToggle;
    /// <summary>
    /// The four match-timer toggles act as one choice: for each recognized value the code turns
    /// exactly one of them on and the other three off.
    /// </summary>
    public Toggle minute2MatchTimer;
    public Toggle minute15MatchTimer;
    public Toggle minute25MatchTimer;
    public Toggle minuteNoneMatchTimer;
    public TMP_InputField lobbyField;

    /// <summary>
    /// PlayerPrefs keys; the two flags are stored as 1 or 0, and the match timer as minutes (2, 15,
    /// 25) or -1 for no timer.
    /// </summary>
    private const string actionTimer = "prefsActionTimer";
    private const string autoSelect = "prefsAutoSelect";
    private const string matchTimer = "prefsMatchTimer";

    private void Awake()
    {
        Mute(minute2MatchTimer.onValueChanged);
        Mute(minute15MatchTimer.onValueChanged);
        Mute(minute25MatchTimer.onValueChanged);
        Mute(minuteNoneMatchTimer.onValueChanged);
        Mute(actionTimerToggle.onValueChanged);
        Mute(autoSelectToggle.onValueChanged);
        // A missing key reads as 1, so both flags default to enabled.
        var aTimerBool = PlayerPrefs.GetInt(actionTimer, 1) == 1;
        var aSelectBool = PlayerPrefs.GetInt(autoSelect, 1) == 1;
        // With no stored value the match timer defaults to 25 minutes.
        var mTimer = PlayerPrefs.GetInt(matchTimer, 25);
        actionTimerToggle.isOn = aTimerBool;
        MatchService.useOperationTimer = aTimerBool;
        autoSelectToggle.isOn = aSelectBool;
        MatchService.useAutoSelect = aSelectBool;
        // Any stored value other than 2, 15, 25 or -1 matches no case, leaving the timer toggles
        // and the MatchService timer fields as they were.
        switch (mTimer)
        {
            case 2:
                minute2MatchTimer.isOn = true;
                minute15MatchTimer.isOn = false;
                minute25MatchTimer.isOn = false;
                minuteNoneMatchTimer.isOn = false;
                MatchService.useMatchTimer = true;
                // matchTime is in seconds: 2 minutes gives 2 × 60 = 120.
                MatchService.matchTime = 120f;
                break;
            case 15:
                minute2MatchTimer.isOn = false;
                minute15MatchTimer.isOn = true;
                minute25MatchTimer.isOn = false;
                minuteNoneMatchTimer.isOn = false;
                MatchService.useMatchTimer = true;
                MatchService.matchTime = 900f;
                PlayerPrefs.SetInt(matchTimer, 15);
                break;
            case 25:
                minute2MatchTimer.isOn = false;
                minute15MatchTimer.isOn = false;
                minute25MatchTimer.isOn = true;
                minuteNoneMatchTimer.isOn = false;
                MatchService.useMatchTimer = true;
                MatchService.matchTime = 1500f;
                break;
            case -1:
                minute2MatchTimer.isOn = false;
                minute15MatchTimer.isOn = false;
                minute25MatchTimer.isOn = false;
                minuteNoneMatchTimer.isOn = true;
                // -1 turns the match timer off but still sets matchTime to 1500, the 25-minute
                // value.
                MatchService.useMatchTimer = false;
                MatchService.matchTime = 1500f;
                break;
        }
        PlayerPrefs.Save();
        // Unmute sets every persistent listener to RuntimeOnly, so later user clicks reach the
        // handlers again.
        Unmute(minute2MatchTimer.onValueChanged);
        Unmute(minute15MatchTimer.onValueChanged);
        Unmute(minute25MatchTimer.onValueChanged);
        Unmute(minuteNoneMatchTimer.onValueChanged);
        Unmute(actionTimerToggle.onValueChanged);
        Unmute(autoSelectToggle.onValueChanged);
    }

    private void SetLobbyFieldOnValidate()
    {
        if (lobbyField != null)
        {
            // TextMeshPro calls onValidateInput for each typed character and inserts the returned
            // char; pairing this with the removal in OnDisable keeps the handler from being added
            // twice across enable cycles.
            lobbyField.onValidateInput += LobbyCodeOnValidate;
        }
    }

    private void RemoveLobbyFieldOnValidate()
    {
        if (lobbyField != null)
        {
            lobbyField.onValidateInput -= LobbyCodeOnValidate;
        }
    }

    private void Start()
    {
        // Restores the last stored lobby code, or leaves the field empty when the "Lobby Code" key
        // is absent.
        lobbyField.text = PlayerPrefs.GetString("Lobby Code", "");
    }

    private void OnEnable()
    {
        SetLobbyFieldOnValidate();
    }

    private void OnDisable()
    {
        RemoveLobbyFieldOnValidate();
    }

    //----------------------------------------------------------------------
    //ACTION TIMER LOGIC
    //----------------------------------------------------------------------
    public void ToggleActionTimerButton()
    {
        // The pref is written first and MatchService is then set by reading it back, which yields
        // the value just written.
        var operationTimeBool = actionTimerToggle.isOn;
        PlayerPrefs.SetInt(actionTimer, operationTimeBool ? 1 : 0);
        MatchService.useOperationTimer = PlayerPrefs.GetInt(actionTimer, 1) == 1;
        PlayerPrefs.Save();
    }

    //----------------------------------------------------------------------
    //AUTO SELECT TOGGLE LOGIC
    //----------------------------------------------------------------------
    public void ToggleAutoSelectButton()
    {
        // Same write-then-read order as the action timer handler.
        var autoSelectBool = autoSelectToggle.isOn;
        PlayerPrefs.SetInt(autoSelect, autoSelectBool ? 1 : 0);
        MatchService.useAutoSelect = PlayerPrefs.GetInt(autoSelect, 1) == 1;
        PlayerPrefs.Save();
    }

    public void UpdateLobbyCode(string lobbyCode)
    {
        // Forwards the code to the ranked controller reached through the RainierManager
        // singleton's main menu controller; nothing is stored here.
        ManagerSingleton<RainierManager>.instance._mainMenuController.rankedController.UpdateLobbyCode(lobbyCode);
    }

    char LobbyCodeOnValidate(string input, int charIdx, char addedChar)
    {
        return LobbyCodeValidator.Validate(input, charIdx, addedChar);
    }

    //----------------------------------------------------------------------
    //MATCH TIMER LOGIC
    //----------------------------------------------------------------------
    public void ToggleMatchTimeButton(int timeValue)
    {
        // Expects 2, 15, 25 or -1. The timer toggles are muted first because forcing the other
        // three off would otherwise fire their Inspector-wired onValueChanged handlers; an
        // unrecognized value changes nothing but still saves and unmutes.
        Mute(minute2MatchTimer.onValueChanged);
        Mute(minute15MatchTimer.onValueChanged);
        Mute(minute25MatchTimer.onValueChanged);
        Mute(minuteNoneMatchTimer.onValueChanged);
        switch (timeValue)
        {
            case 2:
                minute2MatchTimer.isOn = true;
                minute15MatchTimer.isOn = false;
                minute25MatchTimer.isOn = false;
                minuteNoneMatchTimer.isOn = false;
                MatchService.useMatchTimer = true;
                MatchService.matchTime = 120f;
                PlayerPrefs.SetInt(matchTimer, 2);
                break;
            case 15:
                minute2MatchTimer.isOn = false;
                minute15MatchTimer.isOn = true;
                minute25MatchTimer.isOn = false;
                minuteNoneMatchTimer.isOn = false;
                MatchService.useMatchTimer = true;
                MatchService.matchTime = 900f;
                PlayerPrefs.SetInt(matchTimer, 15);
                break;
            case 25:
                minute2MatchTimer.isOn = false;
                minute15MatchTimer.isOn = false;
                minute25MatchTimer.isOn = true;
                minuteNoneMatchTimer.isOn = false;
                MatchService.useMatchTimer = true;
                MatchService.matchTime = 1500f;
                PlayerPrefs.SetInt(matchTimer, 25);
                break;
            case -1:
                minute2MatchTimer.isOn = false;
                minute15MatchTimer.isOn = false;
                minute25MatchTimer.isOn = false;
                minuteNoneMatchTimer.isOn = true;
                MatchService.useMatchTimer = false;
                MatchService.matchTime = 1500f;
                PlayerPrefs.SetInt(matchTimer, -1);
                break;
        }
        PlayerPrefs.Save();
        Unmute(minute2MatchTimer.onValueChanged);
        Unmute(minute15MatchTimer.onValueChanged);
        Unmute(minute25MatchTimer.onValueChanged);
        Unmute(minuteNoneMatchTimer.onValueChanged);
    }

    /// <summary>
    /// Switches off every persistent (Inspector-assigned) listener of the event; listeners added in
    /// code with AddListener are not affected.
    /// </summary>
    public void Mute(UnityEventBase ev)
    {
        int count = ev.GetPersistentEventCount();
        for (int i = 0; i < count; i++)
        {
            ev.SetPersistentListenerState(i, UnityEventCallState.Off);
        }
    }

    public void Unmute(UnityEventBase ev)
    {
        int count = ev.GetPersistentEventCount();
        for (int i = 0; i < count; i++)
        {
            ev.SetPersistentListenerState(i, UnityEventCallState.RuntimeOnly);
        }
    }

    /// <summary>
    /// Static so it can run without this component: applies the same pref-to-MatchService mapping
    /// as Awake, without touching any toggle or saving.
    /// </summary>
    public static void InitTimerPrefs()
    {
        var aTimerBool = PlayerPrefs.GetInt(actionTimer, 1) == 1;
        var aSelectBool = PlayerPrefs.GetInt(autoSelect, 1) == 1;
        var mTimer = PlayerPrefs.GetInt(matchTimer, 25);
        MatchService.useOperationTimer = aTimerBool;
        MatchService.useAutoSelect = aSelectBool;
        switch (mTimer)
        {
            case 2:
                MatchService.useMatchTimer = true;
                MatchService.matchTime = 120;
                break;
            case 15:
                MatchService.useMatchTimer = true;
                MatchService.matchTime = 900;
                break;
            case 25:
                MatchService.useMatchTimer = true;
                MatchService.matchTime = 1500;
                break;
            case -1:
                MatchService.useMatchTimer = false;
                MatchService.matchTime = 1500;
                break;
        }
    }
}
