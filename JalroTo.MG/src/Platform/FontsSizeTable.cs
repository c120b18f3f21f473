using System;
using System.Linq;

namespace JalroTo.MG.Platform
{
    /// <summary>
    /// Renderer may not support arbitrary font size (e.g. can not render Arial of size 11), only predefined hardcoded
    /// table. This class simplify finding of the nearest supported size. F.e. for input 11 returns 12.
    /// </summary>
    public class FontsSizeTable
    {
        private FontsSizeTable()
        {
        }

        /// <summary>
        /// Return nearest supported actual size for given wanted size
        /// </summary>
        public int GetNearestSize(float wantedSize)
        {
            // Search widens by one each round, trying ceiling before floor and larger before
            // smaller, so ties go to the larger size: 11 gives 12, 7 gives 8. It never ends if no
            // size can match, e.g. for NaN.
            var offset = 0;
            while (true)
            {
                var maybeSize = (int) Math.Ceiling(wantedSize + offset);
                if (IsSupported(maybeSize))
                {
                    return maybeSize;
                }

                maybeSize = (int) Math.Floor(wantedSize + offset);
                if (IsSupported(maybeSize))
                {
                    return maybeSize;
                }

                maybeSize = (int) Math.Ceiling(wantedSize - offset);
                if (IsSupported(maybeSize))
                {
                    return maybeSize;
                }

                maybeSize = (int) Math.Floor(wantedSize - offset);
                if (IsSupported(maybeSize))
                {
                    return maybeSize;
                }

                offset++;
            }
        }

        /// <summary>
        /// Checks is any specified font size supported. 
        /// </summary>
        public bool IsSupported(int size)
        {
            return FontSupportedSizes.Contains(size);
        }

        /// <summary>
        /// Return actual font size by "main size" and screen density. Actual font
        /// size -- is good value passed to MonoGame API. Can throw exception
        /// if main size is not supported.
        /// </summary>
        public int GetRealSize(int mainSize, ScreenDensity density)
        {
            if (!IsSupported(mainSize))
            {
                throw new NotSupportedException(string.Format("Font with size {0} not supported by system. Please contact Dana",
                    mainSize));
            }

            // Scales the supported main size by density and rounds up; 12 at density 1.5 gives 18,
            // which need not be in the table itself.
            return (int) Math.Ceiling(mainSize*density.Density);
        }
        
        /// <summary>
        /// Sizes must be listed here for IsSupported and GetNearestSize; values between entries are
        /// never returned by GetNearestSize.
        /// </summary>
        public static readonly int[] FontSupportedSizes = new[] {6, 8, 10, 12, 14, 16, 18, 20, 24, 36, 48};
        public static readonly FontsSizeTable Default = new FontsSizeTable();
    }
}
