/*
 * A catalog of HUD font names and sizes, with ready-made Roboto fonts. Its helpers fit requested
 * sizes to those FontsSizeTable supports: snapping to the nearest size, rejecting an unsupported
 * size, or listing the supported sizes within a range in either direction.
 */
using System;
using System.Collections.Generic;
using JalroTo.MG.Platform;

namespace JalroTo.MG.Hud
{
    public static class HudFonts
    {
        public const string FontNameRoboto = "Roboto";
        public const string FontNameRobotoBold = "RobotoBold";

        public const int SizeMicro = 8;
        public const int SizeMini = 10;
        public const int SizeSmall = 12;
        public const int SizeNormal = 14;
        public const int SizeBig = 16;
        public const int SizeVeryBig = 18;

        public static readonly FontInfo RobotoMicro = new FontInfo(FontNameRoboto, SizeMicro);
        public static readonly FontInfo RobotoNormal = new FontInfo(FontNameRoboto, SizeNormal);
        public static readonly FontInfo RobotoBig = new FontInfo(FontNameRoboto, SizeBig);
        public static readonly FontInfo RobotoVeryBig = new FontInfo(FontNameRoboto, SizeVeryBig);

        /// <summary>
        /// Keeps the source font's name and swaps in the table's nearest supported size.
        /// </summary>
        public static FontInfo GetNearestFont(FontInfo srcFont, float wantedSize)
        {
            int nearestFontSize = FontsSizeTable.Default.GetNearestSize(wantedSize);
            return new FontInfo(srcFont.FontName, nearestFontSize);
        }

        /// <summary>
        /// An unsupported size throws instead of being snapped; the name is not checked.
        /// </summary>
        public static FontInfo GetFont(string name, int fontSize)
        {
            if (!FontsSizeTable.Default.IsSupported(fontSize))
                throw new ArgumentException("fontSize");

            return new FontInfo(name, fontSize);
        }

        /// <summary>
        /// Lazily yields the supported sizes in the inclusive range in array order; an inverted
        /// range yields nothing.
        /// </summary>
        public static IEnumerable<FontInfo> GetFontsFromSmallToBig(string fontName, int smallSize, int bigSize)
        {
            for (int i = 0; i < FontsSizeTable.FontSupportedSizes.Length; i++)
            {
                int curSize = FontsSizeTable.FontSupportedSizes[i];
                if (curSize >= smallSize && curSize <= bigSize)
                    yield return new FontInfo(fontName, curSize);
            }
        }

        /// <summary>
        /// The same filter walked in reverse array order; note that the arguments are the big size
        /// first, then the small one.
        /// </summary>
        public static IEnumerable<FontInfo> GetFontsFromBigToSmall(string fontName, int bigSize, int smallSize)
        {
            for (int i = FontsSizeTable.FontSupportedSizes.Length - 1; i >= 0; i--)
            {
                int curSize = FontsSizeTable.FontSupportedSizes[i];
                if (curSize >= smallSize && curSize <= bigSize)
                    yield return new FontInfo(fontName, curSize);
            }
        }
    }
}
