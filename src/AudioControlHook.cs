using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LANNOLIX;
using LANNOLIX.Audio.API;
using FMODUnity;
using FMOD.Studio;
using LANNOLIX.Coroutines;
using FMOD;

/// <summary>
/// Wraps one StudioEventEmitter and lazily creates its own EventInstance from the emitter's event
/// path. ExecuteInEditMode lets the emitter be added in the editor, but instances are only created
/// while playing.
/// </summary>
[Serializable]
[ExecuteInEditMode]
public class AudioControlHook : AbstractAudioControlHook
{ 
    [SerializeField]
    private bool _playOnStart = true;
	/// <summary>
	/// Handle of the running fade, kept so a new fade can stop the previous one before it starts.
	/// </summary>
	private UnityEngine.Coroutine _fading;

    private Guid eventGuid = Guid.Empty;

    //cached variables
    private StudioEventEmitter _studioEventEmitter;
    /// <summary>
    /// True once an EventInstance exists for the current event path. Cleared when the emitter
    /// reference is set to null or the event name changes.
    /// </summary>
    private bool _isEventInstanceSet = false;
    private EventInstance _eventInstance;

    [SerializeField] private bool renameGameObject = false;
    public bool isVerbose = false;
    
    private StudioEventEmitter studioEventEmitter
    {
        get
        {
            // Unity's overloaded bool is false for a destroyed component, so a getter called after
            // destruction neither touches gameObject nor creates an instance.
            if (this)
            {
                //if reference is lost, try to get again
                if (!_studioEventEmitter)
                {
                    _studioEventEmitter = gameObject.GetComponent<StudioEventEmitter>();
                    //if failed to get component from object, then add it (primarily for editor purposes)
                    if (!_studioEventEmitter)
                    {
                        // The added emitter is left disabled so it does not play on its own.
                        // Playback goes through this hook's own EventInstance instead.
                        _studioEventEmitter = gameObject.AddComponent<StudioEventEmitter>();
                        _studioEventEmitter.enabled = false;
                        _studioEventEmitter.PlayEvent = EmitterGameEvent.ObjectEnable;
                    }
                }

                //if got StudioEventEmittter and event name is not empty, then try to instantiate event instance
                if (_studioEventEmitter
                    && !_isEventInstanceSet
                    && !string.IsNullOrEmpty(_studioEventEmitter.Event)
                    && Application.isPlaying)
                {
                    // An unknown event path leaves the flag false, so creation is tried again on
                    // the next access.
                    try
                    {
                        _eventInstance = RuntimeManager.CreateInstance(_studioEventEmitter.Event);
                        _isEventInstanceSet = true;
                    }
                    catch (EventNotFoundException)
                    {
                    }
                }
            }

            return _studioEventEmitter;
        }

        set
        {
            _studioEventEmitter = value;
            
            //if _studioEventEmitter is null, then raise flag that EventInstance is not instantiated,
            //otherwise leave the flag as it was
            _isEventInstanceSet = _isEventInstanceSet && value;
        }
    }

    private bool isEventInstanceSet
    {
        get
        {
            return _isEventInstanceSet;
        }

        set
        {
            _isEventInstanceSet = value;
        }
    }
    
    //prefix with underscore to be consistent with FMOD.Studio.EventInstance class
    private EventInstance eventInstance
    {
        get
        {
            SetupEventInstance();
            return _eventInstance;
        }
    }

    /// <summary>
    /// Creates the instance only when none exists yet. It does not check Application.isPlaying,
    /// unlike the getter above.
    /// </summary>
    private void SetupEventInstance()
    {
        //if studioEventEmitter is already referenced to the object and event instance is not set yet, 
        //instantiate event instance
        if (studioEventEmitter && !_isEventInstanceSet)
        {
            try
            {
                _eventInstance = RuntimeManager.CreateInstance(studioEventEmitter.Event);
                _isEventInstanceSet = true;
            }
            catch (EventNotFoundException)
            {
            }
        }
    }

    /// <summary>
    /// The flag is raised while Event is assigned, so the getter does not create an instance for
    /// the old path. It is then lowered so SetupEventInstance creates one for the new path.
    /// </summary>
    private void UpdateEventName(string evtName)
    {
        if (_isEventInstanceSet)
        {
            _eventInstance.stop(STOP_MODE.IMMEDIATE);
            _eventInstance.release();
        }

        //raise flag that event instantiation request is made
        _isEventInstanceSet = true;
        
        //update event name
        studioEventEmitter.Event = evtName;
        
        //lower flag that event instantiation request is made
        _isEventInstanceSet = false;
        
        //make request for event instantiation
        SetupEventInstance();
    }

    // Use this for initialization
    void Start()
    {
        if (Application.isPlaying && _playOnStart && !string.IsNullOrEmpty(studioEventEmitter.Event))
        {
            Play();
        }
    }

