namespace JalroTo.Client.Transport
{
    /// <summary>
    /// State of the TCP connection to the game server.
    /// </summary>
    public enum NetworkStatus
    {
        NotConnected,
        Connecting,
        Connected
    }
}
