namespace JalroTo.Client.Transport.Commands
{
    /// <summary>
    /// A queued request: executed on the connection thread, its result handed on on the game
    /// thread.
    /// </summary>
    public interface ICommand
    {
        /// <summary>
        /// Sends the request and stores the response. Connection thread.
        /// </summary>
        void Execute(TcpTransportClient client);

        /// <summary>
        /// Runs the callback once the response is stored. Game thread. Returns false while there
        /// is no response yet.
        /// </summary>
        bool Dispatch();
    }
}
