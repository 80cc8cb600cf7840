// Stand-in for the Unity engine: Event, a key press (the character it types) that a UI input field processes.
namespace UnityEngine
{
    public enum EventType
    {
        KeyDown = 4,
    }

    public class Event
    {
        public EventType type { get; set; } = EventType.KeyDown;
        public char character { get; set; }

        /// <summary>A key press typing the one character given.</summary>
        public static Event KeyboardEvent(string key) => new Event { character = string.IsNullOrEmpty(key) ? '\0' : key[0] };
    }
}