    /// <summary>
    /// true sets full volume (1) and false sets 0, the reverse of what the name suggests.
    /// </summary>
    void Mute(bool isOn)
    {
        if (Application.isPlaying)
        {
            try
            {
                eventInstance.setVolume(isOn ? 1f : 0f);
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// Runs on a shared coroutine host, so the fade keeps going even if this object is deactivated.
    /// Only one fade runs per hook at a time.
    /// </summary>
    public override void FadeVolumeOverTime(float targetVol, float aTime)
    { 
		if (_fading != null) {
            AnywhereCoroutine.Instance.unmanaged.StopCoroutine (_fading);
		}

		_fading = AnywhereCoroutine.Instance.unmanaged.StartCoroutine (Coroutine_FadeVolumeOverTime (targetVol, aTime));
    }

    /// <summary>
    /// t goes from 0 to 1 over aTime seconds. For example, with aTime = 2 at 60 fps, t grows by
    /// about 0.0083 per frame and the fade takes about 120 frames. If aTime is 0, t becomes
    /// infinity after the first frame and the fade ends at once.
    /// </summary>
    private IEnumerator Coroutine_FadeVolumeOverTime(float targetVol, float aTime)
    {
        float startVol = GetVolume();
        float t = 0f;
        while (t < 1f)
        {
            SetVolume(Mathf.Lerp(startVol, targetVol, t));
            yield return null;
            t += Time.deltaTime / aTime;
        }
        // Sets the exact target, because the last step inside the loop stops short of t = 1.
        SetVolume(targetVol);
    }

    /// <summary>
    /// Set the current volume of the gameobject. Range from 0.0 to 1.0.
    /// <param name="value"> A range 0...1 (Off to Full Volume).</param>
    /// </summary>
    public override void SetVolume(float value)
    {
        try
        {
            float clampVal = Mathf.Clamp(value, 0f, 1f);
            eventInstance.setVolume(clampVal);
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Stop playing the audio.
    /// </summary>
    public override void Stop()
    {
        try
        {
            eventInstance.stop(STOP_MODE.IMMEDIATE);
            eventInstance.release();
            // Drops the emitter reference and clears the instance flag, so the next Play creates a
            // new EventInstance. The stopped instance is released here.
            studioEventEmitter = null;
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Play the this.
    /// </summary>
    public override void Play(string optAudioName = "")
    {
        try
        {
            // An empty name replays the emitter's current event. A non-empty name replaces the
            // emitter's event path first.
            if (!string.IsNullOrEmpty(optAudioName))
            {
                UpdateEventName(optAudioName);
            }

            // Copies the emitter's authored parameter values into the instance before start, so
            // they take effect when the event begins.
            ParamRef[] studioEventParams = studioEventEmitter.Params;
            if (studioEventParams != null)
            {
                foreach (ParamRef param in studioEventParams)
                {
                    eventInstance.setParameterByName(param.Name, param.Value, false);
                }
            }
        
            FMOD.RESULT res = eventInstance.start();

            // Only records the event GUID, for diagnostics.
            if (isVerbose)
            {
                FMOD.Studio.EventDescription eventDesc = RuntimeManager.GetEventDescription(studioEventEmitter.Event);
                eventDesc.getID(out eventGuid);
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Get the current volume of the gameobject.   Range from 0.0 to 1.0;
    /// <returns> The Current Volume (0...1) </returns>
    /// </summary>
    public override float GetVolume()
    {
        try
        {
            // Reports full volume when no instance exists yet, and does not create one just to
            // read it.
            if (isEventInstanceSet)
            {
                float volume = 1f;
                eventInstance.getVolume(out volume);
                return volume;
            }
            else
            {
                return 1f;
            }
        }
        catch (Exception ex)
        {
            return 0f;
        }
    }

    /// <summary>
    /// Get the name of the FmodEvent in the studioEventEmitter on this gameobject.
    /// <returns> the name of the FmodEvent </returns>
    /// </summary>
    public override string GetEventName()
    {
        string eventName = "NOT FOUND";

        if (studioEventEmitter)
        {
            eventName = studioEventEmitter.Event;
        }

        return eventName;
    }

    /// <summary>
    /// Get if the AudioControlHook is playing .
    /// <returns> true if the AudioControlHook is playing. </returns>
    /// </summary>
    public override bool GetIsPlaying()
    {
        FMOD.Studio.PLAYBACK_STATE playbackState = new PLAYBACK_STATE();
        //GetPlaybackState returns an error
        if (eventInstance.getPlaybackState(out playbackState) != FMOD.RESULT.OK)
        {
            return false;
        }
        //if playbackState == PLAYBACK_STATE.PLAYING return true else return false
        return playbackState == FMOD.Studio.PLAYBACK_STATE.PLAYING;
    }

    /// <summary>
    /// Called when the object is destroyed.
    /// </summary>
    void OnDestroy()
    {
        if(Application.isPlaying) 
        {
            Stop();
        }
    }

    /// <summary>
    /// Try to get the parameter on the audio with the name specified in parameterName.
    /// <param name= "parameterName"> The name of the atrribute on the sound you wish to retrieve.</param>
    /// <returns> the value of the parameterName is a float </returns>
    /// </summary>
    public float GetParameter(string parameterName, out float val)
    {
        // Starts at 0, so a failed lookup yields 0. The value is both returned and written to val.
        val = 0f;

        try
        {
            eventInstance.getParameterByName(parameterName, out val);
        }
        catch (EventNotFoundException)
        {
        }
        return val;
    }

    /// <summary>
    /// Try to set the parameter with a value on the audio with the name specified in parameterName.
    /// <param name="parameterName"> The name of the atrribute on the sound you wish to modify.</param>
    /// <param name="value"> the integer value you'd like to assign to the parameter.</param>
    /// </summary>
    public void SetParameter(string parameterName, float value)
    {
        try
        {
            eventInstance.setParameterByName(parameterName, value, false);
        }
        catch (EventNotFoundException)
        {
        }
    }

    /// <summary>
    /// Used in conjunction with special beat markers to queue outro sequencing.
    /// </summary>
    public void TriggerOutroFromLoop()
    {
        // Uses the backing field directly, so no instance is created just to trigger a cue.
        if (_isEventInstanceSet)
        {
            try
            {
                _eventInstance.triggerCue();
            }
            catch (Exception)
            {
            }
        }
    }
}
