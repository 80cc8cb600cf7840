/*
 * Per-frame rate counter. Update accumulates frames and elapsed time in short windows and exposes
 * the rate of the current window, a running high and low, and the mean of completed windows.
 * ResetValues zeroes every statistic, and Report formats them as text.
 */
using System;
using System.Text;
using UnityEngine;

namespace LANNOLIX.Tests.Perf
{
    public class FramesPerSecond : MonoBehaviour
    {

        /// <summary>
        /// Shared across instances, so ids follow creation order starting at 0.
        /// </summary>
        private static int _sID = 0;
        private int _id;

        /// <summary>
        /// frameCount and dt cover the current window only; framesTracked counts frames since the
        /// last reset.
        /// </summary>
        int frameCount = 0;
        double dt = 0.0;
        double fps = 0.0;
        double currentFPS = 0.0f;
        double totalFPS = 0;
        int framesTracked = 0;
        int windowsTracked = 0;

        double updateRate = 0.015;

        double highFPS = 0.0f;
        double lowFPS = 0.0f;
        int lowFPSFrame = 0;

        private StringBuilder _reportBuilder = new StringBuilder();


        public int id
        {
            get { return _id; }
        }

        public double CurrentFPS
        {
            get { return currentFPS; }
        }

        public double AverageFPS
        {
            // Mean of the completed window rates, or zero before any window has completed.
            get { return windowsTracked > 0 ? (totalFPS / windowsTracked) : 0.0; }
        }

        public double HighFPS
        {
            get { return highFPS; }
        }

        public double LowFPS
        {
            get { return lowFPS; }
        }

        public int LowFPSFrame
        {
            get { return lowFPSFrame; }
        }

        void Awake()
        {
            _id = _sID;
            _sID++;
        }

        void Update()
        {
            ++frameCount;
            ++framesTracked;
            dt += Time.deltaTime;
            // E.g. at about 60 fps with the default 0.015 s window: on the first frame dt is
            // 0.0167 and fps is 60, and the window closes leaving dt at 0.0017; on the next frame
            // dt is 0.0184 and fps is about 54.
            fps = frameCount / dt;

            currentFPS = fps;

            // A low of zero means unset, so the first frame after a reset always records its rate
            // here.
            if (fps < lowFPS || Math.Abs(lowFPS) < 0.01f)
            {
                lowFPSFrame = framesTracked;
                lowFPS = fps;
            }

            highFPS = fps > highFPS ? fps : highFPS;

            if (dt > updateRate)
            {
                totalFPS += fps;
                ++windowsTracked;
                frameCount = 0;
                // Subtracting rather than zeroing carries the leftover time into the next window.
                dt -= updateRate;
            }
        }

        public void SetUpdateRateAndRestart(float newUpdateRate)
        {
            // Clamped to between 0.001 and 2 seconds, e.g. 5 becomes 2.
            newUpdateRate = Mathf.Clamp(newUpdateRate, .001f, 2f);
            updateRate = newUpdateRate;
        }

        public void ResetValues()
        {
            Debug.Log($"ResetValues ({id})");
            frameCount = 0;
            dt = 0.0;
            fps = 0.0;
            totalFPS = 0;
            framesTracked = 0;
            windowsTracked = 0;
            highFPS = 0.0f;
            lowFPS = 0.0f;
            lowFPSFrame = 0;
            currentFPS = 0.0f;
        }

        public string Report()
        {
            // The builder is reused, so it is cleared first; the returned string is a fresh
            // snapshot.
            _reportBuilder.Clear();

            _reportBuilder
                .Append("Perf Stats (").Append(id).Append(") : ").AppendLine("")
                .Append("Current Frame In Cycle : ").AppendLine(framesTracked.ToString())
                .Append("Current FPS : ").AppendLine(CurrentFPS.ToString())
                .Append("Average FPS : ").AppendLine(AverageFPS.ToString())
                .Append("High FPS : ").AppendLine(HighFPS.ToString())
                .Append("Low FPS : ").AppendLine(LowFPS.ToString())
                .Append("Low FPS Frame : ").AppendLine(LowFPSFrame.ToString());

            return _reportBuilder.ToString();
        }
    }
}
