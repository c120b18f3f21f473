namespace JalroTo.Client.Transport
{
    /// <summary>
    /// Where the joined player's own boat is: no race state yet, ashore, or on the water.
    /// </summary>
    public enum RaceStatus
    {
        Waiting,
        Ready,
        InRace
    }
}
