// Stand-in for UnityEngine's GUI (immediate-mode controls at given rectangles, recorded by UnityEngine.StandIn.GuiRecorder).
using System;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public static class GUI
    {
        private static GUISkin skinValue;
        private static GUISkin defaultSkin;

        public static Color color { get; set; } = Color.white;
        public static Color backgroundColor { get; set; } = Color.white;
        public static Color contentColor { get; set; } = Color.white;
        public static bool enabled { get; set; } = true;
        public static bool changed { get; set; }
        public static int depth { get; set; }

        // Setting null restores the default skin, as in the engine.
        public static GUISkin skin
        {
            get
            {
                if (skinValue) return skinValue;
                if (!defaultSkin) defaultSkin = ScriptableObject.CreateInstance<GUISkin>();
                return defaultSkin;
            }
            set => skinValue = value;
        }

        internal static void ResetState()
        {
            color = backgroundColor = contentColor = Color.white;
            enabled = true;
            changed = false;
            skinValue = null;
        }

        public static void Label(Rect position, string text) => Label(position, text, skin.label);
        /// <summary>
        /// The style argument is ignored: only kind, rectangle and text are recorded, whereas Unity
        /// draws the control with that style.
        /// </summary>
        public static void Label(Rect position, string text, GUIStyle style) => GuiRecorder.Record(GuiItemKind.Label, position, text);
        public static void Label(Rect position, GUIContent content) => Label(position, content?.text, skin.label);
        public static void Label(Rect position, GUIContent content, GUIStyle style) => Label(position, content?.text, style);

        public static void Box(Rect position, string text) => Box(position, text, skin.box);
        public static void Box(Rect position, string text, GUIStyle style) => GuiRecorder.Record(GuiItemKind.Box, position, text);
        public static void Box(Rect position, GUIContent content) => Box(position, content?.text, skin.box);
        public static void Box(Rect position, GUIContent content, GUIStyle style) => Box(position, content?.text, style);

        public static bool Button(Rect position, string text) => Button(position, text, skin.button);
        public static bool Button(Rect position, GUIContent content) => Button(position, content?.text, skin.button);
        public static bool Button(Rect position, GUIContent content, GUIStyle style) => Button(position, content?.text, style);
        public static bool Button(Rect position, string text, GUIStyle style)
        {
            GuiRecorder.Record(GuiItemKind.Button, position, text);
            // A click counts on the press itself here, but Unity's GUI.Button returns true only
            // when the left button is released over a button it was pressed on.
            if (!GuiRecorder.TakeClick(position)) return false;
            changed = true;
            return true;
        }

        public static bool Toggle(Rect position, bool value, string text) => Toggle(position, value, text, skin.toggle);
        public static bool Toggle(Rect position, bool value, GUIContent content) => Toggle(position, value, content?.text, skin.toggle);
        public static bool Toggle(Rect position, bool value, string text, GUIStyle style)
        {
            GuiRecorder.Record(GuiItemKind.Toggle, position, text, value);
            if (!GuiRecorder.TakeClick(position)) return value;
            changed = true;
            return !value;
        }

        public static void DrawTexture(Rect position, Texture image) =>
            GuiRecorder.Record(GuiItemKind.Texture, position, image ? image.name : "");

        public static void BeginGroup(Rect position) => GuiRecorder.PushFrame(position);
        public static void EndGroup() => GuiRecorder.PopFrame();

        public abstract class Scope : IDisposable
        {
            private bool disposed;
            protected abstract void CloseScope();

            public void Dispose()
            {
                if (disposed) return;
                disposed = true;
                CloseScope();
            }
        }

        public class GroupScope : Scope
        {
            public GroupScope(Rect position) => BeginGroup(position);
            protected override void CloseScope() => EndGroup();
        }
    }
}
