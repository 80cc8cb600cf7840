// Stand-in for the Unity engine: the host loop (not Unity API) that Player and tests step, with the object registry, messages and coroutine scheduler.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        static readonly List<GameObject> s_Objects = new List<GameObject>();
        static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
        static readonly List<KeyValuePair<Object, double>> s_DestroyQueue = new List<KeyValuePair<Object, double>>();
        static readonly List<AsyncOperation> s_Operations = new List<AsyncOperation>();
        static readonly Dictionary<(Type, string, int), MethodInfo> s_Methods = new Dictionary<(Type, string, int), MethodInfo>();
        static bool s_QuitRequested;

        sealed class InvokeEntry
        {
            public MonoBehaviour owner;
            public string method;
            public double time;
        }

        public static bool QuitRequested => s_QuitRequested;

        public static void Step(float deltaTime = 1f / 60f)
        {
            var previous = MainThreadContext.Enter();
            try { Frame(deltaTime); }
            finally { MainThreadContext.Exit(previous); }
        }

        /// <summary>
        /// A frame here calls no FixedUpdate or OnGUI and runs no physics step, unlike Unity's
        /// player loop.
        /// </summary>
        static void Frame(float deltaTime)
        {
            Time.Advance(deltaTime);
            Input.BeginFrame();
            SceneManager.ProcessPending();
            foreach (var mb in s_Behaviours.ToArray())
            {
                if (mb.m_Destroyed || !mb.m_Live || mb.m_Started) continue;
                mb.m_Started = true;
                if (Call(mb, "Start") is IEnumerator routine && Object.IsAlive(mb) && mb.m_GameObject.activeInHierarchy)
                    StartCoroutine(mb, routine, "Start");
            }
            foreach (var mb in s_Behaviours.ToArray())
                if (!mb.m_Destroyed && mb.m_Live && mb.m_Started) Call(mb, "Update");
            ProcessInvokes();
            MainThreadContext.Instance.Execute();
            ProcessCoroutines(false);
            ProcessOperations();
            Animator.UpdateAll(deltaTime);
            Animation.UpdateAll(deltaTime);
            foreach (var mb in s_Behaviours.ToArray())
                if (!mb.m_Destroyed && mb.m_Live && mb.m_Started) Call(mb, "LateUpdate");
            ProcessCoroutines(true);
            ProcessDestroyQueue();
            s_Objects.RemoveAll(o => o.m_Destroyed);
            s_Behaviours.RemoveAll(o => o.m_Destroyed);
            s_Coroutines.RemoveAll(c => c.m_Done);
        }

        public static void RunFrames(int count, float deltaTime = 1f / 60f)
        {
            for (int i = 0; i < count; i++) Step(deltaTime);
        }

        /// <summary>
        /// Runs frames until the condition holds, at most maxFrames. What it waits for may be work on other threads, so
        /// each frame takes a millisecond at least, as a real frame takes time.
        /// </summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames, float deltaTime = 1f / 60f)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition()) return true;
                Step(deltaTime);
                System.Threading.Thread.Sleep(1);
            }
            return condition();
        }

        public static void Reset()
        {
            s_DestroyQueue.Clear();
            // An object that a destroyed one's OnDisable or OnDestroy creates (a coroutine host asked for again) goes too,
            // rather than living on outside the registry.
            for (int pass = 0; pass < 4 && s_Objects.Exists(go => !go.m_Destroyed); pass++)
                foreach (var go in s_Objects.ToArray())
                    if (!go.m_Destroyed && go.m_Transform.m_Parent == null) DestroyNow(go);
            s_Objects.Clear();
            s_Behaviours.Clear();
            s_Coroutines.Clear();
            s_Invokes.Clear();
            s_DestroyQueue.Clear();
            s_Operations.Clear();
            s_QuitRequested = false;
            MainThreadContext.Instance.Clear();
            SceneManager.ResetScenes();
            Application.ResetState();
            Debug.ResetLogger();
            Screen.width = 1920;
            Screen.height = 1080;
            Time.ResetTime();
            Input.ResetState();
            PlayerPrefs.ResetCache();
            Resources.ClearCache();
        }

        internal static void RequestQuit()
        {
            if (s_QuitRequested) return;
            s_QuitRequested = true;
            foreach (var mb in s_Behaviours.ToArray())
                if (!mb.m_Destroyed && mb.m_Live) Call(mb, "OnApplicationQuit");
        }

        // ---- registry ----

        internal static void Register(GameObject go)
        {
            s_Objects.Add(go);
            AddRoot(go);
        }

        internal static IEnumerable<GameObject> AllGameObjects()
        {
            foreach (var go in s_Objects.ToArray()) if (!go.m_Destroyed) yield return go;
        }

        internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
        {
            foreach (var go in AllGameObjects())
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) { yield return go; continue; }
                foreach (var c in go.m_Components.ToArray())
                    if (!c.m_Destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }

        internal static void AddRoot(GameObject go) => go.m_Scene?.roots.Add(go);
        internal static void RemoveRoot(GameObject go) => go.m_Scene?.roots.Remove(go);
        internal static int RootIndex(GameObject go) => go.m_Scene == null ? 0 : go.m_Scene.roots.IndexOf(go);

        internal static void SetRootIndex(GameObject go, int index)
        {
            var roots = go.m_Scene?.roots;
            if (roots == null) return;
            roots.Remove(go);
            roots.Insert(Mathf.Clamp(index, 0, roots.Count), go);
        }

        // ---- messages and lifecycle ----

        internal static MethodInfo FindMethod(Type type, string name, int paramCount)
        {
            var key = (type, name, paramCount);
            if (s_Methods.TryGetValue(key, out var m)) return m;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Object); t = t.BaseType)
            {
                foreach (var mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (mi.Name == name && mi.GetParameters().Length == paramCount && !mi.ContainsGenericParameters) { m = mi; break; }
                if (m != null) break;
            }
            s_Methods[key] = m;
            return m;
        }

        internal static object Call(object target, string name, params object[] args)
        {
            var m = FindMethod(target.GetType(), name, args?.Length ?? 0);
            if (m == null) return null;
            var previous = MainThreadContext.Enter();
            try
            {
                return m.Invoke(target, args != null && args.Length == 0 ? null : args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, target as Object);
                return null;
            }
            finally
            {
                MainThreadContext.Exit(previous);
            }
        }

        internal static void AddBehaviour(MonoBehaviour mb) => s_Behaviours.Add(mb);

        internal static void OnComponentAdded(Component c)
        {
            if (c is MonoBehaviour mb) s_Behaviours.Add(mb);
            RefreshComponent(c);
        }

        internal static void RefreshComponent(Component c)
        {
            if (c is Animator animator) animator.Refresh();
            if (!(c is MonoBehaviour mb) || mb.m_Destroyed || mb.m_GameObject == null) return;
            bool goActive = mb.m_GameObject.activeInHierarchy;
            if (goActive && !mb.m_Awoken)
            {
                mb.m_Awoken = true;
                Call(mb, "Awake");
                if (mb.m_Destroyed) return;
                goActive = mb.m_GameObject.activeInHierarchy;
            }
            bool live = goActive && mb.m_Enabled;
            if (live && !mb.m_Live)
            {
                mb.m_Live = true;
                Call(mb, "OnEnable");
            }
            else if (!live && mb.m_Live)
            {
                mb.m_Live = false;
                Call(mb, "OnDisable");
            }
            if (!goActive) StopCoroutines(mb, co => true);
        }

        internal static void RefreshHierarchy(GameObject go)
        {
            if (go.m_Destroyed) return;
            foreach (var c in go.m_Components.ToArray()) RefreshComponent(c);
            foreach (var child in go.m_Transform.m_Children.ToArray()) RefreshHierarchy(child.m_GameObject);
        }

        internal static void SendMessage(GameObject go, string message)
        {
            foreach (var c in go.m_Components.ToArray())
                if (c is MonoBehaviour mb && !mb.m_Destroyed && mb.m_Awoken) Call(mb, message);
        }

        internal static void SendMessageToHierarchy(GameObject go, string message)
        {
            foreach (var c in go.m_Components.ToArray())
                if (c is MonoBehaviour mb && !mb.m_Destroyed && mb.m_Awoken) Call(mb, message);
            foreach (var child in go.m_Transform.m_Children.ToArray()) SendMessageToHierarchy(child.m_GameObject, message);
        }

        // ---- destruction ----

        internal static void ScheduleDestroy(Object obj, float t) => s_DestroyQueue.Add(new KeyValuePair<Object, double>(obj, Time.s_Time + Math.Max(0f, t)));

        static void ProcessDestroyQueue()
        {
            var due = new List<Object>();
            s_DestroyQueue.RemoveAll(e => { if (e.Value <= Time.s_Time + 1e-6) { due.Add(e.Key); return true; } return false; });
            foreach (var o in due) if (Object.IsAlive(o)) DestroyNow(o);
        }

        internal static void DestroyNow(Object obj)
        {
            switch (obj)
            {
                case GameObject go: DestroyGameObject(go); break;
                case Transform t: Debug.LogError($"Destroying the transform component of '{t.name}' is not permitted. Destroy the GameObject instead."); break;
                case Component c: DestroyComponent(c); break;
                default:
                    if (obj is ScriptableObject)
                    {
                        Call(obj, "OnDisable");
                        Call(obj, "OnDestroy");
                    }
                    obj.m_Destroyed = true;
                    break;
            }
        }

        static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                if (mb.m_Live) { mb.m_Live = false; Call(mb, "OnDisable"); }
                if (mb.m_Awoken) Call(mb, "OnDestroy");
                StopCoroutines(mb, co => true);
                CancelInvoke(mb, null);
            }
            c.m_Destroyed = true;
            c.m_GameObject?.m_Components.Remove(c);
        }

        static void DestroyGameObject(GameObject go)
        {
            var all = new List<GameObject>();
            Collect(go, all);
            foreach (var g in all)
                foreach (var c in g.m_Components.ToArray())
                    if (c is MonoBehaviour mb && mb.m_Live && !mb.m_Destroyed) { mb.m_Live = false; Call(mb, "OnDisable"); }
            foreach (var g in all)
                foreach (var c in g.m_Components.ToArray())
                    if (c is MonoBehaviour mb && mb.m_Awoken && !mb.m_Destroyed) Call(mb, "OnDestroy");
            foreach (var g in all)
            {
                foreach (var c in g.m_Components)
                {
                    if (c is MonoBehaviour mb) { StopCoroutines(mb, co => true); CancelInvoke(mb, null); }
                    c.m_Destroyed = true;
                }
                g.m_Destroyed = true;
            }
            var t = go.m_Transform;
            if (t.m_Parent != null) t.m_Parent.m_Children.Remove(t);
            else RemoveRoot(go);
            t.m_Parent = null;
        }

        static void Collect(GameObject go, List<GameObject> into)
        {
            if (go.m_Destroyed) return;
            into.Add(go);
            foreach (var child in go.m_Transform.m_Children.ToArray()) Collect(child.m_GameObject, into);
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            var c = new Coroutine { m_Owner = owner, m_Routine = routine, m_MethodName = methodName };
            c.m_Stack.Push(routine);
            s_Coroutines.Add(c);
            Advance(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> match)
        {
            foreach (var c in s_Coroutines.ToArray())
                if (c.m_Owner == (object)owner && !c.m_Done && match(c)) Finish(c);
        }

        static void Finish(Coroutine c)
        {
            c.m_Done = true;
            c.m_Stack.Clear();
            c.m_Wait = null;
        }

        static void Advance(Coroutine c)
        {
            var previous = MainThreadContext.Enter();
            try { AdvanceSteps(c); }
            finally { MainThreadContext.Exit(previous); }
        }

        static void AdvanceSteps(Coroutine c)
        {
            while (c.m_Stack.Count > 0 && !c.m_Done)
            {
                var top = c.m_Stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e, c.m_Owner);
                    Finish(c);
                    return;
                }
                if (c.m_Done) return;
                if (!moved) { c.m_Stack.Pop(); continue; }
                var y = top.Current;
                if (y is IEnumerator nested) { c.m_Stack.Push(nested); continue; }
                c.m_Wait = y;
                c.m_ResumeFrame = Time.frameCount + 1;
                // WaitForSeconds keeps to the scripts' own clock, Time.time (a float), as the engine does: a script that compares Time.time
                // with the same sum sees the wait end on the same frame.
                if (y is WaitForSeconds w) c.m_ResumeTime = Time.time + w.m_Seconds;
                else if (y is WaitForEndOfFrame) c.m_ResumeFrame = Time.frameCount;
                return;
            }
            Finish(c);
        }

        static bool Ready(Coroutine c, bool endOfFrame)
        {
            if (c.m_Wait is WaitForEndOfFrame) return endOfFrame && Time.frameCount >= c.m_ResumeFrame;
            if (endOfFrame || Time.frameCount < c.m_ResumeFrame) return false;
            switch (c.m_Wait)
            {
                case WaitForSeconds _: return Time.time >= c.m_ResumeTime;
                case Coroutine other: return other.m_Done;
                case AsyncOperation op: return op.isDone;
                // WaitForFixedUpdate lands here and resumes on the next frame, because no
                // fixed-timestep loop runs; Unity resumes it after the next FixedUpdate.
                default: return true;
            }
        }

        static void ProcessCoroutines(bool endOfFrame)
        {
            foreach (var c in s_Coroutines.ToArray())
            {
                if (c.m_Done) continue;
                if (!Object.IsAlive(c.m_Owner) || !c.m_Owner.m_GameObject.activeInHierarchy) { Finish(c); continue; }
                if (Ready(c, endOfFrame)) Advance(c);
            }
        }

        // ---- invokes ----

        internal static void AddInvoke(MonoBehaviour owner, string method, float time)
        {
            if (FindMethod(owner.GetType(), method, 0) == null) { Debug.LogError($"Trying to Invoke method: {owner.GetType().Name}.{method} couldn't be called."); return; }
            s_Invokes.Add(new InvokeEntry { owner = owner, method = method, time = Time.s_Time + Math.Max(0f, time) });
        }

        internal static void CancelInvoke(MonoBehaviour owner, string method) =>
            s_Invokes.RemoveAll(e => e.owner == (object)owner && (method == null || e.method == method));

        static void ProcessInvokes()
        {
            foreach (var e in s_Invokes.ToArray())
            {
                if (!s_Invokes.Contains(e)) continue;
                if (!Object.IsAlive(e.owner)) { s_Invokes.Remove(e); continue; }
                if (e.time > Time.s_Time + 1e-5 || !e.owner.m_GameObject.activeInHierarchy) continue;
                s_Invokes.Remove(e);
                Call(e.owner, e.method);
            }
        }

        // ---- async operations ----

        internal static void Track(AsyncOperation op)
        {
            if (!s_Operations.Contains(op)) s_Operations.Add(op);
        }

        static void ProcessOperations()
        {
            foreach (var op in s_Operations.ToArray())
            {
                if (!op.Poll()) continue;
                s_Operations.Remove(op);
                op.Complete();
            }
        }
    }
}
