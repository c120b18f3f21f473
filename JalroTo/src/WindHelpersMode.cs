namespace JalroTo
{
    /// <summary>
    /// Which wind helpers a race shows (polar diagram, wind shadows), and why some are off.
    /// </summary>
    public class WindHelpersMode
    {
        /// <summary>Every helper on.</summary>
        public static WindHelpersMode AllIsOn
        {
            get { return new WindHelpersMode() { Polar = true, Shadows = true }; }
        }

        public bool Polar;
        public bool Shadows;
        /// <summary>Message shown to the player when helpers are off, or null.</summary>
        public string Reason;
    }
}
