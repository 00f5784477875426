/*
 * Base for the project's HDRP custom post-process volumes. Setup builds a material from the shader
 * the subclass names. Each Render lets the subclass copy its parameters into that material, adds
 * the render scale and blits source to destination with pass 0. Cleanup destroys the material, and
 * IsActive returns true unless a subclass overrides it.
 */
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using UnityEngine;

namespace MiraRo
{
    public abstract class CustomPostProcessEffect : CustomPostProcessVolumeComponent, IPostProcessComponent
    {
        protected Material material;

        protected abstract string ShaderName { get; }
        public override CustomPostProcessInjectionPoint injectionPoint => CustomPostProcessInjectionPoint.BeforePostProcess;

        public virtual bool IsActive() => true;
        public override void Setup()
        {
            Shader shader = Shader.Find(ShaderName);

            if (shader == null)
            {
                Debug.LogError("Shader " + ShaderName + " for effect " + GetType().Name + " not found.");
                // Falls back to Unity's built-in error shader so that a material exists after
                // Setup even when the named shader is missing.
                material = new Material(Shader.Find("Hidden/InternalErrorShader"));
            }
            else
                material = new Material(shader);
        }

        public override void Render(CommandBuffer cmd, HDCamera camera, RTHandle source, RTHandle destination)
        {
            // Skips drawing until Setup has created a material.
            if (material == null)
                return;

            SetMaterialParameters(material);

            // Ratio of the post-process size to the full screen size on each axis; for example,
            // 960 over 1920 gives 0.5.
            Vector2 hdRenderScaleFactor = new Vector2(camera.postProcessScreenSize.x / camera.screenSize.x,
                                                      camera.postProcessScreenSize.y / camera.screenSize.y);
            material.SetVector("_ScaleFactor", hdRenderScaleFactor);

            cmd.Blit(source, destination, material, 0);
            (source, destination) = (destination, source);
        }

        protected virtual void SetMaterialParameters(Material m)
        {
        }

        public override void Cleanup()
        {
            CoreUtils.Destroy(material);
        }
    }
}
