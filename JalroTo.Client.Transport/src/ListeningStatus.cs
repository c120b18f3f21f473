namespace JalroTo.Client.Transport
{
    /// <summary>
    /// Whether the client receives a race's events (TCP) and world states (UDP).
    /// </summary>
    public enum ListeningStatus
    {
        NotListening,
        StartingToListen,
        Listening,
        StoppingToListen
    }
}
