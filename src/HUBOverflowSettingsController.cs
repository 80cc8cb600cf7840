/*
 * Settings screen that mirrors audio, resolution, window mode and match display options and writes
 * user changes back to the static audio, resolution and match settings. Awake seeds the sliders
 * and toggles from current values and builds the resolution dropdown. Start registers this object
 * as the resolution manager's full-screen listener, and OnDestroy clears it. The concede button
 * shows only in battle mode outside the first-time flow, and the window-mode toggle reads as
 * windowed when on.
 */
using _Rainier.Scripts.Decorators;
using System.Collections.Generic;
using TMPro;
using LANNOLIX.Localization;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class HUBOverflowSettingsController : HUBScreenController, IFullScreenChangeListener
{
    #region FIELDS
    /// <summary>
    /// Set per instance in the inspector; only Battle can show the concede button.
    /// </summary>
    [SerializeField] private Mode _mode = Mode.MainMenu;

    [SerializeField] private Slider _musicSlider;
    [SerializeField] private Slider _sfxSlider;

    [SerializeField] private TMP_Dropdown _resolutionsSelector = default;
    [SerializeField] private Toggle _fullScreenToggle = default;

    /// <summary>
    /// Stays false until the dropdown and toggle are set up in Awake, so change events fired while
    /// they are being filled are not forwarded to the resolution manager.
    /// </summary>
    private bool _resolutionInitialized = false;

    [SerializeField] private GameObject _concedeButton = default;
    /// <summary>
    /// FormerlySerializedAs loads values saved under the listed name into this field.
    /// </summary>
    [FormerlySerializedAs("_cardHoverDisabledToggle")]
    [SerializeField] private Toggle _cardHoverEnabledToggle = default;
    [SerializeField] private Toggle _useReducedBoardFXToggle = default;

    [SerializeField] GameObject _migrateGroup = null;
    [SerializeField] Button _migrateButton = null;
    #endregion

    protected override void Awake()
    {
        base.Awake();

        if (ManagerSingleton<RainierAudio>.instance != null)
        {
            if (_musicSlider)
            {
                _musicSlider.value = ManagerSingleton<RainierAudio>.instance.GlobalMusicVolume;
            }
            if (_sfxSlider)
            {
                _sfxSlider.value = ManagerSingleton<RainierAudio>.instance.GlobalSFXVolume;
            }
        }

        SetupResolutionDropdownAndToggle();

        // The property reads and writes MatchManager.cardHoverIsEnabled directly, so the toggle
        // starts from the static match setting.
        cardHoverToggleValue = MatchManager.cardHoverIsEnabled;
        if (_cardHoverEnabledToggle)
        {
            _cardHoverEnabledToggle.isOn = cardHoverToggleValue;
        }

        SetupReducedFXToggle();
    }

    private void SetupReducedFXToggle()
    {
        if (!_useReducedBoardFXToggle)
            return;

        // Reduced board effects are offered only in landscape; otherwise the toggle is hidden and
        // its stored value left alone.
        if (GameManager.IsLandscapeAspectRatio())
        {
            _useReducedBoardFXToggle.gameObject.SetActive(true);
            _useReducedBoardFXToggle.isOn = MatchManager.UseReducedBoardFX;
        }
        else
        {
            _useReducedBoardFXToggle.gameObject.SetActive(false);
        }
    }

    protected override void Start()
    {
        base.Start();
        // The manager holds one listener slot, so the most recently started settings screen
        // receives the full-screen callbacks.
        ManagerSingleton<ResolutionManager>.instance.fullScreenChangeListener = this;
        if (_concedeButton)
        {
            _concedeButton.SetActive(_mode == Mode.Battle && !ManagerSingleton<FTUEManager>.instance.runFTUE);
        }
    }

    private void OnEnable()
    {
        if (_fullScreenToggle)
        {
            // Resynced on each enable because the window mode may have changed while hidden; on
            // means windowed.
            _fullScreenToggle.isOn = !Screen.fullScreen;
        }

        if (ConsentFlow.Instance != null && _migrateGroup != null && _migrateButton != null)
        {
            ConsentFlow.Instance.SetMigrationSettings(_migrateGroup, _migrateButton);
        }
    }

    private void SetupResolutionDropdownAndToggle()
    {
        ManagerSingleton<ResolutionManager>.instance.GetResolution(out int selectedResValue, out bool isFullScreen);

        if (_resolutionsSelector)
        {
            // Options are built only when the dropdown has none, so inspector-set options are
            // kept; when built here, each supported resolution becomes one option in list order,
            // so option index equals resolution index.
            if (_resolutionsSelector.options == null || _resolutionsSelector.options.Count == 0)
            {
                if (_resolutionsSelector.options == null)
                {
                    _resolutionsSelector.options = new List<TMP_Dropdown.OptionData>();
                }
                _resolutionsSelector.options.Clear();
                foreach (ResolutionManager.Res resolution in ManagerSingleton<ResolutionManager>.instance.supportedResolutions)
                {
                    _resolutionsSelector.options.Add(new TMP_Dropdown.OptionData(resolution.ToString()));
                }
            }


            // An out-of-range index such as -1, or one at or past the option count, leaves the
            // dropdown untouched. Otherwise the selection is set without notify and the caption
            // gets the raw resolution string through LocText's direct setter.
            if (_resolutionsSelector.options.Count > selectedResValue && selectedResValue >= 0)
            {
                _resolutionsSelector.SetValueWithoutNotify(selectedResValue);
                if (_resolutionsSelector.itemText)
                {
                    _resolutionsSelector.itemText.text = _resolutionsSelector.options[selectedResValue].text;
                }
                if (_resolutionsSelector.captionText)
                {
                    string selectedText = _resolutionsSelector.options[selectedResValue].text;
                    LocText locText = _resolutionsSelector.captionText.GetComponent<LocText>();
                    if (locText)
                    {
                        locText.SetTextDirect(selectedText);
                    }
                }
            }
        }
        if (_fullScreenToggle)
        {
            _fullScreenToggle.isOn = isFullScreen;
        }

        _resolutionInitialized = true;
    }

    public void OnResolutionDropdownChanged(int value)
    {
        if (_resolutionInitialized)
        {
            // Passes the chosen index with the current windowed state unchanged; the last argument
            // is a command bound to this screen that sets the dropdown value to an int it is
            // given.
            ManagerSingleton<ResolutionManager>.instance.SetResolution(
                value,
                ManagerSingleton<ResolutionManager>.instance.isWindowed,
                false,
                true,
                LANNOLIX.ParamCommand.Obtain<HUBOverflowSettingsController, int>(this, (self, v) => self._resolutionsSelector.value = v)
                );
        }
    }

    public void OnWindowedToggleChanged(bool value)
    {
        if (_resolutionInitialized)
        {
            // Keeps the current resolution and passes the toggle state in the same position where
            // the dropdown call passes isWindowed.
            ManagerSingleton<ResolutionManager>.instance.SetResolution(
                ManagerSingleton<ResolutionManager>.instance.selectedResolution,
                _fullScreenToggle.isOn,
                false,
                true);
        }
    }

    public void SetMusicVolume(float volume)
    {
        // Writes go to RainierAudio's static properties, not to the instance read in Awake.
        RainierAudio.GlobalMusicVolume_Static = volume;
    }

    public void SetSFXVolume(float volume)
    {
        RainierAudio.GlobalSFXVolume_Static = volume;
    }

    public bool cardHoverToggleValue
    {
        get { return MatchManager.cardHoverIsEnabled; }
        set { MatchManager.cardHoverIsEnabled = value; }
    }
    public bool UseReducedBoardFX
    {
        get { return MatchManager.UseReducedBoardFX; }
        set { MatchManager.UseReducedBoardFX = value; }
    }

    private void OnDestroy()
    {
        // Skipped when the resolution manager is already gone.
        if (ManagerSingleton<ResolutionManager>.instance)
        {
            ManagerSingleton<ResolutionManager>.instance.fullScreenChangeListener = null;
        }
    }

    [System.Serializable]
    private enum Mode
    {
        MainMenu,
        Battle
    };

    /// <summary>
    /// Resolution manager callbacks keep the toggle in step: full screen turns it off, windowed
    /// turns it on.
    /// </summary>
    public void OnEnteredFullScreenMode()
    {
        if (_fullScreenToggle)
        {
            _fullScreenToggle.isOn = false;
        }
    }

    public void OnEnteredWindowedMode()
    {
        if (_fullScreenToggle)
        {
            _fullScreenToggle.isOn = true;
        }
    }
}
