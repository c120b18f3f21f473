namespace JalroTo
{
    /// <summary>
    /// Why a boat left the race; IN_RACE (0) while it is still racing. Travels as a byte.
    /// </summary>
    public enum EndRaceReason : byte
    {
        IN_RACE = 0,
        FINISH,
        DNF,
        DNS,
        DSQ
    }
}
