// Stand-in for the Unity engine: the Animator runs its controller's states, transitions and StateMachineBehaviours (no animation is evaluated); Animation keeps its clips.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum AnimatorControllerParameterType
    {
        Float = 1,
        Int = 3,
        Bool = 4,
        Trigger = 9
    }

    public struct AnimatorStateInfo
    {
        internal int m_Hash;
        internal int m_FullHash;
        internal float m_Length;
        internal float m_NormalizedTime;

        public int shortNameHash => m_Hash;
        public int fullPathHash => m_FullHash;
        public float length => m_Length;
        public float normalizedTime => m_NormalizedTime;
        public bool IsName(string name) => Animator.StringToHash(name) == m_Hash || Animator.StringToHash(name) == m_FullHash;
    }

    public class Animator : Behaviour
    {
        static readonly List<Animator> s_Running = new List<Animator>();

        readonly Dictionary<int, object> m_Parameters = new Dictionary<int, object>();
        readonly Dictionary<int, int> m_States = new Dictionary<int, int>();
        readonly Dictionary<string, StateMachineBehaviour[]> m_Behaviours = new Dictionary<string, StateMachineBehaviour[]>();
        RuntimeAnimatorController m_Controller;
        [NonSerialized] RuntimeAnimatorController m_Bound;
        [NonSerialized] RuntimeAnimatorController.State m_Current;
        [NonSerialized] RuntimeAnimatorController.State m_Pending;
        [NonSerialized] float m_Time;
        [NonSerialized] float m_PendingTime;
        [NonSerialized] bool m_Live;
        [NonSerialized] int m_Binds;

        public Animator() { s_Running.Add(this); }

        public float speed { get; set; } = 1f;

        /// <summary>Assigning a controller makes this Animator's own behaviours from the states' data and resets the parameters
        /// to the controller's; the default state is entered at the next animator update while the Animator is enabled.</summary>
        public RuntimeAnimatorController runtimeAnimatorController
        {
            get => m_Controller;
            set
            {
                m_Controller = value;
                Bind();
            }
        }

        /// <summary>Switched off, an Animator playing a controller resets, as the engine's does: its parameters and state go back
        /// to the controller's defaults (while off it answers none that was set).</summary>
        internal void Refresh()
        {
            bool live = isActiveAndEnabled;
            if (m_Live && !live && m_Controller != null) { m_Bound = null; Bind(); }
            m_Live = live;
        }

        void Bind()
        {
            if (ReferenceEquals(m_Bound, m_Controller)) return;
            m_Bound = m_Controller;
            m_Binds++;
            m_Current = m_Pending = null;
            m_Time = 0f;
            m_Behaviours.Clear();
            if (m_Controller == null) return;
            foreach (var p in m_Controller.parameters)
                m_Parameters[StringToHash(p.Key)] = p.Value == AnimatorControllerParameterType.Float ? 0f : p.Value == AnimatorControllerParameterType.Int ? 0 : false;
            foreach (var state in m_Controller.states)
                m_Behaviours[state.name] = state.CreateBehaviours();
        }

        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (char ch in name ?? "")
            {
                crc ^= (byte)ch;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            return unchecked((int)~crc);
        }

        public void SetBool(string name, bool value) => m_Parameters[StringToHash(name)] = value;
        public void SetBool(int id, bool value) => m_Parameters[id] = value;
        public bool GetBool(string name) => GetBool(StringToHash(name));
        // An Animator playing a controller resets on disable, as the engine's does: while its object is off it answers no set value.
        public bool GetBool(int id) => (m_Controller == null || isActiveAndEnabled) && m_Parameters.TryGetValue(id, out var v) && v is bool b && b;
        public void SetInteger(string name, int value) => m_Parameters[StringToHash(name)] = value;
        public void SetInteger(int id, int value) => m_Parameters[id] = value;
        public int GetInteger(string name) => GetInteger(StringToHash(name));
        public int GetInteger(int id) => m_Parameters.TryGetValue(id, out var v) && v is int i ? i : 0;
        public void SetFloat(string name, float value) => m_Parameters[StringToHash(name)] = value;
        public void SetFloat(int id, float value) => m_Parameters[id] = value;
        public float GetFloat(string name) => GetFloat(StringToHash(name));
        public float GetFloat(int id) => m_Parameters.TryGetValue(id, out var v) && v is float f ? f : 0f;
        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
        public void SetTrigger(int id) => m_Parameters[id] = true;
        public void ResetTrigger(string name) => ResetTrigger(StringToHash(name));
        public void ResetTrigger(int id) => m_Parameters[id] = false;

        public void Play(string stateName) => Play(StringToHash(stateName), -1, 0f);
        public void Play(string stateName, int layer) => Play(StringToHash(stateName), layer, 0f);
        public void Play(string stateName, int layer, float normalizedTime) => Play(StringToHash(stateName), layer, normalizedTime);
        public void Play(int stateNameHash) => Play(stateNameHash, -1, 0f);
        public void Play(int stateNameHash, int layer) => Play(stateNameHash, layer, 0f);

        /// <summary>With a controller, the state of that name is entered at the next animator update (an unknown name is
        /// refused with a warning); with none, the state is only recorded.</summary>
        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            if (m_Controller == null)
            {
                m_States[Math.Max(0, layer)] = stateNameHash;
                return;
            }
            var state = m_Controller.Find(stateNameHash);
            if (state == null)
            {
                Debug.LogWarning($"Animator.GotoState: State could not be found ({name})");
                return;
            }
            m_Pending = state;
            m_PendingTime = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            if (m_Controller == null)
                return new AnimatorStateInfo { m_Hash = m_States.TryGetValue(layerIndex, out var h) ? h : 0, m_Length = 0f, m_NormalizedTime = 1f };
            // An enabled Animator is in its controller's default state from the start, before the update that enters it.
            var current = m_Current ?? (isActiveAndEnabled ? m_Controller.Find(StringToHash(m_Controller.defaultState)) : null);
            if (current == null) return default;
            return new AnimatorStateInfo
            {
                m_Hash = StringToHash(current.name),
                m_FullHash = StringToHash("Base Layer." + current.name),
                m_Length = current.length,
                m_NormalizedTime = current.length > 0f ? m_Time / current.length : (m_Time > 0f ? 1f : 0f)
            };
        }

        /// <summary>The engine's animation update, after Update and the coroutines, before LateUpdate.</summary>
        internal static void UpdateAll(float deltaTime)
        {
            s_Running.RemoveAll(a => a.m_Destroyed);
            foreach (var animator in s_Running.ToArray())
                if (animator.m_Controller != null && animator.isActiveAndEnabled)
                {
                    animator.Bind();
                    animator.Tick(deltaTime);
                }
        }

        /// <summary>One update: enter the default state or the one played, else follow the first transition whose
        /// conditions hold (any-state transitions first; the triggers it uses are consumed), else advance the state's time
        /// and call its behaviours' OnStateUpdate.</summary>
        void Tick(float deltaTime)
        {
            if (m_Current == null && m_Pending == null) m_Pending = m_Controller.Find(StringToHash(m_Controller.defaultState));
            if (m_Current == null && m_Pending == null) return;
            if (m_Pending != null)
            {
                var target = m_Pending;
                float time = m_PendingTime * target.length;
                m_Pending = null;
                m_PendingTime = 0f;
                Switch(target, time);
                return;
            }
            foreach (var t in m_Controller.transitions.FindAll(t => t.from == "Any State").Concat(m_Controller.transitions.FindAll(t => t.from == m_Current.name)))
            {
                if (t.atEnd && GetCurrentAnimatorStateInfo(0).normalizedTime < 1f) continue;
                if (!t.atEnd && t.conditions.Count == 0) continue;
                if (!t.conditions.TrueForAll(Holds)) continue;
                foreach (var c in t.conditions)
                    if (m_Controller.parameters.TryGetValue(c.parameter, out var type) && type == AnimatorControllerParameterType.Trigger)
                        ResetTrigger(c.parameter);
                var target = m_Controller.Find(StringToHash(t.to));
                if (target == null) throw new InvalidOperationException($"Animator controller {m_Controller.name}: no state {t.to}");
                Switch(target, 0f);
                return;
            }
            m_Time += deltaTime * speed;
            var info = GetCurrentAnimatorStateInfo(0);
            foreach (var b in m_Behaviours[m_Current.name]) Send(() => b.OnStateUpdate(this, info, 0), b);
        }

        void Switch(RuntimeAnimatorController.State target, float time)
        {
            int binds = m_Binds;
            if (m_Current != null)
            {
                var exitInfo = GetCurrentAnimatorStateInfo(0);
                foreach (var b in m_Behaviours[m_Current.name]) Send(() => b.OnStateExit(this, exitInfo, 0), b);
                if (binds != m_Binds) return;
            }
            m_Current = target;
            m_Time = time;
            var info = GetCurrentAnimatorStateInfo(0);
            foreach (var b in m_Behaviours[target.name])
            {
                if (m_Current != target || binds != m_Binds) return;
                Send(() => b.OnStateEnter(this, info, 0), b);
            }
        }

        /// <summary>A behaviour's exception is logged, as the engine does, and the update goes on.</summary>
        static void Send(Action message, StateMachineBehaviour behaviour)
        {
            try { message(); }
            catch (Exception e) { Debug.LogException(e, behaviour); }
        }

        bool Holds(RuntimeAnimatorController.Condition c)
        {
            int id = StringToHash(c.parameter);
            m_Parameters.TryGetValue(id, out var v);
            float value = v is float f ? f : v is int i ? i : v is bool b && b ? 1f : 0f;
            switch (c.mode)
            {
                case AnimatorConditionMode.If: return value != 0f;
                case AnimatorConditionMode.IfNot: return value == 0f;
                case AnimatorConditionMode.Greater: return value > c.threshold;
                case AnimatorConditionMode.Less: return value < c.threshold;
                case AnimatorConditionMode.Equals: return value == c.threshold;
                case AnimatorConditionMode.NotEqual: return value != c.threshold;
            }
            return false;
        }
    }

    public enum AnimatorConditionMode
    {
        If = 1,
        IfNot = 2,
        Greater = 3,
        Less = 4,
        Equals = 6,
        NotEqual = 7
    }

    // A legacy animation: a clip played by name sends its events to the object when the clip's length has run (no
    // curve is evaluated).
    public class Animation : Behaviour
    {
        static readonly List<Animation> s_Playing = new List<Animation>();
        readonly Dictionary<string, AnimationClip> m_Clips = new Dictionary<string, AnimationClip>();
        AnimationClip m_Playing;
        float m_Time;

        public AnimationClip clip { get; set; }

        public void AddClip(AnimationClip clip, string newName) => m_Clips[newName] = clip;
        public bool Play() => clip != null;

        public bool Play(string animation)
        {
            if (!m_Clips.TryGetValue(animation, out m_Playing)) return false;
            m_Time = 0f;
            if (!s_Playing.Contains(this)) s_Playing.Add(this);
            return true;
        }

        /// <summary>The engine's animation update: each clip that has run its length sends its events.</summary>
        internal static void UpdateAll(float deltaTime)
        {
            s_Playing.RemoveAll(a => a.m_Destroyed);
            foreach (var animation in s_Playing.ToArray())
            {
                if (!animation.isActiveAndEnabled || (animation.m_Time += deltaTime) < animation.m_Playing.length) continue;
                s_Playing.Remove(animation);
                foreach (var e in animation.m_Playing.events) Engine.SendMessage(animation.gameObject, e.functionName);
            }
        }
        public void Stop() => s_Playing.Remove(this);
        public void Stop(string name) => s_Playing.Remove(this);
    }
}
