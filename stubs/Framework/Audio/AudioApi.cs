// Replacement for the maker's audio library: the audio-manager contract, sound-bank collections and control hooks.
using System.Collections.Generic;
using UnityEngine;

namespace LANNOLIX.Audio.API
{
    public interface IAudioManager
    {
        void RegisterAudioCollection(AbstractAudioCollection audioCollection);
        void UnregisterAudioCollection(AbstractAudioCollection audioCollection);
        bool GetMusicMute();
        void SetMusicMute(bool isMute);
        bool GetSFXMute();
        void SetSFXMute(bool isMute);
    }

    public class AudioManager
    {
        private static AudioManager instance;

        public static AudioManager Instance => instance ?? (instance = new AudioManager());

        public IAudioManager audioManager { get; private set; }

        public void SetAudioManager(IAudioManager manager)
        {
            audioManager = manager;
        }
    }

    /// <summary>A set of sound banks that registers with the audio manager once started.</summary>
    public abstract class AbstractAudioCollection : MonoBehaviour
    {
        public enum GetSoundBankResult
        {
            Success,
            Error,
            NotRegistered
        }

        [SerializeField]
        protected List<string> _requiredBanks = new List<string>();

        private bool registered;

        protected virtual void Start()
        {
            IAudioManager manager = AudioManager.Instance.audioManager;
            if (manager != null)
            {
                manager.RegisterAudioCollection(this);
                registered = true;
            }
            AfterStart();
        }

        public virtual void AfterStart()
        {
        }

        protected virtual void OnDestroy()
        {
            if (registered)
                AudioManager.Instance.audioManager?.UnregisterAudioCollection(this);
            registered = false;
        }

        public abstract List<string> GetSoundBankNames();

        public abstract TextAsset GetSoundBank(string byName, out GetSoundBankResult resultCode);

        public void Play(AbstractAudioControlHook hook)
        {
            if (hook)
                hook.Play();
        }
    }

    /// <summary>A component that plays and controls one sound event.</summary>
    public abstract class AbstractAudioControlHook : MonoBehaviour
    {
        public abstract void Play(string optAudioName = "");
        public abstract void Stop();
        public abstract void SetVolume(float value);
        public abstract float GetVolume();
        public abstract void FadeVolumeOverTime(float targetVol, float aTime);
        public abstract string GetEventName();
        public abstract bool GetIsPlaying();
    }
}
