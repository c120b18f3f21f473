namespace JalroTo
{
    /// <summary>
    /// Phase of the race held by World.
    /// </summary>
    public enum RaceState
    {
        WaitingForRacers,
        Prestarted,
        Started,
        Ended
    }
}
