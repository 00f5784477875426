// Stand-in for UnityEngine's ReflectionProbe: settings kept as values; a render request completes at once and draws nothing.
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum ReflectionProbeMode { Baked = 0, Realtime = 1, Custom = 2 }
    public enum ReflectionProbeRefreshMode { OnAwake = 0, EveryFrame = 1, ViaScripting = 2 }
    public enum ReflectionProbeTimeSlicingMode { AllFacesAtOnce = 0, IndividualFaces = 1, NoTimeSlicing = 2 }
}

namespace UnityEngine
{
    public sealed class ReflectionProbe : Behaviour
    {
        private static int s_LastRenderId;

        [SerializeField] private ReflectionProbeMode m_Mode = ReflectionProbeMode.Baked;
        [SerializeField] private ReflectionProbeRefreshMode m_RefreshMode = ReflectionProbeRefreshMode.OnAwake;
        [SerializeField] private ReflectionProbeTimeSlicingMode m_TimeSlicingMode = ReflectionProbeTimeSlicingMode.AllFacesAtOnce;
        [SerializeField] private Vector3 m_Size = new Vector3(10, 10, 10);
        [SerializeField] private Vector3 m_Center;
        [SerializeField] private float m_Intensity = 1f;
        [SerializeField] private bool m_BoxProjection;
        [SerializeField] private float m_BlendDistance = 1f;
        [SerializeField] private int m_Importance = 1;
        [SerializeField] private int m_Resolution = 128;
        [SerializeField] private Texture m_CustomBakedTexture;

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ResetStatics() => s_LastRenderId = 0;

        public ReflectionProbeMode mode { get => m_Mode; set => m_Mode = value; }
        public ReflectionProbeRefreshMode refreshMode { get => m_RefreshMode; set => m_RefreshMode = value; }
        public ReflectionProbeTimeSlicingMode timeSlicingMode { get => m_TimeSlicingMode; set => m_TimeSlicingMode = value; }
        public Vector3 size { get => m_Size; set => m_Size = value; }
        public Vector3 center { get => m_Center; set => m_Center = value; }
        public float intensity { get => m_Intensity; set => m_Intensity = value; }
        public bool boxProjection { get => m_BoxProjection; set => m_BoxProjection = value; }
        public float blendDistance { get => m_BlendDistance; set => m_BlendDistance = value; }
        public int importance { get => m_Importance; set => m_Importance = value; }
        public int resolution { get => m_Resolution; set => m_Resolution = value; }
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool hdr { get; set; } = true;
        public int cullingMask { get; set; } = -1;
        public Texture customBakedTexture { get => m_CustomBakedTexture; set => m_CustomBakedTexture = value; }
        public Texture bakedTexture { get; set; }
        public RenderTexture realtimeTexture { get; set; }
        public Texture texture => m_Mode == ReflectionProbeMode.Realtime ? realtimeTexture : m_Mode == ReflectionProbeMode.Custom ? m_CustomBakedTexture : bakedTexture;
        public Bounds bounds => new Bounds(transform.position + m_Center, m_Size);

        public int RenderProbe(RenderTexture targetTexture = null)
        {
            if (targetTexture == null && realtimeTexture == null)
                realtimeTexture = new RenderTexture(m_Resolution, m_Resolution, 16) { dimension = TextureDimension.Cube, name = "Reflection Probe RenderTexture" };
            return ++s_LastRenderId;
        }

        /// <summary>
        /// Any id from 1 up to the latest one issued by any probe reads as finished at once, while
        /// the engine reports each request as finished only after it has rendered.
        /// </summary>
        public bool IsFinishedRendering(int renderId) => renderId > 0 && renderId <= s_LastRenderId;
    }
}
