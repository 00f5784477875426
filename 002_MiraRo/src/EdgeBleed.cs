/*
 * Sets up an HDRP volume post-process effect that runs before the built-in post-processing. Setup
 * builds a material from the box-blur shader and allocates a render target. Render copies the
 * volume parameters into that material and runs three shader passes that alternate between source
 * and destination. Cleanup frees what Setup created.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using UnityEssentials;

namespace MiraRo
{
	[Serializable, VolumeComponentMenu("Post-processing/Custom/EdgeBleed"), AlwaysIncludeShader("Hidden/PostProcessing/BoxBlur")]
	public class EdgeBleed : CustomPostProcessEffect
	{
		Material m_Material;
		[Tooltip("Controls the intensity of the effect.")]
		public ClampedFloatParameter intensity = new ClampedFloatParameter(0f, 0, 1f);

		public ClampedFloatParameter horizontalBleed = new ClampedFloatParameter(0f, 0, 0.03f);
		public ClampedFloatParameter verticalBleed = new ClampedFloatParameter(0f, 0, 0.03f);


		public ClampedFloatParameter bandingMitigation = new ClampedFloatParameter(0.01f, 0, 0.2f);
		public Vector2Parameter effectLimits = new Vector2Parameter(new Vector2(-0.5f, 0.5f));


		/// <summary>
		/// The effect is skipped when the shader was not found in Setup, or when intensity stays at
		/// its default of 0.
		/// </summary>
		public override bool IsActive() => m_Material != null && intensity.value > 0f;
		RTHandle tempRT;
		protected override string ShaderName => "Hidden/PostProcessing/BoxBlur";
		public override CustomPostProcessInjectionPoint injectionPoint => CustomPostProcessInjectionPoint.BeforePostProcess;

		public override void Setup()
		{
			// If the shader cannot be found, m_Material stays null, and both IsActive and Render
			// check for that.
			if (Shader.Find(ShaderName) != null)
				m_Material = new Material(Shader.Find(ShaderName));

			// A Vector2.one scale makes the handle follow the full reference resolution.
			tempRT = RTHandles.Alloc(Vector2.one, colorFormat: UnityEngine.Experimental.Rendering.GraphicsFormat.B10G11R11_UFloatPack32, dimension: TextureDimension.Tex2D);
		}

		public override void Render(CommandBuffer cmd, HDCamera camera, RTHandle source, RTHandle destination)
		{
			if (m_Material == null)
				return;

			// Intensity is sent negated, so _Blend gets a value from -1 to 0.
			m_Material.SetFloat("_Blend", -intensity.value);
			m_Material.SetFloat("_HorizontalBlur", horizontalBleed.value);
			m_Material.SetFloat("_VerticalBlur", verticalBleed.value);
			m_Material.SetFloat("_MinDifference", bandingMitigation.value);
			m_Material.SetVector("_DifferenceLimits", effectLimits.value);
			int width = source.rt.width;
			int height = source.rt.height;


			// Pass 0 writes to destination, pass 1 writes back over source, and pass 2 writes the
			// final image to destination. After this, source no longer holds the original frame.
			cmd.Blit(source, destination, m_Material, 0);
			cmd.Blit(destination, source, m_Material, 1);
			cmd.Blit(source, destination, m_Material, 2);
		}

		public override void Cleanup()
		{
			// Frees the material and render target that Setup created.
			CoreUtils.Destroy(m_Material);
			tempRT.Release();
		}
	}

}
