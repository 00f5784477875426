// Stand-in for UnityEngine's IMGUI styles and contents (GUIStyle, GUIStyleState, GUISkin, GUIContent, TextAnchor, FontStyle): plain text metrics, 7 px a character and 20 px a line.
using System;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    [Serializable]
    public class GUIStyleState
    {
        public Texture2D background;
        public Color textColor = Color.black;

        internal GUIStyleState Copy() => new GUIStyleState { background = background, textColor = textColor };
    }

    [Serializable]
    public class GUIStyle
    {
        public const float CharWidth = 7f;
        public const float LineHeight = 20f;

        public string name = "";
        public GUIStyleState normal = new GUIStyleState();
        public GUIStyleState hover = new GUIStyleState();
        public GUIStyleState active = new GUIStyleState();
        public GUIStyleState focused = new GUIStyleState();
        public TextAnchor alignment;
        public int fontSize;
        public FontStyle fontStyle;
        public bool wordWrap;
        public bool richText = true;
        public bool stretchWidth = true;
        public bool stretchHeight;
        public float fixedWidth;
        public float fixedHeight;

        public static GUIStyle none => new GUIStyle();

        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            name = other.name;
            normal = other.normal.Copy();
            hover = other.hover.Copy();
            active = other.active.Copy();
            focused = other.focused.Copy();
            alignment = other.alignment;
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
            wordWrap = other.wordWrap;
            richText = other.richText;
            stretchWidth = other.stretchWidth;
            stretchHeight = other.stretchHeight;
            fixedWidth = other.fixedWidth;
            fixedHeight = other.fixedHeight;
        }

        /// <summary>
        /// Text is measured as fixed-width only, ignoring font, size, bold or italic, padding and
        /// margins, which Unity's CalcSize takes into account; for example "Save" gives 28 by 20.
        /// </summary>
        public Vector2 CalcSize(GUIContent content)
        {
            var lines = (content?.text ?? "").Split('\n');
            int longest = 0;
            foreach (var line in lines) longest = Math.Max(longest, line.TrimEnd('\r').Length);
            return new Vector2(fixedWidth > 0 ? fixedWidth : longest * CharWidth, fixedHeight > 0 ? fixedHeight : lines.Length * LineHeight);
        }

        /// <summary>
        /// This wraps by character count rather than at word breaks as Unity does; with width 70,
        /// 10 characters fit a line, so a 25-character line counts 3 lines, or 60.
        /// </summary>
        public float CalcHeight(GUIContent content, float width)
        {
            if (fixedHeight > 0) return fixedHeight;
            int lineCount = 0;
            int perLine = Math.Max(1, (int)(width / CharWidth));
            foreach (var line in (content?.text ?? "").Split('\n'))
                lineCount += wordWrap ? Math.Max(1, (line.Length + perLine - 1) / perLine) : 1;
            return lineCount * LineHeight;
        }

        public override string ToString() => name;
    }

    public sealed class GUISkin : ScriptableObject
    {
        public GUIStyle box = new GUIStyle { name = "box", alignment = TextAnchor.UpperCenter };
        public GUIStyle label = new GUIStyle { name = "label", wordWrap = true };
        public GUIStyle button = new GUIStyle { name = "button", alignment = TextAnchor.MiddleCenter };
        public GUIStyle toggle = new GUIStyle { name = "toggle" };
        public GUIStyle scrollView = new GUIStyle { name = "scrollview" };
    }

    [Serializable]
    public class GUIContent
    {
        public string text = "";
        public string tooltip = "";

        public static GUIContent none => new GUIContent();

        public GUIContent() { }
        public GUIContent(string text) { this.text = text; }
        public GUIContent(string text, string tooltip) { this.text = text; this.tooltip = tooltip; }
        public GUIContent(GUIContent src) { text = src.text; tooltip = src.tooltip; }

        public override string ToString() => text;
    }
}
