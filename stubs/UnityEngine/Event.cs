// Stand-in for the Unity engine: Event and EventType; the one GUI pass per frame is a Repaint.
namespace UnityEngine
{
    public enum EventType
    {
        Repaint = 7,
    }

    public class Event
    {
        public static Event current { get; internal set; }

        public EventType type { get; set; }
    }
}
