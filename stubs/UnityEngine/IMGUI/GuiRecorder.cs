// Stand-in for the engine's IMGUI backend: lays out and records what each frame draws (kind, rectangle, text) and delivers the host's clicks and key presses as GUI events.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem;

namespace UnityEngine.StandIn
{
    public enum GuiItemKind { Label, Box, Button, Toggle, Texture }

    public sealed class GuiItem
    {
        public GuiItemKind Kind { get; internal set; }
        public Rect Rect { get; internal set; }        // screen GUI coordinates (top-left origin)
        public string Text { get; internal set; }
        public bool Value { get; internal set; }       // a toggle's state
        public bool Visible { get; internal set; }     // inside its group's / scroll view's clip
        public Color Color { get; internal set; }

        public override string ToString()
        {
            var kind = Kind.ToString().ToLowerInvariant();
            return Kind == GuiItemKind.Toggle ? $"[{kind}] [{(Value ? "x" : " ")}] {Text}" : $"[{kind}] {Text}";
        }
    }

    public static class GuiRecorder
    {
        public const float Spacing = 2f;

        private static List<GuiItem> recording = new List<GuiItem>();
        private static List<GuiItem> lastFrame = new List<GuiItem>();
        private static readonly Queue<Event> pending = new Queue<Event>();
        private static Vector2 pointer;
        private static readonly List<Frame> frames = new List<Frame>();
        private static Rect lastRect;
        // Each scroll view's content size as last drawn (by its order in the frame), which bounds its scroll position.
        private static readonly List<Vector2> scrollContentSizes = new List<Vector2>();
        private static int scrollViewCount;

        // What IMGUI drew in the last completed frame.
        public static IReadOnlyList<GuiItem> Items => lastFrame;

        // Places a left click at a screen GUI position (top-left origin) for the next GUI frame.
        public static void ClickAt(Vector2 position)
        {
            pointer = position;
            InputState.SetMousePosition(new Vector2(position.x, Screen.height - position.y));
            // Only a press is queued and no MouseUp follows, whereas a real click in Unity gives
            // both events.
            pending.Enqueue(new Event { type = EventType.MouseDown, button = 0, screenMousePosition = position });
        }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void Register()
        {
            recording = new List<GuiItem>();
            lastFrame = new List<GuiItem>();
            pending.Clear();
            pointer = Vector2.zero;
            scrollContentSizes.Clear();
            frames.Clear();
            Event.current = null;
            GUI.ResetState();
            EngineRuntime.BeginGUI += OnBeginGUI;
            EngineRuntime.FrameEnd += OnFrameEnd;
        }

        // Called by InputState at frame start, after devices took their new states.
        internal static void BeginFrame()
        {
            recording = new List<GuiItem>();
            scrollViewCount = 0;
            // Each key pressed this frame becomes a KeyDown with no character set, and no KeyUp is
            // ever queued, unlike Unity, which also sends KeyUp events and characters for typed
            // text.
            InputState.ForEachKeyPressedThisFrame(key =>
                pending.Enqueue(new Event { type = EventType.KeyDown, keyCode = ToKeyCode(key), screenMousePosition = pointer }));
            // Each frame gets one event: the oldest queued click or key, or else a Repaint, and
            // the rest wait for later frames. Unity instead runs OnGUI for every pending event,
            // each time after a Layout event, which never happens here.
            Event.current = pending.Count > 0 ? pending.Dequeue() : new Event { type = EventType.Repaint, screenMousePosition = pointer };
            ResetLayout();
        }

        private static void OnBeginGUI()
        {
            GUI.ResetState();
            ResetLayout();
        }

        private static void OnFrameEnd()
        {
            lastFrame = recording;
            recording = new List<GuiItem>();
        }

        internal static KeyCode ToKeyCode(Key key)
        {
            if (key >= Key.Digit1 && key <= Key.Digit9) return KeyCode.Alpha1 + (key - Key.Digit1);
            if (key >= Key.Numpad0 && key <= Key.Numpad9) return KeyCode.Keypad0 + (key - Key.Numpad0);
            switch (key)
            {
                case Key.Digit0: return KeyCode.Alpha0;
                case Key.Enter: return KeyCode.Return;
                case Key.LeftCtrl: return KeyCode.LeftControl;
                case Key.RightCtrl: return KeyCode.RightControl;
                case Key.Backquote: return KeyCode.BackQuote;
                case Key.NumpadEnter: return KeyCode.KeypadEnter;
                case Key.NumLock: return KeyCode.Numlock;
                case Key.PrintScreen: return KeyCode.None;
            }
            return Enum.TryParse(key.ToString(), out KeyCode code) ? code : KeyCode.None;
        }

