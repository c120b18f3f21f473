/*
 * Builds a synthetic J/80 polar texture from a few table points by linear interpolation, and
 * Create turns that texture into a Polars object. Texture walks the 181 whole-degree angle rows
 * and the 30 whole-knot wind columns. For each cell it asks MainJib for the main+jib speed, stores
 * it in the right half, and stores it times the spinnaker factor for that angle in the left half.
 */
using System;
using Microsoft.Xna.Framework;

namespace JalroTo.Tests
{
    /// <summary>
    /// A plausible J/80 polar (boat speed in knots by true wind speed and angle) encoded as the
    /// 60x181 texture Polars.FromTexture reads: spinnaker table in the left half, main+jib in the
    /// right, each cell's PackedValue = speed * 1e6.
    /// </summary>
    public static class J80Polar
    {
        public const int Width = 60, Height = 181;

        static readonly double[] Tws = { 4, 6, 10, 14, 20 };
        static readonly double[] Angles = { 30, 40, 52, 60, 75, 90, 110, 135, 150, 180 };
        static readonly double[][] Speeds =
        {
            new double[] { 0, 3.2, 3.8, 4.1, 4.4, 4.5, 4.3, 3.6, 3.0, 2.6 },
            new double[] { 0, 4.6, 5.2, 5.5, 5.8, 6.0, 5.8, 5.0, 4.3, 3.8 },
            new double[] { 0, 5.7, 6.3, 6.6, 6.8, 6.9, 6.8, 6.2, 5.6, 5.0 },
            new double[] { 0, 6.1, 6.6, 6.9, 7.2, 7.3, 7.3, 6.9, 6.4, 5.9 },
            new double[] { 0, 6.4, 6.9, 7.2, 7.6, 7.8, 8.0, 7.8, 7.3, 6.8 },
        };
        static readonly double[] SpinnakerAngles = { 0, 55, 60, 80, 90, 110, 135, 150, 180 };
        static readonly double[] SpinnakerFactors = { 0.5, 0.5, 1, 1, 1.12, 1.12, 1.25, 1.25, 1.15 };

        public static Color[] Texture()
        {
            var data = new Color[Width * Height];
            for (int angle = 0; angle < Height; angle++)
            {
                for (int tws = 0; tws < Width / 2; tws++)
                {
                    double mainJib = MainJib(tws, angle);
                    // For example, 150° in 10 kn gives a main+jib speed of about 5.6 and a
                    // spinnaker factor of 1.25. The left cell then holds about 7.0e6 and the right
                    // about 5.6e6, and the cast to uint drops any fraction.
                    data[angle * Width + tws].PackedValue = (uint)(mainJib * Interpolate(SpinnakerAngles, SpinnakerFactors, angle) * 1e6);
                    data[angle * Width + Width / 2 + tws].PackedValue = (uint)(mainJib * 1e6);
                }
            }
            return data;
        }

        public static Polars.Polars Create()
        {
            return Polars.Polars.FromTexture(Texture(), Width, Height);
        }

        /// <summary>
        /// Speed is zero at or inside 30° and in no wind. Below 4 kn the 4 kn speed scales
        /// linearly, so 2 kn gives half of it. Above 20 kn, Interpolate holds the 20 kn value.
        /// </summary>
        static double MainJib(double tws, double angle)
        {
            if (angle <= Angles[0] || tws <= 0)
                return 0;
            var row = new double[Tws.Length];
            for (int i = 0; i < Tws.Length; i++)
                row[i] = Interpolate(Angles, Speeds[i], angle);
            if (tws < Tws[0])
                return row[0] * tws / Tws[0];
            return Interpolate(Tws, row, tws);
        }

        /// <summary>
        /// A piecewise-linear lookup over ascending xs, clamped to the end values outside them. At
        /// 8 kn, halfway between 6 and 10, it returns the mean of those two speeds.
        /// </summary>
        static double Interpolate(double[] xs, double[] ys, double x)
        {
            if (x <= xs[0]) return ys[0];
            for (int i = 1; i < xs.Length; i++)
                if (x <= xs[i])
                    return ys[i - 1] + (ys[i] - ys[i - 1]) * (x - xs[i - 1]) / (xs[i] - xs[i - 1]);
            return ys[ys.Length - 1];
        }
    }
}
