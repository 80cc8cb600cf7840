/*
 * Acts as the game's FMOD audio manager: initialization loads each known bank's two asset bundles,
 * registers itself with the shared AudioManager, then re-applies stored volume and mute settings
 * to the Music and SFX VCAs. Volumes and mute flags live in PlayerPrefs and are exposed both
 * statically and per instance, so they can be changed without an instance; FMOD is only touched
 * when it returns the VCA. Audio collections register per bank name, loading a bank for its first
 * user and unloading it after the last leaves. The Player and Evolve global parameters are driven
 * through serialized trigger components.
 */
using FMOD.Studio;
using FMODUnity;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LANNOLIX.Audio.API;
using LANNOLIX.AssetBundleSystem;
using LANNOLIX.Build;
using LANNOLIX.Commands;
using LANNOLIX.Coroutines;
using UnityEngine;
using AssetBundleManager = LANNOLIX.AssetBundleSystem.AssetBundleManager;

public class RainierAudio : ManagerSingleton<RainierAudio>, LANNOLIX.Audio.API.IAudioManager
{
    /// <summary>
    /// PlayerPrefs keys; mute flags are stored as 1 or 0 ints, volumes as floats clamped to 0..1.
    /// </summary>
    public const string IS_MUSIC_MUTED_KEY = "AudioManager.musicIsMute";
    public const string IS_SFX_MUTED_KEY = "AudioManager.sfxIsMute";
    public const string MUSIC_VOLUME_KEY = "AudioManager.musicVolume";
    public const string SFX_VOLUME_KEY = "AudioManager.sfxVolume";

    [SerializeField]
    private bool useResourcesInEditor = false;

    [Range(0.0f, 1.0f)]
    [SerializeField]
    private float firstTimeMusicVolume = 0.2f;

    [Range(0.0f, 1.0f)]
    [SerializeField]
    private float firstTimeSFXVolume = 0.2f;

    [SerializeField]
    private List<string> _loadBanksOnStart;

    /// <summary>
    /// Each entry causes two bundles to be loaded in Initialize: the name itself and the name with
    /// an .assets suffix.
    /// </summary>
    public string[] knownBanks;
    /// <summary>
    /// Bank name to the collections currently using it; once a list becomes empty the bank is
    /// unloaded.
    /// </summary>
    private Dictionary<string, List<AbstractAudioCollection>> _collections = new Dictionary<string, List<AbstractAudioCollection>>();
    /// <summary>
    /// Remembered Evolve value applied by SetParamEvolveTimerToAmbient; Neither until
    /// SetAmbientEvolveParamTimer is called.
    /// </summary>
    private RainierAudioParam.EvolveOrTimerParam _ambientEvolveOrTimerParam = RainierAudioParam.EvolveOrTimerParam.Neither;
    /// <summary>
    /// Becomes true only after a pass of LoadMasterBankAndStringBank finds every start bank, so a
    /// failed pass is retried on the next call.
    /// </summary>
    private bool banksWereLoaded = false;

    [SerializeField]
    private FMODUnity.StudioGlobalParameterTrigger _globalParamPlayer = null;
    [SerializeField]
    private FMODUnity.StudioGlobalParameterTrigger _globalParamEvolveTimer = null;

    /// <summary>
    /// Initialize loads bundles through AssetBundleManager, so AssetBundleSetup is declared as a
    /// dependency.
    /// </summary>
    public override List<Type> Dependencies => new List<Type>() { typeof(AssetBundleSetup) };

    public IAudioManager manager { get; protected set; }

    protected override IEnumerator Initialize()
    {
        yield return base.Initialize();

        // Bundles load one after another, each awaited before the next starts, and all are kept
        // alive.
        foreach (var bank in knownBanks)
        {
            yield return AssetBundleManager.instance.LoadAssetBundle(new AssetBundleManager.LoadParams()
            {
                bundleName = bank,
                bundleKey = bank,
                keepAlive = true
            });
            yield return AssetBundleManager.instance.LoadAssetBundle(new AssetBundleManager.LoadParams() 
            {
                bundleName = bank + ".assets",
                bundleKey = bank + ".assets",
                keepAlive = true
            });
        }

        // Registers this instance with the shared AudioManager, then reads back the manager it
        // holds.
        AudioManager.Instance.SetAudioManager(this);
        manager = AudioManager.Instance.audioManager;

        // Self-assignment runs the setters: the stored or default volume is clamped, saved to
        // PlayerPrefs and pushed to the VCA if that bus is not muted.
        GlobalMusicVolume = GlobalMusicVolume;
        GlobalSFXVolume = GlobalSFXVolume;

        bool storedMusicMute = GetMusicMute();
        bool storedSFXMute = GetSFXMute();

        // Mute state is applied after volume so a muted bus ends at 0, since the volume setter
        // leaves a muted VCA alone.
        SetMusicMute(storedMusicMute);
        SetSFXMute(storedSFXMute);

        yield return SetupDebugOptions();
    }