        // ---- coordinate spaces (screen, groups, areas, scroll views) and layout groups ----

        private sealed class Group
        {
            public bool horizontal;
            public Rect rect;                 // local to its frame
            public float cursor;              // along the group's axis
            public float extent;              // largest size across the axis
            public float? fixedWidth, fixedHeight;
        }

        private sealed class Frame
        {
            public Vector2 origin;            // screen position of local (0,0)
            public Rect clip;                 // screen rectangle outside which nothing shows
            public readonly List<Group> groups = new List<Group>();
            public Rect placedRect;           // for scroll views: the viewport in the parent frame
            public bool isScrollView;
            public int scrollViewIndex;       // which scroll view of the frame, in drawing order
            public float? fixedWidth, fixedHeight;
            public Group Top => groups[groups.Count - 1];
        }

        internal static Vector2 Origin => frames.Count > 0 ? frames[frames.Count - 1].origin : Vector2.zero;
        private static Frame Current => frames[frames.Count - 1];

        private static void ResetLayout()
        {
            frames.Clear();
            var screen = new Rect(0, 0, Screen.width, Screen.height);
            var root = new Frame { origin = Vector2.zero, clip = screen };
            root.groups.Add(new Group { rect = screen });
            frames.Add(root);
            lastRect = default;
        }

        private static void EnsureFrame()
        {
            if (frames.Count == 0) ResetLayout();
        }

        internal static Rect LastRect => lastRect;

        internal static void PushFrame(Rect localRect)
        {
            EnsureFrame();
            var parent = Current;
            var screenRect = new Rect(parent.origin.x + localRect.x, parent.origin.y + localRect.y, localRect.width, localRect.height);
            var frame = new Frame { origin = screenRect.position, clip = Intersect(parent.clip, screenRect) };
            frame.groups.Add(new Group { rect = new Rect(0, 0, localRect.width, localRect.height) });
            frames.Add(frame);
        }

        internal static void PopFrame()
        {
            if (frames.Count > 1) frames.RemoveAt(frames.Count - 1);
        }

        internal static Vector2 BeginScrollView(Vector2 scrollPosition, GUILayoutOption[] options)
        {
            EnsureFrame();
            var parent = Current;
            var g = parent.Top;
            GUILayoutOption.Read(options, out var w, out var h, out _);
            var width = w ?? Available(g).x;
            var height = h ?? Available(g).y;
            var at = NextPosition(g);
            var viewport = new Rect(at.x, at.y, width, height);
            var screenRect = new Rect(parent.origin.x + viewport.x, parent.origin.y + viewport.y, width, height);
            int index = scrollViewCount++;
            if (index < scrollContentSizes.Count)
            {
                var content = scrollContentSizes[index];
                scrollPosition = new Vector2(Mathf.Clamp(scrollPosition.x, 0, Math.Max(0, content.x - width)), Mathf.Clamp(scrollPosition.y, 0, Math.Max(0, content.y - height)));
            }
            var frame = new Frame
            {
                origin = screenRect.position - scrollPosition,
                clip = Intersect(parent.clip, screenRect),
                isScrollView = true,
                scrollViewIndex = index,
                placedRect = viewport,
                fixedWidth = w,
                fixedHeight = h,
            };
            frame.groups.Add(new Group { rect = new Rect(0, 0, width, float.PositiveInfinity) });
            frames.Add(frame);
            return scrollPosition;
        }

        internal static void EndScrollView()
        {
            if (frames.Count < 2 || !Current.isScrollView) return;
            var frame = Current;
            var content = frame.groups[0];
            frames.RemoveAt(frames.Count - 1);
            while (scrollContentSizes.Count <= frame.scrollViewIndex) scrollContentSizes.Add(Vector2.zero);
            scrollContentSizes[frame.scrollViewIndex] = new Vector2(content.extent, Math.Max(0, content.cursor - Spacing));
            float width = frame.fixedWidth ?? Math.Min(frame.placedRect.width, content.extent);
            float height = frame.fixedHeight ?? Math.Min(frame.placedRect.height, Math.Max(0, content.cursor - Spacing));
            Advance(Current.Top, new Vector2(width, height));
        }

