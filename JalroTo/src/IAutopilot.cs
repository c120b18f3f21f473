namespace JalroTo
{
    /// <summary>
    /// Steers a vessel: gives its controls for each step.
    /// </summary>
    public interface IAutopilot
    {
        /// <summary>The vessel steered.</summary>
        Vessel Vessel { get; set; }

        /// <summary>False once the autopilot has nothing more to do.</summary>
        bool IsOn();

        /// <summary>Controls for this step.</summary>
        VesselControlState Update(double dt, World world);
    }
}
