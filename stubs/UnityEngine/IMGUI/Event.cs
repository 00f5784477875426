// Stand-in for UnityEngine's IMGUI Event (one event a GUI frame: a key pressed this frame, the host's click, or a repaint).
namespace UnityEngine
{
    public enum EventType
    {
        MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6,
        Repaint = 7, Layout = 8, Ignore = 11, Used = 12
    }

    public sealed class Event
    {
        // Position in screen GUI coordinates (top-left origin); mousePosition is relative to the current group.
        internal Vector2 screenMousePosition;

        public static Event current { get; set; }

        public EventType type { get; set; }
        public KeyCode keyCode { get; set; }
        public int button { get; set; }
        public char character { get; set; }

        public Vector2 mousePosition
        {
            get => screenMousePosition - StandIn.GuiRecorder.Origin;
            set => screenMousePosition = value + StandIn.GuiRecorder.Origin;
        }

        public bool isKey => type == EventType.KeyDown || type == EventType.KeyUp;
        public bool isMouse => type == EventType.MouseDown || type == EventType.MouseUp || type == EventType.MouseMove || type == EventType.MouseDrag;

        public void Use() => type = EventType.Used;

        public override string ToString() => $"Event:{type}" + (isKey ? " " + keyCode : "");
    }
}
