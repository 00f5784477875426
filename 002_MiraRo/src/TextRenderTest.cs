/*
 * Inspector-driven test that draws a set of configured text items through a TextRenderer into a
 * temporary render texture. The result is then copied into a readable Texture2D that is shown in
 * the inspector.
 */
using System;
using MiraRo.Graphics2D;
using TMPro;
using UnityEngine;
using UnityEssentials;

namespace MiraRo
{
    public class TextRenderTest : MonoBehaviour
    {
        [SerializeField]
        private TextRenderer textRenderer;
        [SerializeField]
        private TextInstance[] texts;

        [SerializeField]
        private Color backgroundColor;
        [SerializeField]
        private Vector2Int resolution;
        [SerializeField, TexturePreview]
        private Texture2D outputTexture;


        /// <summary>
        /// The button attribute on this placeholder field lets the inspector invoke
        /// SendTmpToRenderTexture.
        /// </summary>
        [Button("SendTmpToRenderTexture")]
        [SerializeField]
        Null _;

        public void SendTmpToRenderTexture()
        {
            RenderTexture renderTexture = RenderTexture.GetTemporary(resolution.x, resolution.y, 24, RenderTextureFormat.ARGB32);

            RenderTexture previousActiveRenderTexture = RenderTexture.active;
            Graphics.SetRenderTarget(renderTexture);
            // Clears only the color, to the background color, and leaves depth as it is.
            GL.Clear(false, true, backgroundColor);

            TextRenderer.BeginRender();
            foreach (var text in texts)
                text.Render(textRenderer);

            outputTexture = new Texture2D(resolution.x, resolution.y, TextureFormat.RGBA32, false);
            // ReadPixels copies from the active render target, so it must run before the previous
            // target is restored; each call allocates a new texture and replaces the reference.
            outputTexture.ReadPixels(new Rect(0, 0, resolution.x, resolution.y), 0, 0);
            outputTexture.Apply();

            RenderTexture.active = previousActiveRenderTexture;

            TextRenderer.EndRender();

            RenderTexture.ReleaseTemporary(renderTexture);
        }

        [Serializable]
        public class TextInstance
        {
            [SerializeField]
            private Vector2 position;
            [SerializeField]
            private float rotation;
            [SerializeField]
            private float scale;

            [SerializeField]
            private string text;
            [SerializeField]
            private Color textColor;
            [SerializeField]
            private HorizontalAlignmentOptions horizontalAlignment;
            [SerializeField]
            private VerticalAlignmentOptions verticalAlignment;

            public void Render(TextRenderer textRenderer)
            {
                // The scale is applied uniformly on both axes, and the first argument is passed as
                // null.
                textRenderer.RenderText(null, text, position, Vector2.one * scale, rotation, textColor, horizontalAlignment, verticalAlignment);
            }
        }
    }
}
