/*
 * Base for a performance test scene component. Execute runs the subclass's Initialize and then
 * Run. Complete is a coroutine a subclass can run: it waits for ReportResults and then fires
 * onComplete so a loader can move on. Subclasses collect log lines through L, W and E into one
 * shared buffer, read it back with GetLogs, and write results or errors to per-type files under
 * the persistent data path. A frames-per-second counter is created on first use and reset again on
 * Awake.
 */
using System.Collections;
using UnityEngine;
using System.Text;
using System.IO;
using System;

namespace LANNOLIX.Tests.Perf
{
    public abstract class AbstractPerfTestScene : MonoBehaviour
    {
        public Action<AbstractPerfTestScene> onComplete;

        private FramesPerSecond _framesPerSecond;

        private StringBuilder _log = new StringBuilder();

        protected abstract void Initialize();

        protected abstract void Run();

        protected abstract IEnumerator ReportResults();

        protected string GetLogs()
        {
            return _log.ToString();
        }

        /// <summary>
        /// Each call appends one line, e.g. L("x") adds "L : x" and a newline; W and E differ only
        /// in the prefix.
        /// </summary>
        protected void L(string message)
        {
            _log.Append($"L : ").Append(message).Append("\n");
        }
        protected void W(string message)
        {
            _log.Append($"W : ").Append(message).Append("\n");
        }

        protected void E(string message)
        {
            _log.Append($"E : ").Append(message).Append("\n");
        }

        protected string GetErrorFilePath()
        {
            // Named after the runtime subclass, so each test type gets its own file.
            return $"{Application.persistentDataPath}/error_{this.GetType().Name}.txt";
        }

        protected string GetLogOutPath()
        {
            return $"{Application.persistentDataPath}/results_{this.GetType().Name}.txt";
        }

        protected void WriteFile(string filePath, string fileText)
        {
            File.WriteAllText(filePath, fileText);
            Debug.Log($"Write Log To : {filePath}");
        }

        public FramesPerSecond framesPerSecond
        {
            get
            {
                // Unity's object truthiness also treats a destroyed counter as missing, so a new
                // one is made in that case.
                if (!_framesPerSecond)
                {
                    Debug.Log($"Make New FPS Counter");
                    _framesPerSecond = new GameObject($"Frames Per Second : {this.gameObject.name}").AddComponent<FramesPerSecond>();
                    _framesPerSecond.ResetValues();
                }

                return _framesPerSecond;
            }
        }

        void Awake()
        {
            framesPerSecond.ResetValues();
        }

        public virtual void Execute()
        {
            try
            {
                Initialize();
                Run();
            }
            catch (Exception ex)
            {
                // An exception from either step is logged and written to the error file rather
                // than rethrown.
                Debug.LogError(ex);
                WriteFile(GetErrorFilePath(), ex.Message + "\n" + ex.StackTrace);
            }
        }

        protected IEnumerator Complete()
        {
            yield return ReportResults();

            onComplete?.Invoke(this);
        }

    }
}
