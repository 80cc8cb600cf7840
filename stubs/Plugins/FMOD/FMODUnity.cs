// Replacement for the FMOD for Unity integration: runtime manager, emitter and global parameter trigger without an audio device.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using FMOD;
using FMOD.Studio;
using UnityEngine;

namespace FMODUnity
{
    public enum EmitterGameEvent { None, ObjectStart, ObjectEnable }

    [Serializable]
    public class ParamRef
    {
        public string Name;
        public float Value;
    }

    public class EventNotFoundException : Exception
    {
        public EventNotFoundException(string path) : base("FMOD event not found: " + path) { }
    }

    public class BankLoadException : Exception
    {
        public BankLoadException(string path, RESULT result) : base("FMOD bank load failed: " + path + " (" + result + ")") { }
    }

    public static class RuntimeManager
    {
        static readonly HashSet<string> banks = new HashSet<string>();
        internal static readonly Dictionary<string, float> vcaVolumes = new Dictionary<string, float>();
        internal static readonly Dictionary<string, float> globalParameters = new Dictionary<string, float>();

        public static EventInstance CreateInstance(string path)
        {
            // Any non-empty path gives an instance here, while FMOD for Unity throws
            // EventNotFoundException for a path that no loaded bank holds.
            if (string.IsNullOrEmpty(path)) throw new EventNotFoundException(path);
            return new EventInstance { s = new EventState { path = path, id = PathToGuid(path) } };
        }

        public static EventDescription GetEventDescription(string path)
        {
            if (string.IsNullOrEmpty(path)) throw new EventNotFoundException(path);
            return new EventDescription { path = path };
        }

        public static VCA GetVCA(string path) => new VCA { path = path };

        public static bool HasBankLoaded(string loadedBank) => banks.Contains(loadedBank);

        public static void LoadBank(TextAsset asset, bool loadSamples = false)
        {
            if (asset == null) throw new BankLoadException("null", RESULT.ERR_INVALID_HANDLE);
            // Only the asset name is kept and no bank data is loaded; loads are not counted, so
            // one UnloadBank removes the bank, unlike the reference count in FMOD for Unity.
            banks.Add(asset.name);
        }

        public static void UnloadBank(string bank) => banks.Remove(bank);

        internal static Guid PathToGuid(string path) => new Guid(MD5.HashData(Encoding.UTF8.GetBytes(path)));
    }

    public class StudioEventEmitter : MonoBehaviour
    {
        public string Event = "";
        public EmitterGameEvent PlayEvent = EmitterGameEvent.None;
        public ParamRef[] Params = new ParamRef[0];
        [NonSerialized] EventInstance instance;

        void OnEnable()
        {
            if (PlayEvent == EmitterGameEvent.ObjectEnable) Play();
        }

        void Start()
        {
            if (PlayEvent == EmitterGameEvent.ObjectStart) Play();
        }

        void OnDisable()
        {
            if (instance.isValid()) instance.stop(STOP_MODE.IMMEDIATE);
        }

        public void Play()
        {
            if (string.IsNullOrEmpty(Event)) return;
            if (!instance.isValid()) instance = RuntimeManager.CreateInstance(Event);
            foreach (ParamRef p in Params ?? new ParamRef[0]) instance.setParameterByName(p.Name, p.Value);
            instance.start();
        }
    }

    public class StudioGlobalParameterTrigger : MonoBehaviour
    {
        public string parameter = "";
        public float value;

        void OnEnable()
        {
            if (!string.IsNullOrEmpty(parameter)) RuntimeManager.globalParameters[parameter] = value;
        }
    }
}
