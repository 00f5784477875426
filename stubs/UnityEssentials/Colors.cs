// Stand-in for UnityEssentials' Colors palette and colour-temperature helper.
using UnityEngine;

namespace UnityEssentials
{
    public static class Colors
    {
        public static Color white => new Color(1f, 1f, 1f, 1f);
        public static Color orange => new Color(1f, 0.5f, 0f, 1f);
        public static Color purple => new Color(0.5f, 0f, 0.5f, 1f);
        public static Color darkAzure => new Color(0f, 0.25f, 0.5f, 1f);

        /// Approximate colour of a black body at the given temperature in kelvin (1000..40000).
        public static Color FromTemperature(float kelvin)
        {
            float t = Mathf.Clamp(kelvin, 1000f, 40000f) / 100f;
            float r, g, b;
            if (t <= 66f)
            {
                r = 255f;
                g = 99.4708f * Mathf.Log(t) - 161.1196f;
                b = t <= 19f ? 0f : 138.5177f * Mathf.Log(t - 10f) - 305.0448f;
            }
            else
            {
                r = 329.6987f * Mathf.Pow(t - 60f, -0.1332f);
                g = 288.1222f * Mathf.Pow(t - 60f, -0.0755f);
                b = 255f;
            }
            return new Color(Mathf.Clamp01(r / 255f), Mathf.Clamp01(g / 255f), Mathf.Clamp01(b / 255f), 1f);
        }
    }
}
