namespace JalroTo.GameEvents
{
    /// <summary>
    /// A boat has served the penalty for RuleId.
    /// </summary>
    public class PenaltyRescinedEventData : VesselIdEventData
    {
        public string RuleId;
    }
}
