/*
 * Renders a fixed grid of monospaced characters from an atlas texture. Write calls go through
 * WriteCharacter, which advances a cursor, wraps at the column count, drops text below the last
 * row and stores each cell as (charset index, r, g, b) in a 1024-entry array indexed row by row.
 * Clear must run before writing or rendering because it allocates that array; it also blanks it
 * and resets the cursor. On render, Initialize pushes atlas and layout settings and
 * ApplyMaterialProperties uploads the whole array; ShouldRender is true only after a character has
 * been written since the last Clear.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace MiraRo.Graphics2D
{
    [CreateAssetMenu(fileName = "TextScreenAtlas", menuName = "Text Screen Atlas")]
    public class TextGridAtlas : ScriptableObject
    {
        public Texture2D atlasTexture;
        public Vector2Int atlasSize = new(16, 8);
    }

    [System.Serializable]
    [UnityEssentials.AlwaysIncludeShader("Hidden/Graphics2D/Text")]
    public class TextGridLayer : GraphicsLayer
    {
        private static StringBuilder progressBarBuilder = new(); // for performance: reuse a StringBuilder for progress bar generation

        public TextGridAtlas characterAtlas;

        public Vector2Int characterCounts = new(20, 10);
        public Color tint = Color.white;
        public Vector4 textRect = new(0, 0, 1, 1);
        /// <summary>
        /// One entry per cell at index row * columns + column; x holds the charset index and yzw
        /// the colour.
        /// </summary>
        private Vector4[] charBuffer;

        private System.Collections.Generic.Dictionary<char, int> charLookup = new();
        private const string charset = " !\"#$%&'()*+,-./0123456789:;<=>?@ABCDEFGHIJKLMNOPQRSTUVWXYZ[\\]^_`abcdefghijklmnopqrstuvwxyz{|}~°▲▼◄►↔Δ█";

        private Vector2Int cursorPosition = new(0, 0);
        public Vector2Int CursorPosition => cursorPosition;

        private bool containsText;
        public override bool ShouldRender => containsText;

        public TextGridLayer(Compositor compositor) : base(compositor) { }

        protected override string ShaderName => "Hidden/Graphics2D/Text";

        public override void Clear()
        {
            if (charBuffer == null || charBuffer.Length == 0)
            {
                charBuffer = new Vector4[1024];
            }
            for (int i = 0; i < charBuffer.Length; i++)
            {
                // A zero entry has index 0, which is the space at the start of charset.
                charBuffer[i] = Vector4.zero;
            }
            cursorPosition = Vector2Int.zero;
            containsText = false;
        }

        public void WriteCharacter(char c, Color? rgb = null)
        {
            if (c == '\r') return; // carriage return, ignore for now

            if (c == '\n')
            {
                NewLine();
                return;
            }

            // Wraps before writing, so a cursor left at x equal to the column count continues on
            // the next row.
            if (cursorPosition.x >= characterCounts.x)
            {
                NewLine();
            }
            if (cursorPosition.y >= characterCounts.y) return; // off-bounds

            // A character outside charset is stored with index -1.
            int lookupIndex = charset.IndexOf(c);
            int bufferIndex = cursorPosition.y * characterCounts.x + cursorPosition.x;

            if (bufferIndex >= charBuffer.Length)
            {
                Debug.LogWarning("out of char buffer range: " + bufferIndex);
                return;
            }

            // Without a colour each channel defaults to 1 (white); the alpha of a given colour is
            // not stored.
            float r = rgb?.r ?? 1;
            float g = rgb?.g ?? 1;
            float b = rgb?.b ?? 1;
            charBuffer[bufferIndex] = new Vector4(lookupIndex, r, g, b);

            cursorPosition.x++;
            containsText = true;
        }

        public void Write(string text, Color? rgb = null)
        {
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                WriteCharacter(c, rgb);
            }
        }

        public void WriteRightAligned(string text, Color? rgb = null)
        {
            // With 20 columns, "abc" starts at column 17 and leaves the cursor at 20, so the next
            // character wraps; text wider than the grid starts at 0 and wraps.
            int start = Mathf.Max(0, characterCounts.x - text.Length);
            cursorPosition.x = start;
            Write(text, rgb);
        }

        public void WriteCentered(string text, Color rgb)
        {
            // With 20 columns and 6 characters the start is 7; for 25 characters (20 - 25) / 2 is
            // -2, which is raised to 0.
            int start = Mathf.Max(0, (characterCounts.x - text.Length) / 2);
            cursorPosition.x = Mathf.Clamp(start, 0, Mathf.Max(0, characterCounts.x - text.Length));
            Write(text, rgb);
        }

        public void WriteLine(string text, Color? rgb = null)
        {
            Write(text, rgb);
            NewLine();
        }

        /// <summary>
        /// The row may move past the last one; WriteCharacter then drops further characters until
        /// the cursor is moved back.
        /// </summary>
        public void NewLine()
        {
            cursorPosition.x = 0;
            cursorPosition.y++;
        }

        public void SetCursorPos(int? x, int? y)
        {
            cursorPosition.x = x ?? cursorPosition.x;
            cursorPosition.y = y ?? cursorPosition.y;
            // Clamped to 0..count inclusive, so x may equal the column count (the next write
            // wraps) and y the row count (writes are dropped).
            cursorPosition.x = Mathf.Clamp(cursorPosition.x, 0, characterCounts.x);
            cursorPosition.y = Mathf.Clamp(cursorPosition.y, 0, characterCounts.y);
        }

        public void MoveCursorPos(int dx, int dy)
        {
            var newX = cursorPosition.x + dx;
            var newY = cursorPosition.y + dy;
            SetCursorPos(newX, newY);
        }

        /// <summary>
        /// Offsets are added from the left and top and subtracted from the right and bottom; the
        /// results are not clamped.
        /// </summary>
        public void SetCursorTo(TextAnchor anchor, int xOffset = 0, int yOffset = 0)
        {
            switch (anchor)
            {
                case TextAnchor.UpperLeft: cursorPosition = new Vector2Int(xOffset, yOffset); break;
                case TextAnchor.UpperCenter: cursorPosition = new Vector2Int((characterCounts.x / 2) + xOffset, yOffset); break;
                case TextAnchor.UpperRight: cursorPosition = new Vector2Int((characterCounts.x) - xOffset, yOffset); break;
                case TextAnchor.MiddleLeft: cursorPosition = new Vector2Int(xOffset, (characterCounts.y / 2) + yOffset); break;
                case TextAnchor.MiddleCenter: cursorPosition = new Vector2Int((characterCounts.x / 2) + xOffset, (characterCounts.y / 2) + yOffset); break;
                case TextAnchor.MiddleRight: cursorPosition = new Vector2Int((characterCounts.x) - xOffset, (characterCounts.y / 2) + yOffset); break;
                case TextAnchor.LowerLeft: cursorPosition = new Vector2Int(xOffset, (characterCounts.y) - 1 - yOffset); break;
                case TextAnchor.LowerCenter: cursorPosition = new Vector2Int((characterCounts.x / 2) + xOffset, (characterCounts.y) - 1 - yOffset); break;
                case TextAnchor.LowerRight: cursorPosition = new Vector2Int((characterCounts.x) - xOffset, (characterCounts.y) - 1 - yOffset); break;
            }
        }

        /// <summary>
        /// Runs on every render via EnsureInitialized, after that has tried to create the material,
        /// so atlas, tint, rect and grid size are re-sent each time.
        /// </summary>
        protected override void Initialize()
        {
            if (characterAtlas == null)
            {
                // Without an atlas the layer returns before setting any material property, and
                // only warns once the cursor has left the origin.
                if (CursorPosition != Vector2Int.zero)
                    Debug.LogWarning("Character atlas not assigned.");
                return;
            }

            // get character lookup table
            if (charLookup == null)
            {
                charLookup = new Dictionary<char, int>();
                for (int i = 0; i < charset.Length; i++)
                {
                    charLookup.Add(charset[i], i);
                }
            }

            // left-handed rectangle (range of normalized local character space to draw to)
            material.SetColor("_Color", tint);
            material.SetVector("_TextRect", textRect);
            material.SetVector("_CharCounts", new Vector2(characterCounts.x, characterCounts.y));
            material.SetVector("_AtlasSize", new Vector2(characterAtlas.atlasSize.x, characterAtlas.atlasSize.y));
            material.SetTexture("_AtlasTex", characterAtlas && characterAtlas.atlasTexture ? characterAtlas.atlasTexture : Texture2D.whiteTexture);

            // Cells beyond the 1024th are not stored: WriteCharacter warns and skips them.
            if (characterCounts.x * characterCounts.y > 1024)
            {
                Debug.LogWarning("Max character count (1024) exceeded.");
            }
        }

        protected override void ApplyMaterialProperties()
        {
            // The full 1024-entry array is sent each time, with the array length as _TextLength.
            material.SetVectorArray("_Text", charBuffer);
            material.SetInt("_TextLength", charBuffer.Length);
        }

        public static string BuildProgressBar(float progress, int totalWidth)
        {
            progressBarBuilder.Clear();
            progressBarBuilder.Append('[');

            int innerWidth = totalWidth - 2;
            // For progress 0.5 and width 12 the inner width is 10, giving five filled cells and
            // five ':' cells; progress above 1 fills every cell, and a width under 2 yields "[]".
            int progressWidth = Mathf.RoundToInt(progress * innerWidth);

            for (int i = 0; i < innerWidth; i++)
            {
                if (i < progressWidth)
                    progressBarBuilder.Append('█');
                else
                    progressBarBuilder.Append(':');
            }

            progressBarBuilder.Append(']');
            return progressBarBuilder.ToString();
        }
    }
}
