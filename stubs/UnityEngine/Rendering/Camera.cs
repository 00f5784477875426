// Stand-in for UnityEngine's Camera: view settings kept as values, with real view/projection math against the Screen size; renders nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    public class Camera : Behaviour
    {
        private static readonly List<Camera> s_Cameras = new List<Camera>();

        [SerializeField] private float m_FieldOfView = 60f;
        [SerializeField] private float m_NearClip = 0.3f;
        [SerializeField] private float m_FarClip = 1000f;
        [SerializeField] private bool m_Orthographic;
        [SerializeField] private float m_OrthographicSize = 5f;
        [SerializeField] private int m_CullingMask = -1;
        [SerializeField] private float m_Depth;
        [SerializeField] private Rect m_Rect = new Rect(0, 0, 1, 1);
        [SerializeField] private RenderTexture m_TargetTexture;
        [SerializeField] private CameraClearFlags m_ClearFlags = CameraClearFlags.Skybox;
        [SerializeField] private Color m_BackgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
        private float? m_Aspect;
        private Matrix4x4? m_Projection, m_WorldToCamera;

        public Camera()
        {
            s_Cameras.Add(this);
        }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ResetStatics() => s_Cameras.Clear();

        /// <summary>
        /// Always null here because nothing renders; Unity gives the camera currently being
        /// rendered inside its render callbacks and null otherwise.
        /// </summary>
        public static Camera current => null;

        public static Camera[] allCameras
        {
            get
            {
                s_Cameras.RemoveAll(c => c == null);
                return s_Cameras.FindAll(c => c.isActiveAndEnabled).ToArray();
            }
        }

        public static int allCamerasCount => allCameras.Length;

        public static int GetAllCameras(Camera[] cameras)
        {
            var all = allCameras;
            int n = Math.Min(all.Length, cameras.Length);
            Array.Copy(all, cameras, n);
            return n;
        }

        public static Camera main
        {
            get
            {
                var all = allCameras;
                foreach (var c in all) if (c.CompareTag("MainCamera")) return c;
                // When no active camera has the MainCamera tag, this falls back to the first
                // active camera, while Unity returns null in that case.
                return all.Length > 0 ? all[0] : null;
            }
        }

        public float fieldOfView { get => m_FieldOfView; set => m_FieldOfView = Math.Clamp(value, 1e-5f, 179f); }
        public float nearClipPlane { get => m_NearClip; set => m_NearClip = value; }
        public float farClipPlane { get => m_FarClip; set => m_FarClip = value; }
        public bool orthographic { get => m_Orthographic; set => m_Orthographic = value; }
        public float orthographicSize { get => m_OrthographicSize; set => m_OrthographicSize = value; }
        public int cullingMask { get => m_CullingMask; set => m_CullingMask = value; }
        public float depth { get => m_Depth; set => m_Depth = value; }
        public Rect rect { get => m_Rect; set => m_Rect = value; }
        public RenderTexture targetTexture { get => m_TargetTexture; set => m_TargetTexture = value; }
        public CameraClearFlags clearFlags { get => m_ClearFlags; set => m_ClearFlags = value; }
        public Color backgroundColor { get => m_BackgroundColor; set => m_BackgroundColor = value; }
        public bool allowHDR { get; set; } = true;
        public bool allowMSAA { get; set; } = true;
        public int targetDisplay { get; set; }
        public DepthTextureMode depthTextureMode { get; set; }

        private float TargetWidth => m_TargetTexture != null ? m_TargetTexture.width : Screen.width;
        private float TargetHeight => m_TargetTexture != null ? m_TargetTexture.height : Screen.height;

        public Rect pixelRect
        {
            get => new Rect(m_Rect.x * TargetWidth, m_Rect.y * TargetHeight, m_Rect.width * TargetWidth, m_Rect.height * TargetHeight);
            set => m_Rect = new Rect(value.x / TargetWidth, value.y / TargetHeight, value.width / TargetWidth, value.height / TargetHeight);
        }
        public int pixelWidth => (int)pixelRect.width;
        public int pixelHeight => (int)pixelRect.height;
        /// <summary>
        /// These equal the plain pixel size here, while Unity scales them by the dynamic resolution
        /// factor.
        /// </summary>
        public int scaledPixelWidth => pixelWidth;
        public int scaledPixelHeight => pixelHeight;

        public float aspect
        {
            get => m_Aspect ?? (pixelHeight > 0 ? pixelWidth / (float)pixelHeight : 1f);
            set => m_Aspect = value;
        }
        public void ResetAspect() => m_Aspect = null;

        public Matrix4x4 worldToCameraMatrix
        {
            get => m_WorldToCamera ?? Matrix4x4.TRS(transform.position, transform.rotation, new Vector3(1, 1, -1)).inverse;
            set => m_WorldToCamera = value;
        }
        public void ResetWorldToCameraMatrix() => m_WorldToCamera = null;
        public Matrix4x4 cameraToWorldMatrix => worldToCameraMatrix.inverse;

        public Matrix4x4 projectionMatrix
        {
            get => m_Projection ?? (m_Orthographic ? Ortho(m_OrthographicSize * aspect, m_OrthographicSize, m_NearClip, m_FarClip) : Perspective(m_FieldOfView, aspect, m_NearClip, m_FarClip));
            set => m_Projection = value;
        }
        public void ResetProjectionMatrix() => m_Projection = null;
        /// <summary>
        /// This aliases projectionMatrix here, so setting it replaces the projection itself,
        /// whereas Unity keeps the non-jittered matrix separately.
        /// </summary>
        public Matrix4x4 nonJitteredProjectionMatrix { get => projectionMatrix; set => projectionMatrix = value; }
        /// <summary>
        /// This is built from the current matrices, whereas Unity gives the view-projection of the
        /// previous frame.
        /// </summary>
        public Matrix4x4 previousViewProjectionMatrix => projectionMatrix * worldToCameraMatrix;

        private static Matrix4x4 Perspective(float fov, float aspect, float near, float far)
        {
            float f = 1f / (float)Math.Tan(fov * Math.PI / 360.0);
            var m = new Matrix4x4();
            m.m00 = f / aspect;
            m.m11 = f;
            m.m22 = (far + near) / (near - far);
            m.m23 = 2f * far * near / (near - far);
            m.m32 = -1f;
            return m;
        }

        private static Matrix4x4 Ortho(float halfWidth, float halfHeight, float near, float far)
        {
            var m = new Matrix4x4();
            m.m00 = 1f / halfWidth;
            m.m11 = 1f / halfHeight;
            m.m22 = -2f / (far - near);
            m.m23 = -(far + near) / (far - near);
            m.m33 = 1f;
            return m;
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var v = worldToCameraMatrix.MultiplyPoint3x4(position);
            var clip = projectionMatrix * new Vector4(v.x, v.y, v.z, 1f);
            float w = clip.w == 0f ? 1e-7f : clip.w;
            return new Vector3(clip.x / w * 0.5f + 0.5f, clip.y / w * 0.5f + 0.5f, -v.z);
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            var r = pixelRect;
            return new Vector3(position.x * r.width + r.x, position.y * r.height + r.y, position.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            var r = pixelRect;
            return new Vector3((position.x - r.x) / r.width, (position.y - r.y) / r.height, position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position) => ViewportToScreenPoint(WorldToViewportPoint(position));

        // The view-space point on the near plane under a viewport position.
        private Vector3 NearPlanePoint(Vector3 viewport) => projectionMatrix.inverse.MultiplyPoint(new Vector3(viewport.x * 2f - 1f, viewport.y * 2f - 1f, -1f));

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            var near = NearPlanePoint(position);
            var view = m_Orthographic ? new Vector3(near.x, near.y, -position.z) : near * (position.z / -near.z);
            return cameraToWorldMatrix.MultiplyPoint3x4(view);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));

        public Ray ViewportPointToRay(Vector3 pos)
        {
            var inv = projectionMatrix.inverse;
            var ndc = new Vector3(pos.x * 2f - 1f, pos.y * 2f - 1f, -1f);
            var near = cameraToWorldMatrix.MultiplyPoint3x4(inv.MultiplyPoint(ndc));
            ndc.z = 1f;
            var far = cameraToWorldMatrix.MultiplyPoint3x4(inv.MultiplyPoint(ndc));
            return new Ray(near, (far - near).normalized);
        }

        public Ray ScreenPointToRay(Vector3 pos) => ViewportPointToRay(ScreenToViewportPoint(pos));

        /// <summary>
        /// Does nothing here, whereas Unity renders the camera into its target at once.
        /// </summary>
        public void Render() { }
    }

    [Flags]
    public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2, MotionVectors = 4 }
}
