using UnityEngine;
using UnityEngine.StandIn;
using static MiraRo.Host.Scenes.SceneKit;

namespace MiraRo.Host.Scenes
{
    /// <summary>
    /// The assets the game loads by name from Resources, as the built game ships them.
    /// </summary>
    public static class ProjectAssets
    {
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void Register()
        {
            var outlines = ScriptableObject.CreateInstance<OutlineRenderSettings>();
            var maskShader = Shader.Find("Hidden/OutlineMask");
            Set(outlines, "maskShader", maskShader);
            Set(outlines, "maskMaterial", new Material(maskShader));
            Set(outlines, "fullscreenShader", Shader.Find("Hidden/OutlineFullscreen"));
            Assets.Register("OutlineRenderSettings", outlines);
        }
    }
}
