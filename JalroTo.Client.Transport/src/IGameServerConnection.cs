using System;
using JalroTo.Transport;

namespace JalroTo.Client.Transport
{
    /// <summary>
    /// Session with the game server. Requests only change State; the work is done on the
    /// connection's own thread, and State reports the results.
    /// </summary>
    public interface IGameServerConnection : IDisposable
    {
        /// <summary>
        /// Status and data of the session.
        /// </summary>
        ConnectionState State { get; }

        /// <summary>
        /// Starts a session signed in with a stored token.
        /// </summary>
        void Begin(string token, ClientInfo clientInfo);

        /// <summary>
        /// Starts a session without signing in.
        /// </summary>
        void AnonimousBegin(ClientInfo clientInfo);

        /// <summary>
        /// Ends the session and its thread.
        /// </summary>
        void End();

        /// <summary>
        /// Text for the user while not connected.
        /// </summary>
        string DisconnectReason();

        /// <summary>
        /// Asks the server for a race to race in.
        /// </summary>
        void JoinRace();

        /// <summary>
        /// Leaves the joined race.
        /// </summary>
        void LeaveRace();

        /// <summary>
        /// Starts receiving the race's events into the handler and its world states into State.
        /// </summary>
        void StartListen(int raceId, IGameEventsHandler eventsHandler);

        /// <summary>
        /// Stops receiving the race.
        /// </summary>
        void StopListen();

        /// <summary>
        /// Sends a request; the callback gets the response on the game thread, from State.Dispatch.
        /// </summary>
        void ExecuteCommand<TRequest, TResponse>(TcpRequest requestId, TRequest request, Action<TResponse> actionOnResponse) where TResponse : class, new();

        /// <summary>
        /// Reads the settings stored on the server.
        /// </summary>
        string DownloadSettings();

        /// <summary>
        /// Stores settings on the server.
        /// </summary>
        void UploadSettings(string settings);

        /// <summary>
        /// Signs in with e-mail and password.
        /// </summary>
        void SignIn(string email, string password);

        /// <summary>
        /// Signs in to a LAN server with a name only.
        /// </summary>
        void SignInLocaly(string nick);

        /// <summary>
        /// Signs in with a token of another service.
        /// </summary>
        void SignInThirdPartyServer(string thirdPartyServerType, string token);

        /// <summary>
        /// Signs out.
        /// </summary>
        void SignOut();

        /// <summary>
        /// Sends a chat message.
        /// </summary>
        void SendChatMessage(string text);
    }
}
