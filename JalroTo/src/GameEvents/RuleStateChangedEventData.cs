namespace JalroTo.GameEvents
{
    /// <summary>
    /// A rule between two boats started (State 1) or stopped (State 0) giving VesselId priority.
    /// </summary>
    public class RuleStateChangedEventData : VesselIdEventData
    {
        public ushort OponentId;
        public string Rule;
        public int State;
    }
}
