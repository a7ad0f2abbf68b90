/*
 * Lightens colors by blending each one halfway toward opaque white, and caches the result for each
 * input color. ConvertColor creates the cache on its first call. It returns the cached value when
 * it has seen the color before; otherwise it computes the blend with InterpolateColors and stores
 * it. The cache is static, so every caller of the single Instance shares it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace Shared.Converters
{
    public class ColorHandler
    {
        static ColorHandler _instance;
        private ColorHandler()
        {
        }

        public static ColorHandler Instance
        {
            get
            {
                if (_instance == null)
                {
                    return _instance = new ColorHandler();
                }
                return _instance;
            }
        }

        static Dictionary<Color, Color> ColorList;

        public Color ConvertColor(Color color)
        {
            if (ColorList == null)
            {
                ColorList = new Dictionary<Color, Color>();
            }

            if (ColorList.ContainsKey(color))
            {
                return ColorList[color];
            }
            else
            {
                // The blend target is opaque white, so alpha also moves halfway toward 255.
                Color colorB = (Color)ColorConverter.ConvertFromString("#FFFFFF");

                // Example: pure red (A 255, R 255, G 0, B 0) at 0.5 keeps A and R at 255 and gives
                // G and B 127.5 each, which Convert.ToByte rounds to 128.
                var newColor = InterpolateColors(color, colorB, 0.5f);

                ColorList[color] = newColor;

                return newColor;
            }
        }

        /// <summary>
        /// Linear interpolation per channel: percentage 0 returns color1 and 1 returns color2. Each
        /// channel is scaled to 0..1, blended, scaled back to 0..255 and rounded by Convert.ToByte.
        /// A percentage outside 0..1 can produce values outside 0..255, and Convert.ToByte throws
        /// OverflowException for those.
        /// </summary>
        public Color InterpolateColors(Color color1, Color color2, float percentage)
        {
            double A1 = color1.A / 255d;
            double R1 = (color1.R / 255d);
            double G1 = (color1.G / 255d);
            double B1 = (color1.B / 255d);

            double A2 = color2.A / 255d;
            double R2 = (color2.R / 255d);
            double G2 = (color2.G / 255d);
            double B2 = (color2.B / 255d);

            byte A = System.Convert.ToByte((A1 + (A2 - A1) * percentage) * 255);
            byte R = System.Convert.ToByte((R1 + (R2 - R1) * percentage) * 255);
            byte G = System.Convert.ToByte((G1 + (G2 - G1) * percentage) * 255);
            byte B = System.Convert.ToByte((B1 + (B2 - B1) * percentage) * 255);

            return Color.FromArgb(A, R, G, B);
        }
    }
}
