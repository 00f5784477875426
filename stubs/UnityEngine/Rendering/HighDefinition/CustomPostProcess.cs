// Stand-in for HDRP's CustomPostProcessVolumeComponent, its injection points and HDCamera.
using System.Collections.Generic;

namespace UnityEngine.Rendering.HighDefinition
{
    public enum CustomPostProcessInjectionPoint
    {
        AfterOpaqueAndSky = 0, BeforePostProcess = 1, AfterPostProcess = 2, BeforeTAA = 3, AfterPostProcessBlurs = 4, BeforeTransparent = 5,
    }

    public abstract class CustomPostProcessVolumeComponent : VolumeComponent
    {
        public virtual CustomPostProcessInjectionPoint injectionPoint => CustomPostProcessInjectionPoint.AfterPostProcess;
        public virtual bool visibleInSceneView => true;

        public virtual void Setup() { }
        public abstract void Render(CommandBuffer cmd, HDCamera camera, RTHandle source, RTHandle destination);
        public virtual void Cleanup() { }
    }

    public class HDCamera
    {
        private static readonly Dictionary<Camera, HDCamera> s_Cameras = new Dictionary<Camera, HDCamera>();

        public Camera camera { get; }
        public int actualWidth { get; private set; }
        public int actualHeight { get; private set; }
        public Vector4 screenSize { get; private set; }
        public Vector4 postProcessScreenSize { get; private set; }

        private HDCamera(Camera camera) { this.camera = camera; }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ResetStatics() => s_Cameras.Clear();

        // No dynamic resolution: the camera renders and post-processes at its pixel size.
        public static HDCamera GetOrCreate(Camera camera, int xrMultipassId = 0)
        {
            if (!s_Cameras.TryGetValue(camera, out var hd)) s_Cameras[camera] = hd = new HDCamera(camera);
            hd.actualWidth = System.Math.Max(1, camera.pixelWidth);
            hd.actualHeight = System.Math.Max(1, camera.pixelHeight);
            hd.screenSize = new Vector4(hd.actualWidth, hd.actualHeight, 1f / hd.actualWidth, 1f / hd.actualHeight);
            hd.postProcessScreenSize = hd.screenSize;
            return hd;
        }
    }
}
