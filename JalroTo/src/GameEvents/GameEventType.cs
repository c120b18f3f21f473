namespace JalroTo.GameEvents
{
    /// <summary>
    /// Race event kinds; travels as one byte before the event's data.
    /// </summary>
    public enum GameEventType : byte
    {
        None = 0,
        RacerAdded,
        RacerRemoved,
        WaitingForRacers,
        RacePrestarted,
        RaceStarted,
        MarkValidated,
        PenaltyImposed,
        PenaltyRescinded,
        RacerDisqualified,
        RaceEnded,
        UpdateResults,
        RuleStateChanged,
        VesselTimeOut
    }
}
