namespace JalroTo.Client.Transport
{
    /// <summary>
    /// Sign-in state of the session; the -ing values are requests the connection thread has not
    /// yet carried out.
    /// </summary>
    public enum AuthStatus
    {
        NotSignedIn,
        SigninigIn,
        SigninigInThirdParty,
        SignedIn,
        SigningOut
    }
}