        internal static void BeginGroup(bool horizontal, GUILayoutOption[] options)
        {
            EnsureFrame();
            var parent = Current.Top;
            GUILayoutOption.Read(options, out var w, out var h, out _);
            var at = NextPosition(parent);
            var available = Available(parent);
            Current.groups.Add(new Group
            {
                horizontal = horizontal,
                rect = new Rect(at.x, at.y, w ?? available.x, h ?? available.y),
                fixedWidth = w,
                fixedHeight = h,
            });
        }

        internal static void EndGroup()
        {
            if (frames.Count == 0 || Current.groups.Count < 2) return;
            var g = Current.Top;
            Current.groups.RemoveAt(Current.groups.Count - 1);
            float along = Math.Max(0, g.cursor - Spacing);
            float width = g.fixedWidth ?? (g.horizontal ? along : g.extent);
            float height = g.fixedHeight ?? (g.horizontal ? g.extent : along);
            var placed = Advance(Current.Top, new Vector2(width, height));
            lastRect = placed;
        }

        internal static void Space(float pixels)
        {
            EnsureFrame();
            Current.Top.cursor += pixels;
        }

        // Reserves the next rectangle of the current layout group (local coordinates).
        internal static Rect Place(Vector2 contentSize, bool stretchWidth, GUILayoutOption[] options)
        {
            EnsureFrame();
            var g = Current.Top;
            GUILayoutOption.Read(options, out var w, out var h, out var expand);
            bool stretch = expand ?? (stretchWidth && !g.horizontal);
            var size = new Vector2(w ?? (stretch ? Available(g).x : contentSize.x), h ?? contentSize.y);
            return lastRect = Advance(g, size);
        }

        private static Vector2 NextPosition(Group g) =>
            g.horizontal ? new Vector2(g.rect.x + g.cursor, g.rect.y) : new Vector2(g.rect.x, g.rect.y + g.cursor);

        private static Vector2 Available(Group g) =>
            g.horizontal
                ? new Vector2(Math.Max(0, g.rect.width - g.cursor), g.rect.height)
                : new Vector2(g.rect.width, Math.Max(0, g.rect.height - g.cursor));

        private static Rect Advance(Group g, Vector2 size)
        {
            var at = NextPosition(g);
            var r = new Rect(at.x, at.y, size.x, size.y);
            g.cursor += (g.horizontal ? size.x : size.y) + Spacing;
            g.extent = Math.Max(g.extent, g.horizontal ? size.y : size.x);
            return r;
        }

        private static Rect Intersect(Rect a, Rect b)
        {
            float xMin = Math.Max(a.x, b.x), yMin = Math.Max(a.y, b.y);
            float xMax = Math.Min(a.x + a.width, b.x + b.width), yMax = Math.Min(a.y + a.height, b.y + b.height);
            return new Rect(xMin, yMin, Math.Max(0, xMax - xMin), Math.Max(0, yMax - yMin));
        }

        private static bool Inside(Rect r, Vector2 p) => p.x >= r.x && p.x < r.x + r.width && p.y >= r.y && p.y < r.y + r.height;

        // ---- recording and clicks ----

        internal static void Record(GuiItemKind kind, Rect localRect, string text, bool value = false)
        {
            EnsureFrame();
            var frame = Current;
            var screenRect = new Rect(frame.origin.x + localRect.x, frame.origin.y + localRect.y, localRect.width, localRect.height);
            var overlap = Intersect(frame.clip, screenRect);
            recording.Add(new GuiItem
            {
                Kind = kind,
                Rect = screenRect,
                Text = text ?? "",
                Value = value,
                Visible = overlap.width > 0 && overlap.height > 0,
                Color = GUI.color,
            });
        }

        // True once for the control under this frame's click (the event is then used).
        internal static bool TakeClick(Rect localRect)
        {
            var e = Event.current;
            // Only a left-button press inside both the control and the current clip counts. The
            // event is then used, so later controls in the same frame do not also take it.
            if (e == null || e.type != EventType.MouseDown || e.button != 0 || !GUI.enabled) return false;
            EnsureFrame();
            var frame = Current;
            var screenRect = new Rect(frame.origin.x + localRect.x, frame.origin.y + localRect.y, localRect.width, localRect.height);
            if (!Inside(frame.clip, e.screenMousePosition) || !Inside(screenRect, e.screenMousePosition)) return false;
            e.Use();
            return true;
        }
    }
}
