/*
 * A settings panel used during a match. Awake copies the current music and SFX volumes, resolution
 * index and fullscreen state into the controls, then sets _resolutionInitialized so the resolution
 * and windowed callbacks start passing changes to ResolutionManager. Show and Hide switch the
 * panel's GameObject on and off and, while FTUEManager.runFTUE is set, raise or reset the overlay
 * canvas sorting order. The volume sliders write straight into RainierAudio's static volume
 * properties. Conceding goes through MatchManager's confirmation dialog, which gets Concede as its
 * accept action.
 */
using System.Collections.Generic;
using MatchLogic;
using RainierClientSDK;
using TMPro;
using LANNOLIX.Localization;
using UnityEngine;
using UnityEngine.UI;

public class BattleSettings : MonoBehaviour
{
    [SerializeField]
    private Slider _musicSlider;

    [SerializeField]
    private Slider _sfxSlider;

    [SerializeField]
    private TMP_Dropdown _resolutionsSelector;

    [SerializeField]
    private Toggle _fullScreenToggle;

    [SerializeField]
    private Canvas overlayCanvas;

    [SerializeField]
    private Toggle hoverEnabledToggle;

    
    /// <summary>
    /// Stays false until the end of Awake. Setting Toggle.isOn and TMP_Dropdown.value from code
    /// raises their change events, and this flag makes those events return before calling
    /// SetResolution.
    /// </summary>
    bool _resolutionInitialized;
    
    [SerializeField]
    private GameObject _concedeButton;

    public void Toggle()
    {
        // Decides by activeSelf, so it follows the panel's own flag even when a parent object is
        // inactive.
        if (gameObject.activeSelf)
            Hide();
        else
            Show();
    }

    public void Show()
    {
        gameObject.SetActive(true);

        if (ManagerSingleton<FTUEManager>.instance.runFTUE)
        {
            // The sorting order is 7 only while runFTUE is set, and Hide puts it back to 0.
            overlayCanvas.sortingOrder = 7;
        }

        if (hoverEnabledToggle)
        {
            // Read again on every Show, so the toggle matches MatchManager.cardHoverIsEnabled even
            // if that changed while the panel was hidden.
            hoverEnabledToggle.isOn = MatchManager.cardHoverIsEnabled;
        }
    }

    public void Hide()
    {
        gameObject.SetActive(false);
        if (ManagerSingleton<FTUEManager>.instance.runFTUE)
        {
            overlayCanvas.sortingOrder = 0;
        }
    }

    protected void Awake()
    {
        // Volumes are copied only when the audio manager exists; otherwise the sliders keep their
        // serialized values.
        if (ManagerSingleton<RainierAudio>.instance != null)
        {
            if (_musicSlider)
            {
                _musicSlider.value = RainierAudio.GlobalMusicVolume_Static;
            }

            if (_sfxSlider)
            {
                _sfxSlider.value = RainierAudio.GlobalSFXVolume_Static;
            }
        }

        int currResIndex;
        bool isFullscreen;
        
        // Both out values are read before the null checks below, so ResolutionManager must exist
        // even when the panel has no dropdown or toggle.
        ManagerSingleton<ResolutionManager>.instance.GetResolution(out currResIndex, out isFullscreen);
        

        if (_resolutionsSelector)
        {
            var actualRes = Screen.currentResolution;

            //check if the dropdown is already populated with info
            if (_resolutionsSelector.options == null || _resolutionsSelector.options.Count == 0)
            {
                if (_resolutionsSelector.options == null)
                {
                    _resolutionsSelector.options = new List<TMP_Dropdown.OptionData>();
                }

                // Options are added only when the dropdown is empty, so a list filled in the
                // editor keeps its own entries. currResIndex is applied as a dropdown index, which
                // lines up with supportedResolutions when the options come from this loop.
                foreach (var res in ManagerSingleton<ResolutionManager>.instance.supportedResolutions)
                {
                    _resolutionsSelector.options.Add(new TMP_Dropdown.OptionData(res.ToString()));
                }
            }

            _resolutionsSelector.value = currResIndex;
        }

        if (_fullScreenToggle)
        {
            _fullScreenToggle.isOn = isFullscreen;
        }

        if (ManagerSingleton<FTUEManager>.instance.runFTUE)
        {
            // Hidden when runFTUE is set; nothing in this class turns it back on.
            _concedeButton.SetActive(false);
        }

        // Set last, so the change events raised by the assignments above return early.
        _resolutionInitialized = true;
    }
    #region INPUT CALLBACKS

    /// <summary>
    /// Resolution dropdown was adjusted
    /// </summary>
    /// <param name="value"></param>
    public void OnResolutionDropdownChanged(int value)
    {
        if (!_resolutionInitialized)
        {
            return;
        }

        ManagerSingleton<ResolutionManager>.instance.SetResolution(value,
                                                                   ManagerSingleton<ResolutionManager>.instance
                                                                                                      .isWindowed, false, true, null);
        
        // Passes the current isWindowed flag unchanged. Unlike the call above, this one also
        // passes a command that, when invoked with an int, writes that value back into the
        // dropdown.
        ManagerSingleton<ResolutionManager>.instance.SetResolution(value,
                                                                    ManagerSingleton<ResolutionManager>.instance
                                                                                                       .isWindowed, false, true, LANNOLIX.ParamCommand.Obtain<BattleSettings, int>(this, (self, v)=>
                                                                                                       {
                                                                                                           self._resolutionsSelector.value = v;
                                                                                                       }));
       
        
    }
    /// <summary>
    /// Fullscreen toggle has been adjusted
    /// </summary>
    /// <param name="value"></param>
    public void OnWindowedToggleChanged(bool value)
    {
        if (!_resolutionInitialized)
        {
            return;
        }
        
        // Reads _fullScreenToggle.isOn instead of the value parameter, and keeps the stored
        // selectedResolution index.
        ManagerSingleton<ResolutionManager>.instance.SetResolution(ManagerSingleton<ResolutionManager>.instance.selectedResolution,_fullScreenToggle.isOn, false, true, null);
    }

    public void SetMusicVolume(float volume)
    {
        // Skipped when there is no audio manager, so moving the slider then changes nothing.
        if (ManagerSingleton<RainierAudio>.instance)
        {
            RainierAudio.GlobalMusicVolume_Static = volume;
        }
    }

    public void SetSFXVolume(float volume)
    {
        if (ManagerSingleton<RainierAudio>.instance)
        {
            RainierAudio.GlobalSFXVolume_Static = volume;
        }
    }

    public void OnClickConcede()
    {
        ShowConcedeDialog();
        // Deactivates with SetActive rather than Hide, so the runFTUE sorting-order reset in Hide
        // does not run here.
        gameObject.SetActive(false);
    }

    private void ShowConcedeDialog()
    {
        if (!MonoSingleton<MatchManager>.instance)
            return;

        // Concede is passed as the action to run on confirm, and null for the other callback.
        MonoSingleton<MatchManager>.instance.Confirm.ConfirmMatchAction(Concede, null, "concede_question",
                                                         "concede_message", "i_give_up", "never_mind", null);
    }

    private void Concede()
    {
        if (MonoSingleton<MatchManager>.instance)
        {
            MonoSingleton<MatchManager>.instance.ConcedeMatch();
        }
        else
        {
            // Reached only if MatchManager is gone by the time the dialog accepts, because
            // ShowConcedeDialog returns early without one.
            MatchUserOperations.Concede("");
        }
    }

    public void OnClickBackButton()
    {
        Hide();
    }

    #endregion
}
