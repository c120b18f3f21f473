using JalroTo.GameEvents;

namespace JalroTo.Tracking
{
    /// <summary>
    /// A recorded race: what is needed to rebuild it, then its frames in time order.
    /// </summary>
    public class TrackFile
    {
        public TrackHeader Header;
        public TrackFrame[] Frames;
    }

    /// <summary>
    /// Race set-up at the start of a track: settings, wind, course and boats.
    /// </summary>
    public class TrackHeader
    {
        public string RaceName;
        public Settings Settings;
        public double WindStartTime;
        public int WindSeed1;
        public int WindSeed2;
        public MarkInfo[] Marks;
        public int[] MarksIterations;
        public TrackHeaderVessel[] Vessels;
        /// <summary>World time the prestart began.</summary>
        public double PrestartTime;
        /// <summary>Seconds from PrestartTime to the start.</summary>
        public float PrestartDuration;
    }

    /// <summary>
    /// The boats' state at world time Time, with the race events of that step.
    /// </summary>
    public class TrackFrame
    {
        public double Time;
        public VesselInfo[] Vessels;
        public GameEvent[] Events;
    }
}