    /// <summary>
    /// True only when both music and SFX are muted; one muted bus alone returns false.
    /// </summary>
    public static bool GetIsAllAudioMuted()
    {
        bool musicMuted = GlobalMusicMuteStatus();
        bool sfxMuted = GlobalSFXMuteStatus();

        return musicMuted && sfxMuted;
    }

    /// <summary>
    /// Mutes or unmutes both buses; each call also rewrites both stored flags.
    /// </summary>
    public static void SetIsAllAudioMuted(bool isMuted)
    {
        SetMusicMute_Static(isMuted);
        SetSFXMute_Static(isMuted);
    }

    private static IEnumerator SetupDebugOptions()
    {
        yield break;
    }

    /// <summary>
    /// Unloads by name only if FMOD reports the bank loaded, so repeated or unknown names are
    /// ignored.
    /// </summary>
    protected void UnloadBankWithBundleName(string soundBank)
    {
        if (FMODUnity.RuntimeManager.HasBankLoaded(soundBank))
        {
            FMODUnity.RuntimeManager.UnloadBank(soundBank);
        }
    }

    /// <summary>
    /// Loads from the TextAsset unless a bank with the asset's name is already loaded; a
    /// BankLoadException is swallowed, leaving the bank unloaded without an error.
    /// </summary>
    protected void LoadBankWithAsset(TextAsset soundBank)
    {
        if (!FMODUnity.RuntimeManager.HasBankLoaded(soundBank.name))
        {
            try
            {
                FMODUnity.RuntimeManager.LoadBank(soundBank, false);
            }
            catch(FMODUnity.BankLoadException)
            {
            }
        }
    }

    /// <summary>
    /// Instance wrappers around the static properties, so both read and write the same PlayerPrefs
    /// values.
    /// </summary>
    public float GlobalMusicVolume { get => GlobalMusicVolume_Static; set => GlobalMusicVolume_Static = value; }
    public float GlobalSFXVolume { get => GlobalSFXVolume_Static; set => GlobalSFXVolume_Static = value; }

    public static float GlobalMusicVolume_Static
    {
        get
        {
            // Default is the inspector first-time volume, or 0.2 when no instance exists.
            return PlayerPrefs.GetFloat(RainierAudio.MUSIC_VOLUME_KEY, instance ? instance.firstTimeMusicVolume : 0.2f);
        }
        set
        {
            // E.g. 1.5 is stored as 1.0 and -0.2 as 0.
            float clampedVolume = Mathf.Clamp(value, 0f, 1.0f);
            PlayerPrefs.SetFloat(RainierAudio.MUSIC_VOLUME_KEY, clampedVolume);

            // Dont set volume if muted
            bool musicMuted = GlobalMusicMuteStatus();
            // While muted the new volume is only saved; SetMusicMute_Static reads it back on
            // unmute. Any exception from the VCA lookup or call is ignored, so the saved value
            // still stands.
            if (!musicMuted)
            {
                try
                {
                    var bus = FMODUnity.RuntimeManager.GetVCA("vca:/Music");
                    bus.setVolume(clampedVolume);
                }
                catch (System.Exception)
                {
                }
            }
        }
    }

    public static float GlobalSFXVolume_Static
    {
        get
        {
            return PlayerPrefs.GetFloat(RainierAudio.SFX_VOLUME_KEY, instance ? instance.firstTimeSFXVolume : 0.2f);
        }
        set
        {
            float clampedVolume = Mathf.Clamp(value, 0f, 1.0f);
            PlayerPrefs.SetFloat(RainierAudio.SFX_VOLUME_KEY, clampedVolume);

            // Dont set volume if muted
            bool sfxMuted = GlobalSFXMuteStatus();
            // Same rules as the music setter, applied to the SFX VCA.
            if (!sfxMuted)
            {
                try
                {
                    var bus = FMODUnity.RuntimeManager.GetVCA("vca:/SFX");
                    bus.setVolume(clampedVolume);
                }
                catch (System.Exception)
                {
                }
            }
        }
    }

    /// <summary>
    /// A missing key reads as 0, so music starts unmuted; any nonzero value counts as muted.
    /// </summary>
    private static bool GlobalMusicMuteStatus()
    {
        int musicMuted = PlayerPrefs.GetInt(RainierAudio.IS_MUSIC_MUTED_KEY, 0); 
        return musicMuted != 0;
    }
    public bool GetMusicMute()
    {
        return GlobalMusicMuteStatus();
    }

