// Stand-in for UnityEngine's Light: type, colour, intensity and shadow settings kept as values; lights nothing.
namespace UnityEngine
{
    public enum LightType { Spot = 0, Directional = 1, Point = 2, Area = 3, Rectangle = 3, Disc = 4, Pyramid = 5, Box = 6, Tube = 7 }
    public enum LightShadows { None = 0, Hard = 1, Soft = 2 }

    public class Light : Behaviour
    {
        [SerializeField] private LightType m_Type = LightType.Point;
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private float m_Intensity = 1f;
        [SerializeField] private float m_Range = 10f;
        [SerializeField] private float m_SpotAngle = 30f;
        [SerializeField] private float m_InnerSpotAngle = 21.8f;
        [SerializeField] private LightShadows m_Shadows = LightShadows.None;
        [SerializeField] private float m_ShadowStrength = 1f;
        [SerializeField] private float m_ColorTemperature = 6570f;
        [SerializeField] private bool m_UseColorTemperature;
        [SerializeField] private float m_BounceIntensity = 1f;
        [SerializeField] private int m_CullingMask = -1;
        [SerializeField] private uint m_RenderingLayerMask = 1;
        [SerializeField] private Texture m_Cookie;

        public LightType type { get => m_Type; set => m_Type = value; }
        public Color color { get => m_Color; set => m_Color = value; }
        public float intensity { get => m_Intensity; set => m_Intensity = value; }
        public float range { get => m_Range; set => m_Range = value; }
        public float spotAngle { get => m_SpotAngle; set => m_SpotAngle = value; }
        public float innerSpotAngle { get => m_InnerSpotAngle; set => m_InnerSpotAngle = value; }
        public LightShadows shadows { get => m_Shadows; set => m_Shadows = value; }
        public float shadowStrength { get => m_ShadowStrength; set => m_ShadowStrength = value; }
        public float colorTemperature { get => m_ColorTemperature; set => m_ColorTemperature = value; }
        public bool useColorTemperature { get => m_UseColorTemperature; set => m_UseColorTemperature = value; }
        public float bounceIntensity { get => m_BounceIntensity; set => m_BounceIntensity = value; }
        public int cullingMask { get => m_CullingMask; set => m_CullingMask = value; }
        public uint renderingLayerMask { get => m_RenderingLayerMask; set => m_RenderingLayerMask = value; }
        public Texture cookie { get => m_Cookie; set => m_Cookie = value; }
    }
}
