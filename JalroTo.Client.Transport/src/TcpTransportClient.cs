using System;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using JalroTo.GameEvents;
using JalroTo.Transport;

namespace JalroTo.Client.Transport
{
    /// <summary>
    /// TCP client of the game server over TcpProtocol. A request is its TcpRequest byte and
    /// one JSON message; a request that returns something is answered by one JSON message, the
    /// others by nothing. While listening the server pushes race events on the same stream.
    /// </summary>
    public class TcpTransportClient : IDisposable
    {
        private const int BufferSize = 64 * 1024;
        private const int Timeout = 10000;

        private TcpClient tcpClient;
        private TcpProtocol protocol;

        /// <summary>
        /// Connects and exchanges versions: this client writes its version byte, the server answers
        /// 1 when it accepts it. Returns false when the server refuses the version.
        /// </summary>
        public bool ConnectAndCheckProtocol(IPEndPoint endPoint)
        {
            tcpClient = new TcpClient(endPoint.AddressFamily);
            tcpClient.NoDelay = true;
            tcpClient.ReceiveTimeout = Timeout;
            tcpClient.SendTimeout = Timeout;
            tcpClient.Connect(endPoint);

            var stream = tcpClient.GetStream();
            stream.WriteByte(TcpProtocol.Version);
            var reply = stream.ReadByte();
            if (reply == -1)
            {
                throw new System.IO.EndOfStreamException();
            }
            protocol = new TcpProtocol(stream, BufferSize, TcpProtocol.Version);
            return reply == 1;
        }

        /// <summary>Begins a session without signing in.</summary>
        public BeginResponse AnonimousBegin(ClientInfo clientInfo)
        {
            return Execute<AnonimousBeginRequest, BeginResponse>(TcpRequest.Begin, new AnonimousBeginRequest { ClientInfo = clientInfo });
        }

        /// <summary>Begins a session signed in by token.</summary>
        public BeginResponse Begin(string token, ClientInfo clientInfo)
        {
            return Execute<BeginWithTokenRequest, BeginResponse>(TcpRequest.BeginWithToken, new BeginWithTokenRequest { ClientInfo = clientInfo, Token = token });
        }

        /// <summary>Continues a session after a dropped connection.</summary>
        public ContinueResponse Continue(int sessionId, bool wasListening, int eventsCount)
        {
            return Execute<ContinueRequest, ContinueResponse>(TcpRequest.Continue, new ContinueRequest { SessionId = sessionId, WasListening = wasListening, EventsCount = eventsCount });
        }

        /// <summary>Ends the session.</summary>
        public void EndSession()
        {
            Send(TcpRequest.End, new object());
        }

        /// <summary>Signs in by e-mail and password hash; an empty Token is a refusal.</summary>
        public SignInResponse SignIn(string login, byte[] passwordHash)
        {
            return Execute<SignInRequest, SignInResponse>(TcpRequest.SignIn, new SignInRequest { Login = login, Password = passwordHash });
        }

        /// <summary>Signs in to a LAN server by name.</summary>
        public SignInResponse SignInLocaly(string nick)
        {
            return Execute<SignInLocalyRequest, SignInResponse>(TcpRequest.SignInLocaly, new SignInLocalyRequest { Nick = nick });
        }

        /// <summary>Signs in by another service's token.</summary>
        public SignInResponse SignInThirdPartyServer(string thirdPartyServerType, string token)
        {
            return Execute<SignInWithThirdPartyRequest, SignInResponse>(TcpRequest.SignInWithThirdParty, new SignInWithThirdPartyRequest { ThirdPartyServerType = thirdPartyServerType, Token = token });
        }

        /// <summary>Signs out.</summary>
        public void SignOut()
        {
            Send(TcpRequest.SignOut, new object());
        }

        /// <summary>Asks for a race to race in; the server picks it.</summary>
        public JoinRaceStateResponse JoinRace(bool forceJoin)
        {
            return Execute<JoinRaceRequest, JoinRaceStateResponse>(TcpRequest.JoinRace, new JoinRaceRequest { RaceId = null, ForceJoin = forceJoin });
        }

        /// <summary>Leaves the joined race.</summary>
        public void LeaveRace()
        {
            Send(TcpRequest.LeaveRace, new object());
        }

        /// <summary>Starts receiving the race's events.</summary>
        public StartListenResponse StartListen(int raceId)
        {
            var response = Execute<StartListenRequest, StartListenResponse>(TcpRequest.StartListen, new StartListenRequest { RaceId = raceId });
            IsListening = response.IsSuccess;
            return response;
        }

        /// <summary>Stops receiving the race's events.</summary>
        public void StopListen()
        {
            Send(TcpRequest.StopListen, new object());
            IsListening = false;
        }

        /// <summary>
        /// True from a successful StartListen to StopListen: the server may push events at any time,
        /// so a response could arrive behind them.
        /// </summary>
        public bool IsListening { get; private set; }

        /// <summary>Reads the settings stored on the server.</summary>
        public string DownloadSettings()
        {
            return Execute<object, string>(TcpRequest.DownloadSettings, new object());
        }

        /// <summary>Stores settings on the server.</summary>
        public void UploadSettings(string settings)
        {
            Send(TcpRequest.UploadSettings, settings);
        }

        /// <summary>
        /// Sends the request and reads its one response.
        /// </summary>
        public TResponse Execute<TRequest, TResponse>(TcpRequest requestId, TRequest request)
        {
            Send(requestId, request);
            return protocol.ReadFromStream<TResponse>();
        }

        private void Send<TRequest>(TcpRequest requestId, TRequest request)
        {
            protocol.WriteRequestTypeToStream(requestId);
            protocol.WriteToStream(request);
        }

        /// <summary>
        /// Bytes received and not yet read: pushed events waiting.
        /// </summary>
        public int Available
        {
            get { return tcpClient.Available; }
        }

        /// <summary>Reads a pushed event's type.</summary>
        public GameEventType ReadEvent()
        {
            return protocol.ReadGameEventFromStream();
        }

        /// <summary>Reads a pushed event's data.</summary>
        public T ReadEventData<T>()
        {
            return protocol.ReadFromStream<T>();
        }

        /// <summary>
        /// Skips the data of an event type this client does not know.
        /// </summary>
        public void ReadUnknownEvent()
        {
            protocol.ReadUnknownPacket();
        }

        /// <summary>
        /// SHA-512 of the UTF-8 password: what the server stores and compares.
        /// </summary>
        public static byte[] CalcPasswordHash(string password)
        {
            using (var sha = SHA512.Create())
            {
                return sha.ComputeHash(Encoding.UTF8.GetBytes(password));
            }
        }

        /// <summary>Closes the connection.</summary>
        public void Dispose()
        {
            if (protocol != null)
            {
                protocol.Dispose();
            }
            if (tcpClient != null)
            {
                tcpClient.Dispose();
            }
        }
    }
}
