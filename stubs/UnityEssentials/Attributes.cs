// Stand-in for UnityEssentials' inspector attributes (editor drawing only, no runtime effect).
using System;

namespace UnityEssentials
{
    public enum CurveColor { Red, Green, Blue, Yellow, Magenta }
    public enum HelpBoxType { Info, Warning }
    public enum CharRestrictionType { AsciiIdentifier, AlphanumericPlusSymbols }
    public enum MaterialPropertyType { Float, Vector, Texture }

    public class AlwaysIncludeShaderAttribute : Attribute { public AlwaysIncludeShaderAttribute(string shaderName) { } }
    public class ButtonAttribute : Attribute { public ButtonAttribute(params string[] methodNames) { } }
    public class EditorButtonAttribute : Attribute
    {
        public bool Below;
        public EditorButtonAttribute(params string[] methodNames) { }
    }
    public class CharRestrictionAttribute : Attribute { public CharRestrictionAttribute(CharRestrictionType type) { } }
    public class CurveUsageAttribute : Attribute
    {
        public CurveUsageAttribute(float xMin, float yMin, float xMax, float yMax, CurveColor color = CurveColor.Green) { }
    }
    public class EnabledIfAttribute : Attribute { public EnabledIfAttribute(string member, params object[] values) { } }
    public class ShowIfAttribute : Attribute { public ShowIfAttribute(string member, params object[] values) { } }
    public class HideIfAttribute : Attribute { public HideIfAttribute(string member, params object[] values) { } }
    public class EnumButtonGroupAttribute : Attribute { }
    public class ExpandAttribute : Attribute
    {
        public ExpandAttribute() { }
        public ExpandAttribute(bool expanded) { }
    }
    public class HelpBoxAttribute : Attribute { public HelpBoxAttribute(string message, HelpBoxType type = HelpBoxType.Info) { } }
    public class IntPopupAttribute : Attribute { public IntPopupAttribute(params int[] values) { } }
    public class IntPopupRangeAttribute : Attribute { public IntPopupRangeAttribute(int min, int max) { } }
    public class MaterialPropertyHintAttribute : Attribute
    {
        public MaterialPropertyHintAttribute(MaterialPropertyType type, string rendererHint = null) { }
    }
    public class MinMaxRangeAttribute : Attribute { public MinMaxRangeAttribute(float min, float max) { } }
    public class MonospaceAttribute : Attribute { }
    public class NullableRangeAttribute : Attribute { public NullableRangeAttribute(float min, float max) { } }
    public class ProgressBarAttribute : Attribute
    {
        public int decimals;
        public ProgressBarAttribute(float min, float max, bool editable = false) { }
    }
    public class ReadOnlyAttribute : Attribute { }
    public class RequiredAttribute : Attribute
    {
        public bool errorIfNull = true;
        public RequiredAttribute() { }
        public RequiredAttribute(Type requiredType) { }
    }
    public class SeparatorAttribute : Attribute
    {
        public SeparatorAttribute() { }
        public SeparatorAttribute(bool line) { }
    }
    public class ShowInInspectorAttribute : Attribute
    {
        public bool editableAtRuntime;
        public ShowInInspectorAttribute(string label = null) { }
    }
    public class SuffixAttribute : Attribute { public SuffixAttribute(string suffix, float spacing = 0) { } }
    public class TexturePreviewAttribute : Attribute
    {
        public TexturePreviewAttribute(bool alpha = false, int size = 64, uint mip = 0) { }
    }
}
