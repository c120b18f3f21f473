namespace JalroTo
{
    /// <summary>
    /// State of a sail control that takes time to move between off and on.
    /// </summary>
    public enum OnOffState
    {
        Off,
        On,
        Off2On,
        On2Off
    }
}
