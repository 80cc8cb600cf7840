// Replacement for the Jacovone PathMagic plug-in: moves its target along its waypoints over time.
using System;
using UnityEngine;
using UnityEngine.Events;

namespace Jacovone
{
    [Serializable]
    public class Waypoint
    {
        public Vector3 Position;
        public Vector3 Rotation;
    }

    public class PathMagic : MonoBehaviour
    {
        [Serializable]
        public class WaypointChangedEvent : UnityEvent<int>
        {
        }

        public Waypoint[] waypoints = new Waypoint[0];
        public Transform target;
        public float duration = 1f;
        public bool autoStart;
        public bool loop;
        public WaypointChangedEvent waypointChanged = new WaypointChangedEvent();

        [NonSerialized] float currentPos;
        [NonSerialized] bool playing;
        [NonSerialized] int lastWaypoint;

        public Waypoint[] Waypoints => waypoints;
        public WaypointChangedEvent WaypointChanged => waypointChanged;
        public bool IsPlaying => playing;

        public Transform Target
        {
            get => target;
            set => target = value;
        }

        public float CurrentPos
        {
            get => currentPos;
            set
            {
                currentPos = Mathf.Clamp01(value);
                UpdateTarget();
            }
        }

        void Start()
        {
            if (autoStart) Play();
        }

        public void Play() => playing = true;
        public void Pause() => playing = false;

        public void Stop()
        {
            playing = false;
            Rewind();
        }

        public void Rewind()
        {
            currentPos = 0f;
            lastWaypoint = 0;
            UpdateTarget();
        }

        void Update()
        {
            if (!playing) return;
            currentPos = duration > 0f ? currentPos + Time.deltaTime / duration : 1f;
            if (currentPos >= 1f)
            {
                if (loop)
                {
                    currentPos -= Mathf.Floor(currentPos);
                    lastWaypoint = 0;
                }
                else
                {
                    currentPos = 1f;
                    playing = false;
                }
            }
            UpdateTarget();
        }

        void UpdateTarget()
        {
            int n = waypoints == null ? 0 : waypoints.Length;
            if (n == 0) return;
            float f = currentPos * (n - 1);
            int i = Math.Min((int)f, Math.Max(0, n - 2));
            Waypoint a = waypoints[i], b = waypoints[Math.Min(i + 1, n - 1)];
            if (target != null)
            {
                float u = f - i;
                target.position = transform.TransformPoint(Vector3.Lerp(a.Position, b.Position, u));
                target.rotation = transform.rotation * Quaternion.Slerp(Quaternion.Euler(a.Rotation), Quaternion.Euler(b.Rotation), u);
            }
            int reached = currentPos >= 1f ? n - 1 : (int)f;
            if (reached < lastWaypoint) lastWaypoint = reached;
            while (lastWaypoint < reached)
            {
                lastWaypoint++;
                waypointChanged.Invoke(lastWaypoint);
            }
        }
    }
}
