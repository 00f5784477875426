/*
 * Provides an in-game log viewer drawn with immediate-mode GUI. Before the first scene loads,
 * OnStartup hooks Application.logMessageReceived into a startup buffer. After the scene loads,
 * Init copies that buffer into the log, subscribes the regular handler, then unhooks the startup
 * handler and drops the buffer. The regular handler merges repeats into the newest entry and caps
 * the list. OnGUI draws a top bar of filter toggles above either the scrolling list or, once an
 * entry is clicked, that entry's details. All state is static and shared by every caller.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEssentials;

namespace MiraRo
{
    public static class DevConsole
    {
        public class Styles
        {
            public GUIStyle background = new GUIStyle()
            {
                normal = { background = Texture2D.blackTexture, textColor = Color.white }
            };
            public GUIStyle logEntry = new GUIStyle()
            {
                normal = { background = Texture2D.blackTexture, textColor = Color.white },
                alignment = TextAnchor.UpperLeft
            };
        }

        public static bool ShowInfo { get; set; } = true;
        public static bool ShowWarnings { get; set; } = true;
        public static bool ShowErrors { get; set; } = true;
        /// <summary>
        /// Turning collapse on also merges the entries already in the log. Turning it off leaves
        /// merged entries as they are and affects only new messages.
        /// </summary>
        public static bool CollapseIdenticalMessages
        {
            get => collapseIdentical;
            set
            {
                collapseIdentical = value;
                if (value)
                    PostCollapse();
            }
        }

        private static Styles styles = new();
        private static string input = "";
        private static int? historyIndex = null;
        private static string hintText = "";
        private static bool canAutocomplete = false;

        private static Vector2 scroll = new Vector2(), scroll2 = new Vector2();
        private static bool collapseIdentical = true;
        private static bool autoScroll = true;
        private static List<string> commandHistory;

        public class LogMessage
        {
            /// <summary>
            /// Timestamps are seconds since local midnight, so 14:05:09 is 14*3600 + 5*60 + 9 =
            /// 50709. lastTimestamp moves forward as repeats merge in.
            /// </summary>
            public int firstTimestamp, lastTimestamp;
            public LogType logType;
            public string message, stackTrace;
            public int collapsedCount;

            public LogMessage(string message, LogType logType, string stackTrace)
            {
                var time = System.DateTime.Now;
                firstTimestamp = time.Hour * 3600 + time.Minute * 60 + time.Second;
                lastTimestamp = firstTimestamp;
                collapsedCount = 1;
                this.logType = logType;
                this.message = message;
                this.stackTrace = stackTrace;
            }

            /// <summary>
            /// Used for incoming messages. It merges only when text, type and stack trace all
            /// match, then bumps the count and sets lastTimestamp to the current time.
            /// </summary>
            public bool TryMerge(string message, LogType logType, string stackTrace)
            {
                if (this.message == message && this.logType == logType && this.stackTrace == stackTrace)
                {
                    collapsedCount++;
                    lastTimestamp = GetTimestamp();
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Used when collapsing the existing list. It compares text and type only, adds the
            /// other entry's count and takes its last timestamp, so entries with counts 2 and 3
            /// become one with count 5.
            /// </summary>
            public bool TryMerge(LogMessage other)
            {
                if (other.message == message && other.logType == logType)
                {
                    collapsedCount += other.collapsedCount;
                    lastTimestamp = other.lastTimestamp;
                    return true;
                }
                return false;
            }

            public void Draw(Color defaultColor)
            {
                GUI.color = defaultColor * GetMessageTint(logType);
                // content is one static GUIContent reused by every entry, so each Draw call
                // overwrites its text before reading it.
                content.text = $"[{firstTimestamp.ToTimeString()}] {message}";
                var style = styles.logEntry;
                var rect = GUILayoutUtility.GetRect(content, style, GUILayout.ExpandWidth(true));

                var rect2 = default(Rect);
                if (collapsedCount > 1)
                {
                    // Repeats reserve a 64-pixel strip on the right for the xN counter; the rest
                    // of the rect becomes the clickable button.
                    rect.SplitHorizontalRight(64, out rect, out rect2);
                    GUI.Label(rect2, $"x{collapsedCount}", style);
                }
                // Clicking stores this entry in DevConsole.selectedMessage, which makes
                // DrawConsole show the details view instead of the list.
                if (GUI.Button(rect, content.text, style))
                    selectedMessage = this;
            }

            static GUIContent content = new GUIContent();

            private static int GetTimestamp()
            {
                var time = System.DateTime.Now;
                return time.Hour * 3600 + time.Minute * 60 + time.Second;
            }
        }
        public static List<LogMessage> log = new List<LogMessage>();
        static List<LogMessage> startupLogBuffer = new List<LogMessage>();
        static LogMessage selectedMessage = null;

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void OnStartup()
        {
            startupLogBuffer = new List<LogMessage>();
            // Captures messages logged before Init runs, since HandleLogMessage is not yet
            // subscribed at this point.
            Application.logMessageReceived += HandleStartupLogMessage;
        }

        private static void HandleStartupLogMessage(string message, string stackTrace, LogType type)
        {
            startupLogBuffer.Add(new LogMessage(message, type, stackTrace));
        }

        [RuntimeInitializeOnLoadMethod]
        private static void Init()
        {
            InitializeConsole();
            // InitializeConsole runs first so the buffer is copied before it is cleared. Removing
            // the startup handler stops later messages from also being buffered.
            Application.logMessageReceived -= HandleStartupLogMessage;
            startupLogBuffer = null;
        }

        public static void InitializeConsole()
        {
            // Buffered startup messages are appended as they are, without collapsing and without
            // the 300-entry cap.
            log = new List<LogMessage>();
            if (startupLogBuffer != null)
                log.AddRange(startupLogBuffer);
            commandHistory = new List<string>();
            // A second call would subscribe HandleLogMessage again, and each message would then be
            // handled once per subscription.
            Application.logMessageReceived += HandleLogMessage;
        }

        /// <summary>
        /// A plain static method, so Unity does not call it by itself; it draws only when invoked
        /// from some component's OnGUI. The panel starts 400 pixels from the left and leaves the
        /// bottom 400 pixels of the screen free.
        /// </summary>
        public static void OnGUI()
        {
            var defaultColor = new Color(1, 1, 1, 1);

            GUI.color = defaultColor;
            var rect = new Rect(400, 0, Screen.width - 400, Screen.height - 400);
            Rect topBarRect;
            rect.SplitVertical(32, out topBarRect, out rect);

            rect.SplitVerticalBottom(32, out Rect inputRect, out Rect outputRect);
            outputRect = outputRect.Inset(4);

            GUI.Box(rect, "", styles.background);

            DrawTopBar(defaultColor, topBarRect);
            DrawConsole(defaultColor, outputRect);
            // Setting GUI.skin to null restores Unity's default skin for whatever draws next.
            GUI.skin = null;
        }

        private static void DrawConsole(Color defaultColor, Rect outputRect)
        {
            using (new GUI.GroupScope(outputRect))
            {
                if (selectedMessage != null)
                {
                    DrawMessageDetails(selectedMessage, outputRect);
                }
                else
                {
                    DrawConsoleLog(defaultColor, outputRect);
                }
            }
        }

        private static void DrawMessageDetails(LogMessage m, Rect pos)
        {
            // A single entry shows one timestamp; a collapsed entry shows its first-to-last range
            // and its count.
            var label = m.collapsedCount == 1
                ? $"{m.logType} - [{m.firstTimestamp.ToTimeString()}]"
                : $"{m.logType} - [{m.firstTimestamp.ToTimeString()} - {m.lastTimestamp.ToTimeString()}] (x{m.collapsedCount})";

            var rect = GUILayoutUtility.GetRect(pos.width, 32);

            GUI.Label(rect, label, styles.background);
            // The X button takes the rightmost 32 pixels of the header row. Clicking it clears the
            // selection and returns to the list.
            rect.xMin = rect.xMax - 32;
            if (GUI.Button(rect, "X", styles.logEntry))
                selectedMessage = null;
            GUILayout.Space(4);

            var scrollSize = pos.height - 36;
            // Shares the scroll field with the list view, so the offset carries over when
            // switching between the two views.
            using (var scrollScope = new GUILayout.ScrollViewScope(scroll, false, true,
                GUILayout.Width(pos.width), GUILayout.Height(scrollSize)))
            {
                scroll = scrollScope.scrollPosition;

                GUI.color = GetMessageTint(m.logType);
                GUILayout.Label(m.message, styles.logEntry);
                GUILayout.Space(4);

                GUI.color = new Color(.7f, .7f, .7f);
                GUILayout.Label(m.stackTrace, styles.logEntry);
                GUI.color = Color.white;
            }
        }

        private static void DrawConsoleLog(Color defaultColor, Rect pos)
        {
            using (var scrollScope = new GUILayout.ScrollViewScope(scroll, false, true,
                GUILayout.Height(pos.height),
                GUILayout.Width(pos.width)))
            {
                scroll = scrollScope.scrollPosition;

                foreach (var msg in log)
                {
                    if (!IsMessageVisible(msg))
                        continue;

                    msg.Draw(defaultColor);
                }

                GUI.color = defaultColor;
                Rect lastRect = log.Count > 0 ? GUILayoutUtility.GetLastRect() : Rect.zero;
                // Only during Repaint, after the entries are laid out, is the scroll offset pushed
                // to the bottom of the last drawn rect. This keeps the newest entry in view while
                // SCRL is on.
                if (autoScroll && Event.current.type == EventType.Repaint)
                    scroll.y = lastRect.yMax;
            }
        }


        private static void DrawTopBar(Color defaultColor, Rect topBarRect)
        {
            GUI.Box(topBarRect, "Dev Console", styles.background);

            var buttonRect = topBarRect;
            buttonRect.width = 32;

            if (TopBarButton(buttonRect, 0, 1, "E", Color.red, ShowErrors))
                ShowErrors = !ShowErrors;
            if (TopBarButton(buttonRect, 1, 1, "W", Color.yellow, ShowWarnings))
                ShowWarnings = !ShowWarnings;
            if (TopBarButton(buttonRect, 2, 1, "I", Color.white, ShowInfo))
                ShowInfo = !ShowInfo;

            if (TopBarButton(buttonRect, 4, 2, "COL", Color.white, CollapseIdenticalMessages))
                CollapseIdenticalMessages = !CollapseIdenticalMessages;
            if (TopBarButton(buttonRect, 6, 2, "SCRL", Color.white, autoScroll))
                autoScroll = !autoScroll;
            if (TopBarButton(buttonRect, 8, 2, "CLEAR", Color.red, true))
                log.Clear();

            GUI.color = defaultColor;
            buttonRect = topBarRect;
            buttonRect.xMin += topBarRect.width - 32;
        }

        /// <summary>
        /// location and width are in units of the bar height, with six units skipped on the left
        /// for the title. With a 32-pixel bar, location 4 starts 320 pixels in, and width 2 makes
        /// the button twice as wide as it is high.
        /// </summary>
        private static bool TopBarButton(Rect topBarRect, float location, float width, string content, Color tint, bool active)
        {
            var oldColor = GUI.color;
            GUI.color *= tint;

            // Inactive toggles are drawn at half alpha rather than hidden, so they can still be
            // clicked to re-enable them.
            if (!active)
                GUI.color *= Color.white.WithAlpha(.5f);

            var rect = topBarRect.Inset(2);
            rect.width = rect.height * width;
            rect.x += topBarRect.height * (location + 6);

            var clicked = GUI.Button(rect, content, styles.logEntry);
            // GUI.color is global, so it is restored before returning to keep later controls from
            // inheriting the tint.
            GUI.color = oldColor;

            return clicked;
        }

        /// <summary>
        /// Assert, Exception and Error follow ShowErrors, Warning follows ShowWarnings, and every
        /// other type, such as Log, follows ShowInfo. Hidden entries stay in the log and reappear
        /// when their filter is turned back on.
        /// </summary>
        private static bool IsMessageVisible(LogMessage msg)
        {
            if (msg.logType == LogType.Assert || msg.logType == LogType.Exception || msg.logType == LogType.Error)
                return ShowErrors;
            else if (msg.logType == LogType.Warning)
                return ShowWarnings;
            return ShowInfo;
        }

        /// <summary>
        /// Only the newest entry is checked for a match, so A, B, A stays as three entries. A merge
        /// returns before the cap check, so repeats never evict older messages.
        /// </summary>
        static void HandleLogMessage(string message, string stackTrace, LogType type)
        {
            // Collapse identical messages:
            if (CollapseIdenticalMessages && log.Count > 0 && log.Last().TryMerge(message, type, stackTrace))
                return;

            // Once 300 entries exist, the oldest is dropped before adding, which holds the list at
            // 300.
            if (log.Count >= 300)
                log.RemoveAt(0);
            log.Add(new LogMessage(message, type, stackTrace));
        }

        static void PostCollapse()
        {
            // Walks adjacent pairs and stays on the same index after a merge. A run of A, A, A
            // therefore collapses into one entry with count 3 before the walk moves on.
            int i = 0;
            while (i < log.Count)
            {
                if (i+1 >= log.Count)
                    break;
                var merged = log[i].TryMerge(log[i+1]);
                if (merged)
                    log.RemoveAt(i+1);
                else
                    i++;
            }
        }

        private static Color GetMessageTint(LogType logType)
        {
            // Uses the same grouping as IsMessageVisible: error-like types are red, warnings
            // yellow, and the rest white.
            if (logType == LogType.Error || logType == LogType.Exception || logType == LogType.Assert)
                return Color.red;

            if (logType == LogType.Warning)
                return Color.yellow;

            return Color.white;
        }
    }
}