    /// <summary>
    /// For each bank the collection names, adds it to that bank's list once; the bank is loaded
    /// only on that first add and only when GetSoundBank reports Success. Registering the same
    /// collection again loads nothing.
    /// </summary>
    public void RegisterAudioCollection(AbstractAudioCollection audioCollection)
    {
        foreach (var bankName in audioCollection.GetSoundBankNames())
        {
            List<AbstractAudioCollection> collections;
            if (!_collections.TryGetValue(bankName, out collections))
            {
                collections = new List<AbstractAudioCollection>();
                _collections[bankName] = collections;
            }

            if (!collections.Contains(audioCollection))
            {
                collections.Add(audioCollection);

                TextAsset soundBank = audioCollection.GetSoundBank(bankName, out var result);
                if (result == AbstractAudioCollection.GetSoundBankResult.Success)
                {
                    LoadBankWithAsset(soundBank);
                }
            }
        }
    }

    /// <summary>
    /// Removes the collection from each bank's list and unloads the bank once its list is empty. A
    /// bank never registered gets a new empty list and is still passed to UnloadBankWithBundleName,
    /// which skips it unless FMOD has it loaded.
    /// </summary>
    public void UnregisterAudioCollection(AbstractAudioCollection audioCollection)
    {
        foreach (var bankName in audioCollection.GetSoundBankNames())
        {
            List<AbstractAudioCollection> collections;
            if (!_collections.TryGetValue(bankName, out collections))
            {
                collections = new List<AbstractAudioCollection>();
                _collections[bankName] = collections;
            }

            // remove the audio collection
            collections.Remove(audioCollection);

            // if that was the last one, unload it
            if (collections.Count == 0)
            {
                UnloadBankWithBundleName(bankName);
            }
        }
    }

    /// <summary>
    /// Reads the stored volume before changing the flag; if the Music VCA lookup throws, only the
    /// flag is saved and the bus is left as it was.
    /// </summary>
    public static void SetMusicMute_Static(bool isMute)
    {
        bool setMute = isMute;
        float setVolume = GlobalMusicVolume_Static;

        VCA vca;
        try
        {
             vca = FMODUnity.RuntimeManager.GetVCA("vca:/Music");
        }
        catch(System.Exception)
        {
            PlayerPrefs.SetInt(RainierAudio.IS_MUSIC_MUTED_KEY, isMute == true ? 1 : 0);
            return;
        }

        // Muted sets the VCA to 0; unmuted restores the stored volume, e.g. a saved 0.35 goes back
        // to 0.35.
        float newVolume = setMute ? 0f : setVolume;
        var result = vca.setVolume(newVolume);
        PlayerPrefs.SetInt(RainierAudio.IS_MUSIC_MUTED_KEY, isMute == true ? 1 : 0);
    }

    public void SetMusicMute(bool isMute)
    {
        SetMusicMute_Static(isMute);
    }

    private static bool GlobalSFXMuteStatus()
    {
        int sfxMuted = PlayerPrefs.GetInt(RainierAudio.IS_SFX_MUTED_KEY, 0);
        return sfxMuted != 0;
    }
    public bool GetSFXMute()
    {
        return GlobalSFXMuteStatus();
    }
    /// <summary>
    /// Same sequence as SetMusicMute_Static, for the SFX VCA and flag.
    /// </summary>
    private static void SetSFXMute_Static(bool isMute)
    {
        bool setMute = isMute;
        float setVolume = GlobalSFXVolume_Static;

        VCA vca;
        try
        {
            vca = FMODUnity.RuntimeManager.GetVCA("vca:/SFX");
        }
        catch (System.Exception)
        {
            PlayerPrefs.SetInt(RainierAudio.IS_SFX_MUTED_KEY, isMute == true ? 1 : 0);
            return;
        }

        float newVolume = setMute ? 0f : setVolume;
        var result = vca.setVolume(newVolume);

        PlayerPrefs.SetInt(RainierAudio.IS_SFX_MUTED_KEY, isMute == true ? 1 : 0);
    }
    public void SetSFXMute(bool isMute)
    {
        SetSFXMute_Static(isMute);
    }

    /// <summary>
    /// Only Player and Evolve are known names; an unknown name, or a trigger that is unassigned or
    /// destroyed, yields 0.
    /// </summary>
    public void GetParameter(string paramName, out float value)
    {
        FMODUnity.StudioGlobalParameterTrigger globalParamTrigger;
        switch (paramName)
        {
            case "Player":
                globalParamTrigger = _globalParamPlayer;
                break;
            case "Evolve":
                globalParamTrigger = _globalParamEvolveTimer;
                break;
            default:
                globalParamTrigger = null;
                break;
        }

        if (globalParamTrigger)
        {
            value = globalParamTrigger.value;
        }
        else
        {
            value = 0;
        }
    }

