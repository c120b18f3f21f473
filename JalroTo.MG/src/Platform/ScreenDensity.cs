/*
 * Keeps a fixed set of density presets, plus custom ones made through a factory, each an immutable
 * name and scale factor from which a dots-per-inch value is derived.
 */
namespace JalroTo.MG.Platform
{
    /// <summary>
    /// Named screen density scale factors, where 1.0 equals 160 dip per inch.
    /// </summary>
    public class ScreenDensity
    {
        /// <summary>
        /// This is the only way to make a density outside the presets, because the constructor is
        /// private; the name is not checked against the presets.
        /// </summary>
        public static ScreenDensity CreateCustom(string name, float density)
        {
            return new ScreenDensity(name,density);
        }

        private ScreenDensity(string name,float density)
        {
            this.name = name;
            this.density = density;
        }

        public static readonly ScreenDensity Ldpi = new ScreenDensity("ldpi", 0.75f); 
        public static readonly ScreenDensity Mdpi = new ScreenDensity("mdpi", 1.0f);
        public static readonly ScreenDensity Hdpi = new ScreenDensity("hdpi", 1.5f);
        public static readonly ScreenDensity Xhdpi = new ScreenDensity("xhdpi", 2.0f);
        public static readonly ScreenDensity XXhdpi = new ScreenDensity ("xxhdpi", 3.0f);
        /// <summary>
        /// The iOS presets share factors with Mdpi and Xhdpi but are separate instances, so they
        /// differ by reference.
        /// </summary>
        public static readonly ScreenDensity IOSNonRetina = new ScreenDensity("iOS",1.0f);
        public static readonly ScreenDensity IOSRetina = new ScreenDensity("iOSRetina",2.0f);
		public const int DipsInInch = 160;

		public string Name
        {
            get { return name; }
        }
        
        public float Density
        {
            get { return density; }
        }
        
		/// <summary>
		/// Scales the 160 base by the factor, so Hdpi gives 1.5 × 160 = 240 and Ldpi gives 120.
		/// </summary>
		public float DPI
		{
			get { return density * DipsInInch; }
		}
		
        private readonly string name;
        private readonly float density;
		
        /// <summary>
        /// Converts inches to dip using only the fixed 160 per inch, independent of this density.
        /// </summary>
        public float Inch2Dip(float inch)
        {
            return inch * DipsInInch;
        }
    }
}
