// Replacement for the maker's coroutine library: a coroutine host that lives on a hidden object kept across scene loads.
using System;
using System.Collections;
using UnityEngine;

namespace LANNOLIX.Coroutines
{
    public interface IUnmanagedCoroutineRunner
    {
        Coroutine StartCoroutine(IEnumerator routine);
        void StopCoroutine(Coroutine routine);
    }

    public interface ICameraOwner
    {
    }

    /// <summary>
    /// The component the hidden host object carries; every coroutine of AnywhereCoroutine runs on it. A routine runs up to
    /// its first yield at once, as the engine's do; one that ends there gives no handle (as a command keeps none), so a
    /// caller that keeps the handle in the field the routine clears at its end finds the field clear.
    /// </summary>
    public class CoroutineCommandRunner : MonoBehaviour, IUnmanagedCoroutineRunner
    {
        public new Coroutine StartCoroutine(IEnumerator routine)
        {
            bool ended = false;
            Coroutine started = base.StartCoroutine(Ending(routine, () => ended = true));
            return ended ? null : started;
        }

        private static IEnumerator Ending(IEnumerator routine, Action ended)
        {
            yield return routine;
            ended();
        }

        public new void StopCoroutine(Coroutine routine)
        {
            if (routine != null)
                base.StopCoroutine(routine);
        }
    }

    public class AnywhereCoroutine
    {
        private static AnywhereCoroutine instance;
        private CoroutineCommandRunner runner;

        public static AnywhereCoroutine Instance
        {
            get
            {
                if (instance == null)
                    instance = new AnywhereCoroutine();
                if (!instance.runner)
                {
                    var go = new GameObject("AnywhereCoroutine");
                    UnityEngine.Object.DontDestroyOnLoad(go);
                    instance.runner = go.AddComponent<CoroutineCommandRunner>();
                }
                return instance;
            }
        }

        public IUnmanagedCoroutineRunner unmanaged => Instance.runner;

        public MonoBehaviour monobehaviour => Instance.runner;

        public Coroutine StartCoroutine(IEnumerator routine) => Instance.runner.StartCoroutine(routine);

        public void StopCoroutine(Coroutine routine) => Instance.runner.StopCoroutine(routine);

        /// <summary>The flag of the Run and Yield calls chose the host in the original; here every routine runs on the one persistent host.</summary>
        public ICoroutineCommand Run(YieldCommandDelegate routine, bool unmanaged = false)
        {
            return CoroutineCommand.Start(Instance.runner, routine == null ? null : routine());
        }

        public ICoroutineCommand Run(YieldCommand command, bool unmanaged = false)
        {
            return CoroutineCommand.Start(Instance.runner, command?.Create());
        }

        public CoroutineCommand YieldForSeconds(float seconds, bool unmanaged = false)
        {
            return CoroutineCommand.Start(Instance.runner, WaitSeconds(seconds));
        }

        public CoroutineCommand YieldForFrames(int frames, bool unmanaged = false)
        {
            return CoroutineCommand.Start(Instance.runner, WaitFrames(frames));
        }

        public CoroutineCommand YieldForFrame(bool unmanaged = false) => YieldForFrames(1, unmanaged);

        public CoroutineCommand YieldUntilTrue(Func<bool> condition, bool unmanaged = false)
        {
            return CoroutineCommand.Start(Instance.runner, WaitUntilTrue(condition));
        }

        private static IEnumerator WaitSeconds(float seconds)
        {
            if (seconds > 0f)
                yield return new WaitForSeconds(seconds);
        }

        private static IEnumerator WaitFrames(int frames)
        {
            for (int i = 0; i < frames; i++)
                yield return null;
        }

        private static IEnumerator WaitUntilTrue(Func<bool> condition)
        {
            while (condition != null && !condition())
                yield return null;
        }
    }
}