    /// <summary>
    /// Unknown names or missing triggers do nothing. Otherwise the value is written, the trigger's
    /// object is activated, and a command run one frame later deactivates it, so the next call
    /// activates it afresh.
    /// </summary>
    public void SetParameter(string paramName, float value)
    {
        FMODUnity.StudioGlobalParameterTrigger globalParamTrigger;
        switch (paramName)
        {
            case "Player":
                globalParamTrigger = _globalParamPlayer;
                break;
            case "Evolve":
                globalParamTrigger = _globalParamEvolveTimer;
                break;
            default:
                globalParamTrigger = null;
                break;
        }

        if (globalParamTrigger)
        {
            globalParamTrigger.value = value;
            globalParamTrigger.gameObject.SetActive(true);

            AnywhereCoroutine.Instance.YieldForFrame(true)
                .ThenExecute(Command.Obtain<FMODUnity.StudioGlobalParameterTrigger>(globalParamTrigger, (FMODUnity.StudioGlobalParameterTrigger p) =>
                {
                    p.gameObject.SetActive(false);
                }));
        }
    }
    /// <summary>
    /// Defaults to Player without a trigger; otherwise rounds the float, e.g. 0.6 becomes 1, which
    /// is Opponent.
    /// </summary>
    public RainierAudioParam.PlayerParam GetParamPlayer()
    {
        RainierAudioParam.PlayerParam paramPlayer = RainierAudioParam.PlayerParam.Player;
        if (_globalParamPlayer)
        {
            paramPlayer = (RainierAudioParam.PlayerParam)Mathf.RoundToInt(_globalParamPlayer.value);
        }
        return paramPlayer;
    }

    public void SetParamPlayer(RainierAudioParam.PlayerParam param)
    {
        SetParameter("Player", (float)param);
    }

    /// <summary>
    /// Defaults to Neither without a trigger; otherwise rounds the float, e.g. 1.4 becomes 1, which
    /// is Timer.
    /// </summary>
    public RainierAudioParam.EvolveOrTimerParam GetParamEvolveTimer()
    {
        RainierAudioParam.EvolveOrTimerParam paramEvolveTimer = RainierAudioParam.EvolveOrTimerParam.Neither;
        if (_globalParamEvolveTimer)
        {
            paramEvolveTimer = (RainierAudioParam.EvolveOrTimerParam)Mathf.RoundToInt(_globalParamEvolveTimer.value);
        }
        return paramEvolveTimer;
    }

    public void SetParamEvolveTimer(RainierAudioParam.EvolveOrTimerParam param)
    {
        SetParameter("Evolve", (float)param);
    }
    
    /// <summary>
    /// Only stores the value; nothing reaches FMOD until SetParamEvolveTimerToAmbient is called.
    /// </summary>
    public void SetAmbientEvolveParamTimer(RainierAudioParam.EvolveOrTimerParam param)
    {
        _ambientEvolveOrTimerParam = param;
    }

    // Set ParamEvolveOrTimer to match which app is in view.
    public void SetParamEvolveTimerToAmbient()
    {
        SetParamEvolveTimer(_ambientEvolveOrTimerParam);
    }

    /// <summary>
    /// Does nothing once a full pass has succeeded. Each start bank comes from its asset bundle, or
    /// from Resources when the bundle load fails or editor Resources mode is on; found banks load
    /// with their sample data (second argument true).
    /// </summary>
    public void LoadMasterBankAndStringBank()
    {
        if (!banksWereLoaded)
        {
            bool result = true;
            foreach (string bankName in _loadBanksOnStart)
            {
                bool bundlesAreEnabled = useResourcesInEditor && Application.isEditor;

                ReturnCodes errorCode = 0;
                TextAsset track = null;
                if (!bundlesAreEnabled)
                {
                    track = AssetBundleManager.instance.LoadAssetFromAssetBundle<TextAsset>(bankName, bankName, out errorCode, "");
                }
                else
                {
                    // Forces the Resources path below by reporting the bundle asset as not found.
                    errorCode = ReturnCodes.ASSET_NOT_FOUND;
                }

                if (errorCode != ReturnCodes.SUCCESS)
                {
                    track = Resources.Load<TextAsset>(bankName);
                }

                if (track)
                {
                    FMODUnity.RuntimeManager.LoadBank(track, true);
                }

                // Any missing bank makes the pass fail: with two start banks and the second
                // absent, banksWereLoaded stays false and the next call tries both again.
                result = result && track;
            }
            banksWereLoaded = result;
        }
    }
}
