/*
 * Keeps a rolling list of labelled events for a card, each stamped with seconds since the first
 * event and carrying a trimmed call stack. RegisterEvent captures the stack and formats the label.
 * It then builds an entry whose constructor turns each kept frame into a "method | line N in file"
 * string. Once the list grows past its cap, the oldest entry is dropped.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using LANNOLIX.Bundles;
using UnityEngine;

[RequireComponent(typeof(Card3D))]
public class CardHistoryDebugger : MonoBehaviour
{
    private float startTime;

    [SerializeField]
    private int maxNumEvents = 50;

    [SerializeField]
    protected List<CardEventHistoryEntry> history = new List<CardEventHistoryEntry>();

    [Serializable]
    protected class CardEventHistoryEntry
    {
        protected static StringBuilder sb = new StringBuilder();

        public string Description;

        public string[] StackTraceStrings;

        private char[] pathSeparators = new char[] { '/', '\\' };

        public CardEventHistoryEntry(string description, StackFrame[] stackTrace, int startIndex)
        {
            // Clamping keeps the first kept frame inside the array, so a start index past the end
            // still yields the last frame.
            startIndex = Mathf.Clamp(startIndex, 0, stackTrace.Length - 1);

            this.Description = description;

            StackTraceStrings = new string[stackTrace.Length - startIndex];

            for (int i = startIndex; i < stackTrace.Length; i++)
            {
                StackFrame frame = stackTrace[i];

                string fileName = frame.GetFileName();
                // The index just past the last '/' or '\' is passed, so a name with no separator
                // starts at 0.
                fileName = (fileName.IsNullOrEmpty()) ? "NoFilenameAvail" : fileName.SubstringToEnd(fileName.LastIndexOfAny(pathSeparators) + 1);

                // The builder is static and shared by every entry, so it is cleared before each
                // frame's string is built.
                sb.Clear();

                // Use null coalesce in case we have a function that doesn't have a name
                sb.Append(frame.GetMethod()?.Name ?? "NoNameAvail");

                sb.Append(" | line ").Append(frame.GetFileLineNumber().ToString());
                sb.Append(" in ").Append(fileName);

                StackTraceStrings[i - startIndex] = sb.ToString();
            }
        }
    }

    private void Awake()
    {

    }

    public void RegisterEvent(string whatHappened)
    {
        // Timestamps are relative to the first event after the list was empty, so clearing the
        // history restarts the clock.
        if (history.Count == 0)
            startTime = Time.time;

        StackTrace trace = new StackTrace(true);
        float timeSinceAwake = Time.time - startTime;

        // This first value is what you want to fix to get the first useful point in
        // the stack trace.
        int removeUpTo = 2;

        // Frame 0 is RegisterEvent itself, so a start index of 2 also drops its direct caller. A
        // label "moved" at 1.5 s becomes "[1.50] moved".
        history.Add(new CardEventHistoryEntry(string.Format("[{0:F2}] {1}", timeSinceAwake, whatHappened), trace.GetFrames(), removeUpTo));

        // Removing from the front keeps at most maxNumEvents entries, oldest first; with 50, the
        // 51st add evicts index 0.
        if (history.Count > maxNumEvents)
        {
            history.RemoveAt(0);
        }
    }

    public void ClearHistory()
    {
        history?.Clear();
    }
}
