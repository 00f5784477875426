// Stand-in for UnityEngine's GUILayout, GUILayoutUtility and GUILayoutOption (a one-pass flow layout: vertical and horizontal groups, areas, scroll views; flexible space takes no room).
using System;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public sealed class GUILayoutOption
    {
        internal enum Kind { Width, Height, ExpandWidth }

        internal readonly Kind kind;
        internal readonly float value;

        internal GUILayoutOption(Kind kind, float value)
        {
            this.kind = kind;
            this.value = value;
        }

        internal static void Read(GUILayoutOption[] options, out float? width, out float? height, out bool? expandWidth)
        {
            width = height = null;
            expandWidth = null;
            if (options == null) return;
            foreach (var o in options)
            {
                if (o == null) continue;
                switch (o.kind)
                {
                    case Kind.Width: width = o.value; break;
                    case Kind.Height: height = o.value; break;
                    case Kind.ExpandWidth: expandWidth = o.value != 0; break;
                }
            }
        }
    }

    public static class GUILayout
    {
        public static GUILayoutOption Width(float width) => new GUILayoutOption(GUILayoutOption.Kind.Width, width);
        public static GUILayoutOption Height(float height) => new GUILayoutOption(GUILayoutOption.Kind.Height, height);
        public static GUILayoutOption ExpandWidth(bool expand) => new GUILayoutOption(GUILayoutOption.Kind.ExpandWidth, expand ? 1 : 0);

        public static void Label(string text, params GUILayoutOption[] options) => Label(text, GUI.skin.label, options);
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            var content = new GUIContent(text);
            GUI.Label(GUILayoutUtility.GetRect(content, style, options), text, style);
        }

        public static bool Button(string text, params GUILayoutOption[] options) => Button(text, GUI.skin.button, options);
        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            var content = new GUIContent(text);
            return GUI.Button(GUILayoutUtility.GetRect(content, style, options), text, style);
        }

        public static bool Toggle(bool value, string text, params GUILayoutOption[] options) => Toggle(value, text, GUI.skin.toggle, options);
        public static bool Toggle(bool value, string text, GUIStyle style, params GUILayoutOption[] options)
        {
            // Room for the check box before the text.
            var size = style.CalcSize(new GUIContent(text)) + new Vector2(GUIStyle.LineHeight, 0);
            return GUI.Toggle(GuiRecorder.Place(size, style.stretchWidth, options), value, text, style);
        }

        public static void Space(float pixels) => GuiRecorder.Space(pixels);
        /// <summary>
        /// This takes no room and pushes nothing apart, unlike Unity, where flexible space absorbs
        /// the spare room of its group.
        /// </summary>
        public static void FlexibleSpace() { }

        public static void BeginHorizontal(params GUILayoutOption[] options) => GuiRecorder.BeginGroup(true, options);
        public static void EndHorizontal() => GuiRecorder.EndGroup();
        public static void BeginVertical(params GUILayoutOption[] options) => GuiRecorder.BeginGroup(false, options);
        public static void EndVertical() => GuiRecorder.EndGroup();

        public static void BeginArea(Rect screenRect) => GuiRecorder.PushFrame(screenRect);
        public static void EndArea() => GuiRecorder.PopFrame();

        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) =>
            GuiRecorder.BeginScrollView(scrollPosition, options);
        /// <summary>
        /// Both scrollbar flags are ignored here; Unity uses them to show a scrollbar even when the
        /// content fits.
        /// </summary>
        public static Vector2 BeginScrollView(Vector2 scrollPosition, bool alwaysShowHorizontal, bool alwaysShowVertical, params GUILayoutOption[] options) =>
            GuiRecorder.BeginScrollView(scrollPosition, options);
        public static void EndScrollView() => GuiRecorder.EndScrollView();

        public class ScrollViewScope : GUI.Scope
        {
            public Vector2 scrollPosition { get; private set; }

            public ScrollViewScope(Vector2 scrollPosition, params GUILayoutOption[] options) =>
                this.scrollPosition = BeginScrollView(scrollPosition, options);
            public ScrollViewScope(Vector2 scrollPosition, bool alwaysShowHorizontal, bool alwaysShowVertical, params GUILayoutOption[] options) =>
                this.scrollPosition = BeginScrollView(scrollPosition, alwaysShowHorizontal, alwaysShowVertical, options);

            protected override void CloseScope() => EndScrollView();
        }
    }

    public static class GUILayoutUtility
    {
        public static Rect GetRect(GUIContent content, GUIStyle style, params GUILayoutOption[] options)
        {
            style ??= GUI.skin.label;
            return GuiRecorder.Place(style.CalcSize(content), style.stretchWidth, options);
        }

        public static Rect GetRect(float width, float height) => GuiRecorder.Place(new Vector2(width, height), false, null);
        public static Rect GetRect(float width, float height, params GUILayoutOption[] options) => GuiRecorder.Place(new Vector2(width, height), false, options);

        /// <summary>
        /// This gives the rectangle just placed in every event, whereas Unity gives a dummy
        /// rectangle during the Layout event and the real one only afterwards.
        /// </summary>
        public static Rect GetLastRect() => GuiRecorder.LastRect;
    }
}
