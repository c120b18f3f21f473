namespace JalroTo
{
    /// <summary>
    /// Platform a player's client runs on.
    /// </summary>
    public enum PlayerPlatform
    {
        Unknown = 0,
        Windows,
        Android,
        iOS,
        macOS
    }
}
