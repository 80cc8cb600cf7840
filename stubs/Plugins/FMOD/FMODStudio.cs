// Replacement for the FMOD Studio API: event instances, descriptions and VCAs that keep their state and play nothing.
using System;
using System.Collections.Generic;

namespace FMOD
{
    public enum RESULT { OK, ERR_INVALID_HANDLE, ERR_EVENT_NOTFOUND }
}

namespace FMOD.Studio
{
    public enum PLAYBACK_STATE { PLAYING, SUSTAINING, STOPPED, STARTING, STOPPING }
    public enum STOP_MODE { ALLOWFADEOUT, IMMEDIATE }

    internal sealed class EventState
    {
        public string path;
        public Guid id;
        public PLAYBACK_STATE state = PLAYBACK_STATE.STOPPED;
        public float volume = 1f;
        public int cues;
        public bool released;
        public readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
    }

    public struct EventInstance
    {
        internal EventState s;

        public bool isValid() => s != null && !s.released;
        public RESULT start() => Do(e => e.state = PLAYBACK_STATE.PLAYING);
        /// <summary>
        /// The mode is ignored and the state becomes STOPPED at once; in FMOD, ALLOWFADEOUT passes
        /// through STOPPING while the event fades out.
        /// </summary>
        public RESULT stop(STOP_MODE mode) => Do(e => e.state = PLAYBACK_STATE.STOPPED);
        public RESULT release() => Do(e => e.released = true);
        public RESULT triggerCue() => Do(e => e.cues++);
        public RESULT setVolume(float volume) => Do(e => e.volume = volume);
        public RESULT setParameterByName(string name, float value, bool ignoreseekspeed = false) => Do(e => e.parameters[name] = value);

        public RESULT getVolume(out float volume)
        {
            volume = s?.volume ?? 0f;
            return Result;
        }

        public RESULT getParameterByName(string name, out float value)
        {
            value = 0f;
            if (s == null) return RESULT.ERR_INVALID_HANDLE;
            s.parameters.TryGetValue(name, out value);
            return RESULT.OK;
        }

        public RESULT getPlaybackState(out PLAYBACK_STATE state)
        {
            state = s?.state ?? PLAYBACK_STATE.STOPPED;
            return Result;
        }

        RESULT Result => s == null || s.released ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;

        RESULT Do(Action<EventState> change)
        {
            if (s == null || s.released) return RESULT.ERR_INVALID_HANDLE;
            change(s);
            return RESULT.OK;
        }
    }

    public struct EventDescription
    {
        internal string path;

        public RESULT getID(out Guid id)
        {
            // The GUID here is hashed from the path, not the ID that FMOD reads from the Studio
            // project.
            id = path == null ? Guid.Empty : FMODUnity.RuntimeManager.PathToGuid(path);
            return path == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }
    }

    public struct VCA
    {
        internal string path;

        public RESULT setVolume(float volume)
        {
            if (path == null) return RESULT.ERR_INVALID_HANDLE;
            FMODUnity.RuntimeManager.vcaVolumes[path] = volume;
            return RESULT.OK;
        }

        public RESULT getVolume(out float volume)
        {
            volume = 1f;
            if (path == null) return RESULT.ERR_INVALID_HANDLE;
            if (FMODUnity.RuntimeManager.vcaVolumes.TryGetValue(path, out float v)) volume = v;
            return RESULT.OK;
        }
    }
}
