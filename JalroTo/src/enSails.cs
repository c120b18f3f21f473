namespace JalroTo
{
    /// <summary>
    /// Sail set whose polar table is asked for.
    /// </summary>
    public enum enSails
    {
        None,
        MainJib,
        Spinnaker
    }
}
