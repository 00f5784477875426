// Stand-in for UnityEngine.Rendering's VolumeParameter types: a value and its override state, clamped where the type says so.
using System;

namespace UnityEngine.Rendering
{
    public abstract class VolumeParameter
    {
        [SerializeField] protected bool m_OverrideState;

        public virtual bool overrideState { get => m_OverrideState; set => m_OverrideState = value; }
        public abstract void SetValue(VolumeParameter parameter);
        public T GetValue<T>() => ((VolumeParameter<T>)this).value;
    }

    [Serializable]
    public class VolumeParameter<T> : VolumeParameter
    {
        [SerializeField] protected T m_Value;

        public virtual T value { get => m_Value; set => m_Value = value; }

        public VolumeParameter() : this(default, false) { }

        protected VolumeParameter(T value, bool overrideState = false)
        {
            m_Value = value;
            this.overrideState = overrideState;
        }

        public void Override(T x)
        {
            overrideState = true;
            value = x;
        }

        public override void SetValue(VolumeParameter parameter) => m_Value = parameter.GetValue<T>();
        public override string ToString() => $"{value} ({overrideState})";
        public static implicit operator T(VolumeParameter<T> prop) => prop.m_Value;
    }

    [Serializable] public class BoolParameter : VolumeParameter<bool> { public BoolParameter(bool value, bool overrideState = false) : base(value, overrideState) { } }
    [Serializable] public class IntParameter : VolumeParameter<int> { public IntParameter(int value, bool overrideState = false) : base(value, overrideState) { } }
    [Serializable] public class FloatParameter : VolumeParameter<float> { public FloatParameter(float value, bool overrideState = false) : base(value, overrideState) { } }
    [Serializable] public class Vector2Parameter : VolumeParameter<Vector2> { public Vector2Parameter(Vector2 value, bool overrideState = false) : base(value, overrideState) { } }
    [Serializable] public class Vector3Parameter : VolumeParameter<Vector3> { public Vector3Parameter(Vector3 value, bool overrideState = false) : base(value, overrideState) { } }
    [Serializable] public class Vector4Parameter : VolumeParameter<Vector4> { public Vector4Parameter(Vector4 value, bool overrideState = false) : base(value, overrideState) { } }
    [Serializable] public class TextureParameter : VolumeParameter<Texture> { public TextureParameter(Texture value, bool overrideState = false) : base(value, overrideState) { } }
    [Serializable] public class AnimationCurveParameter : VolumeParameter<AnimationCurve> { public AnimationCurveParameter(AnimationCurve value, bool overrideState = false) : base(value, overrideState) { } }

    [Serializable]
    public class ColorParameter : VolumeParameter<Color>
    {
        [NonSerialized] public bool hdr;
        [NonSerialized] public bool showAlpha = true;
        [NonSerialized] public bool showEyeDropper = true;

        public ColorParameter(Color value, bool overrideState = false) : base(value, overrideState) { }

        public ColorParameter(Color value, bool hdr, bool showAlpha, bool showEyeDropper, bool overrideState = false) : base(value, overrideState)
        {
            this.hdr = hdr;
            this.showAlpha = showAlpha;
            this.showEyeDropper = showEyeDropper;
        }
    }

    [Serializable]
    public class ClampedFloatParameter : FloatParameter
    {
        [NonSerialized] public float min;
        [NonSerialized] public float max;

        public ClampedFloatParameter(float value, float min, float max, bool overrideState = false) : base(value, overrideState)
        {
            this.min = min;
            this.max = max;
        }

        public override float value { get => m_Value; set => m_Value = Mathf.Clamp(value, min, max); }
    }

    [Serializable]
    public class MinFloatParameter : FloatParameter
    {
        [NonSerialized] public float min;
        public MinFloatParameter(float value, float min, bool overrideState = false) : base(value, overrideState) { this.min = min; }
        public override float value { get => m_Value; set => m_Value = Mathf.Max(value, min); }
    }

    [Serializable]
    public class MaxFloatParameter : FloatParameter
    {
        [NonSerialized] public float max;
        public MaxFloatParameter(float value, float max, bool overrideState = false) : base(value, overrideState) { this.max = max; }
        public override float value { get => m_Value; set => m_Value = Mathf.Min(value, max); }
    }

    [Serializable]
    public class ClampedIntParameter : IntParameter
    {
        [NonSerialized] public int min;
        [NonSerialized] public int max;

        public ClampedIntParameter(int value, int min, int max, bool overrideState = false) : base(value, overrideState)
        {
            this.min = min;
            this.max = max;
        }

        public override int value { get => m_Value; set => m_Value = Mathf.Clamp(value, min, max); }
    }

    [Serializable]
    public class MinIntParameter : IntParameter
    {
        [NonSerialized] public int min;
        public MinIntParameter(int value, int min, bool overrideState = false) : base(value, overrideState) { this.min = min; }
        public override int value { get => m_Value; set => m_Value = Mathf.Max(value, min); }
    }
}
