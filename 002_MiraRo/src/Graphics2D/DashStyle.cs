/*
 * Describes a dash pattern as a repeat length plus the fraction of it that is drawn, and turns it
 * into the two floats the line and shape layers store per item.
 */
namespace MiraRo.Graphics2D
{
    using UnityEngine;

    public struct DashStyle
    {
        public readonly Size interval;
        public readonly float ratio;

        public DashStyle(Size interval, float ratio)
        {
            this.interval = interval;
            this.ratio = ratio;
        }

        public static DashStyle Get(DashStyleType t) => t switch
        {
            DashStyleType.Solid => Solid,
            DashStyleType.Dashed => Dashed,
            DashStyleType.Dotted => Dotted,
            _ => Solid
        };

        public void GetData(Compositor compositor, out float interval, out float ratio)
        {
            // An all-default style (ratio 0) is read as solid: interval 1, ratio 1.
            if (this.interval == default && this.ratio == 0)
            {
                interval = 1;
                ratio = 1;
            }
            else
            {
                interval = this.interval.GetNormalized(compositor);
                ratio = this.ratio;
                // Keeps the ratio above zero; a ratio of -0.5 becomes 0.0001.
                if (ratio <= 0)
                    ratio = 0.0001f;
            }
        }

        public static DashStyle Solid = new(Size.Normalized(1), 1);
        public static DashStyle Dashed = new(Size.Normalized(0.05f), 0.5f);
        public static DashStyle Dotted = new(Size.Pixels(8), 0.25f);
    }
}
