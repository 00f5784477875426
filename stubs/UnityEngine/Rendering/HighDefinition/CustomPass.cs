// Stand-in for HDRP's CustomPass, CustomPassVolume and CustomPassContext: passes and their registration kept; this renderer never runs them.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering.HighDefinition
{
    public enum CustomPassInjectionPoint
    {
        BeforeRendering = 0, AfterOpaqueDepthAndNormal = 5, AfterOpaqueColor = 7, BeforeSkyRendering = 6,
        BeforePreRefraction = 1, BeforeTransparent = 2, BeforePostProcess = 3, AfterPostProcess = 4,
    }

    [Serializable]
    public abstract class CustomPass
    {
        public enum TargetBuffer { Camera, Custom, None }

        [SerializeField] private string m_Name = "Custom Pass";
        public bool enabled = true;
        public TargetBuffer targetColorBuffer;
        public TargetBuffer targetDepthBuffer;
        public ClearFlag clearFlags;

        public string name { get => m_Name; set => m_Name = value; }

        protected virtual void Setup(ScriptableRenderContext renderContext, CommandBuffer cmd) { }
        protected abstract void Execute(CustomPassContext ctx);
        protected virtual void Cleanup() { }
    }

    public struct CustomPassContext
    {
        public readonly ScriptableRenderContext renderContext;
        public readonly CommandBuffer cmd;
        public readonly HDCamera hdCamera;
        public readonly RTHandle cameraColorBuffer;
        public readonly RTHandle cameraDepthBuffer;
        public readonly RTHandle cameraNormalBuffer;
        public readonly RTHandle cameraMotionVectorsBuffer;
        public readonly Lazy<RTHandle> customColorBuffer;
        public readonly Lazy<RTHandle> customDepthBuffer;
        public readonly MaterialPropertyBlock propertyBlock;

        internal CustomPassContext(ScriptableRenderContext renderContext, CommandBuffer cmd, HDCamera hdCamera, RTHandle cameraColorBuffer, RTHandle cameraDepthBuffer,
            RTHandle cameraNormalBuffer, RTHandle cameraMotionVectorsBuffer, Lazy<RTHandle> customColorBuffer, Lazy<RTHandle> customDepthBuffer, MaterialPropertyBlock propertyBlock)
        {
            this.renderContext = renderContext;
            this.cmd = cmd;
            this.hdCamera = hdCamera;
            this.cameraColorBuffer = cameraColorBuffer;
            this.cameraDepthBuffer = cameraDepthBuffer;
            this.cameraNormalBuffer = cameraNormalBuffer;
            this.cameraMotionVectorsBuffer = cameraMotionVectorsBuffer;
            this.customColorBuffer = customColorBuffer;
            this.customDepthBuffer = customDepthBuffer;
            this.propertyBlock = propertyBlock;
        }
    }

    public class CustomPassVolume : MonoBehaviour
    {
        public struct GlobalCustomPass
        {
            public float priority;
            public CustomPass instance;
        }

        private static readonly Dictionary<CustomPassInjectionPoint, List<GlobalCustomPass>> s_Global = new Dictionary<CustomPassInjectionPoint, List<GlobalCustomPass>>();

        public bool isGlobal = true;
        public float fadeRadius;
        public float priority;
        public CustomPassInjectionPoint injectionPoint = CustomPassInjectionPoint.BeforeTransparent;
        public List<CustomPass> customPasses = new List<CustomPass>();
        public Camera targetCamera;

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ResetStatics() => s_Global.Clear();

        public CustomPass AddPassOfType<T>() where T : CustomPass => AddPassOfType(typeof(T));

        public CustomPass AddPassOfType(Type passType)
        {
            var pass = (CustomPass)Activator.CreateInstance(passType);
            customPasses.Add(pass);
            return pass;
        }

        private static List<GlobalCustomPass> At(CustomPassInjectionPoint point)
        {
            if (!s_Global.TryGetValue(point, out var list)) s_Global[point] = list = new List<GlobalCustomPass>();
            return list;
        }

        public static List<GlobalCustomPass> GetGlobalCustomPasses(CustomPassInjectionPoint injectionPoint) => new List<GlobalCustomPass>(At(injectionPoint));

        public static bool RegisterGlobalCustomPass(CustomPassInjectionPoint injectionPoint, CustomPass customPass, float priority = 0)
        {
            var list = At(injectionPoint);
            if (customPass == null || list.Exists(p => p.instance == customPass)) return false;
            list.Add(new GlobalCustomPass { priority = priority, instance = customPass });
            list.Sort((a, b) => a.priority.CompareTo(b.priority));
            return true;
        }

        // Registers the pass only if no pass of the same type is registered at that point yet.
        public static bool RegisterUniqueGlobalCustomPass(CustomPassInjectionPoint injectionPoint, CustomPass customPass, float priority = 0)
        {
            if (customPass == null || At(injectionPoint).Exists(p => p.instance.GetType() == customPass.GetType())) return false;
            return RegisterGlobalCustomPass(injectionPoint, customPass, priority);
        }

        public static bool UnregisterGlobalCustomPass(CustomPass customPass)
        {
            bool removed = false;
            foreach (var list in s_Global.Values) removed |= list.RemoveAll(p => p.instance == customPass) > 0;
            return removed;
        }
    }
}
