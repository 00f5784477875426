// Stand-in for TextMesh Pro's texts (TMP_Text, TextMeshProUGUI, TextMeshPro, TMP_FontAsset, alignment options): they keep the text and settings the game writes.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    [Flags]
    public enum HorizontalAlignmentOptions { Left = 0x1, Center = 0x2, Right = 0x4, Justified = 0x8, Flush = 0x10, Geometry = 0x20 }

    [Flags]
    public enum VerticalAlignmentOptions { Top = 0x100, Middle = 0x200, Bottom = 0x400, Baseline = 0x800, Geometry = 0x1000, Capline = 0x2000 }

    public class TMP_FontAsset : ScriptableObject { }

    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] private string m_text = "";
        [SerializeField] private float m_fontSize = 36f;
        [SerializeField] private TMP_FontAsset m_fontAsset;
        [SerializeField] private HorizontalAlignmentOptions m_HorizontalAlignment = HorizontalAlignmentOptions.Left;
        [SerializeField] private VerticalAlignmentOptions m_VerticalAlignment = VerticalAlignmentOptions.Top;

        public virtual string text { get => m_text; set => m_text = value; }
        public float fontSize { get => m_fontSize; set => m_fontSize = value; }
        public TMP_FontAsset font { get => m_fontAsset; set => m_fontAsset = value; }
        public HorizontalAlignmentOptions horizontalAlignment { get => m_HorizontalAlignment; set => m_HorizontalAlignment = value; }
        public VerticalAlignmentOptions verticalAlignment { get => m_VerticalAlignment; set => m_VerticalAlignment = value; }
    }

    // A text on a UI canvas.
    public class TextMeshProUGUI : TMP_Text { }

    // A text placed in the world (on panels and screens).
    public class TextMeshPro : TMP_Text { }
}
