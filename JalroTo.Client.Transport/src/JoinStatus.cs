namespace JalroTo.Client.Transport
{
    /// <summary>
    /// Whether the player takes part in a race.
    /// </summary>
    public enum JoinStatus
    {
        NotJoined,
        Joining,
        Joined,
        Leaving
    }
}
