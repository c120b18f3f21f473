namespace JalroTo
{
    /// <summary>
    /// Serves a penalty: keeps the rudder over so the boat circles, which makes the tack and the
    /// gybe that clear it; switches off once the vessel has no penalty left.
    /// </summary>
    public class AutopilotRecover : IAutopilot
    {
        /// <summary>Rudder for a circle of about one circulation radius.</summary>
        private const float Rudder = 0.5f;

        private readonly bool turnToPort;

        /// <param name="turnToPort">Circle anticlockwise (to port), else clockwise.</param>
        public AutopilotRecover(bool turnToPort)
        {
            this.turnToPort = turnToPort;
        }

        public Vessel Vessel { get; set; }

        public bool IsOn()
        {
            return Vessel != null && Vessel.RaceState.IsPenalted;
        }

        public VesselControlState Update(double dt, World world)
        {
            if (!IsOn())
                return VesselControlState.Default;
            return new VesselControlState(turnToPort ? Rudder : -Rudder, false, false, false);
        }
    }
}
