namespace JalroTo.Transport
{
    /// <summary>
    /// Outcome of a register or profile update.
    /// </summary>
    public enum UserProfileError
    {
        NoError = 0,
        EmailAlreadyExists,
        BoatNameAlreadyExists
    }
}
