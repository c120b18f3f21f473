using System;
using System.Collections.Generic;
using System.Net;
using JalroTo.Client.Transport.Commands;
using JalroTo.Transport;

namespace JalroTo.Client.Transport
{
    /// <summary>
    /// Status and data of a server session, shared by the game thread, the connection thread and
    /// the UDP listener. Status settings and command responses reach the game thread through
    /// Dispatch, which raises the *Changed events: a second join sets RaceStatus to the value the
    /// first one left, and its handler must still hear of it.
    /// </summary>
    public class ConnectionState
    {
        private readonly object dispatchLock = new object();
        private readonly List<ICommand> dispatchers = new List<ICommand>();
        private bool networkStatusChanged, authStatusChanged, joinStatusChanged, listeningStatusChanged, raceStatusChanged;

        private NetworkStatus networkStatus;
        private AuthStatus authStatus;
        private JoinStatus joinStatus;
        private ListeningStatus listeningStatus;
        private RaceStatus raceStatus;

        /// <summary>Raised by Dispatch when NetworkStatus has been set, also to the value it had.</summary>
        public event EventHandler NetworkStatusChanged;
        /// <summary>Raised by Dispatch when AuthStatus has been set, also to the value it had.</summary>
        public event EventHandler AuthStatusChanged;
        /// <summary>Raised by Dispatch when JoinStatus has been set, also to the value it had.</summary>
        public event EventHandler JoinStatusChanged;
        /// <summary>Raised by Dispatch when ListeningStatus has been set, also to the value it had.</summary>
        public event EventHandler ListeningStatusChanged;
        /// <summary>Raised by Dispatch when RaceStatus has been set, also to the value it had.</summary>
        public event EventHandler RaceStatusChanged;

        /// <summary>State of the TCP connection.</summary>
        public NetworkStatus NetworkStatus
        {
            get { return networkStatus; }
            set { lock (dispatchLock) { networkStatusChanged = true; networkStatus = value; } }
        }

        /// <summary>Sign-in state.</summary>
        public AuthStatus AuthStatus
        {
            get { return authStatus; }
            set { lock (dispatchLock) { authStatusChanged = true; authStatus = value; } }
        }

        /// <summary>Whether the player takes part in a race.</summary>
        public JoinStatus JoinStatus
        {
            get { return joinStatus; }
            set { lock (dispatchLock) { joinStatusChanged = true; joinStatus = value; } }
        }

        /// <summary>Whether a race is received.</summary>
        public ListeningStatus ListeningStatus
        {
            get { return listeningStatus; }
            set { lock (dispatchLock) { listeningStatusChanged = true; listeningStatus = value; } }
        }

        /// <summary>Where the joined player's boat is.</summary>
        public RaceStatus RaceStatus
        {
            get { return raceStatus; }
            set { lock (dispatchLock) { raceStatusChanged = true; raceStatus = value; } }
        }

        /// <summary>True while connected to a LAN server.</summary>
        public bool IsLocal { get; set; }
        /// <summary>The server refused this client's protocol version.</summary>
        public bool IsNeedUpdate { get; set; }
        /// <summary>TCP endpoint of the LAN server found by the search.</summary>
        public IPEndPoint LocalAddress { get; set; }
        /// <summary>The server's message from the session's begin.</summary>
        public string CurrentEventDesc { get; set; }
        /// <summary>The player's name (the nick asked for on a LAN server).</summary>
        public string Name { get; set; }
        /// <summary>E-mail of the sign-in under way.</summary>
        public string Login { get; set; }
        /// <summary>Password hash of the sign-in under way.</summary>
        public byte[] PasswordHash { get; set; }
        /// <summary>Token of the signed-in session; null when anonymous.</summary>
        public string AuthToken { get; set; }
        /// <summary>Service of a third-party sign-in.</summary>
        public string ThirdPartyServerType { get; set; }
        /// <summary>Token of a third-party sign-in.</summary>
        public string ThirdPartyToken { get; set; }
        /// <summary>This device and app, sent when a session begins.</summary>
        public ClientInfo ClientInfo { get; set; }

        /// <summary>Last lobby state.</summary>
        public InLobbyResponse InLobbyResponse { get; set; }
        /// <summary>Last answer to joining a race.</summary>
        public JoinRaceStateResponse JoinRaceResponse { get; set; }
        /// <summary>Answer to listening: course, wind and settings of the race.</summary>
        public StartListenResponse StartListenResponse { get; set; }
        /// <summary>Receiver of the listened race's events.</summary>
        public IGameEventsHandler EventsHandler { get; set; }
        /// <summary>Events received from the listened race, the next one's number on Continue.</summary>
        public int ReceivedEventsCount { get; set; }
        /// <summary>Race to listen to.</summary>
        public int ListeningRaceId { get; set; }

        /// <summary>Controls the listener sends; nothing is sent while null.</summary>
        public VesselControlState? ControlState { get; set; }
        /// <summary>Latest world state received over UDP.</summary>
        public WorldDatagram WorldState { get; set; }
        /// <summary>Number of world states received.</summary>
        public int WorldStateRecs { get; set; }
        /// <summary>One-way transport delay in seconds: half the round trip.</summary>
        public double TransportDelay { get; set; }

        /// <summary>Players of the lobby, from the last lobby response.</summary>
        public TransportPlayerInfo[] Players
        {
            get { var r = InLobbyResponse; return r != null ? r.Players : null; }
        }

        /// <summary>Index of this player in Players, -1 without a lobby response.</summary>
        public int MyPlayerInfoIndex
        {
            get { var r = InLobbyResponse; return r != null ? r.MyPlayerInfoIndex : -1; }
        }

        /// <summary>This player's entry in Players, or null.</summary>
        public TransportPlayerInfo MyPlayerInfo
        {
            get
            {
                var r = InLobbyResponse;
                if (r == null || r.Players == null || r.MyPlayerInfoIndex < 0 || r.MyPlayerInfoIndex >= r.Players.Length)
                {
                    return null;
                }
                return r.Players[r.MyPlayerInfoIndex];
            }
        }

        /// <summary>Races of the lobby, from the last lobby response.</summary>
        public TransportRaceInfo[] Races
        {
            get { var r = InLobbyResponse; return r != null ? r.Races : null; }
        }

        /// <summary>Chat of the lobby; the protocol carries none, so it stays null.</summary>
        public TransportChatInfo[] ChatMessages { get; private set; }

        /// <summary>
        /// Registers a command whose callback Dispatch runs once its response has arrived.
        /// </summary>
        public void AddDispatcher(ICommand command)
        {
            lock (dispatchLock)
            {
                dispatchers.Add(command);
            }
        }

        /// <summary>
        /// Clears what belongs to one connection. Sign-in, join and listening state stay for the
        /// next connection's Continue.
        /// </summary>
        public void Reset()
        {
            InLobbyResponse = null;
            WorldState = null;
            TransportDelay = 0;
        }

        /// <summary>
        /// Game thread: raises one *Changed event for each status set since the last call,
        /// then runs the callbacks of the commands answered since then.
        /// </summary>
        public void Dispatch()
        {
            bool network, auth, join, listening, race;
            List<ICommand> pending;
            lock (dispatchLock)
            {
                network = networkStatusChanged;
                auth = authStatusChanged;
                join = joinStatusChanged;
                listening = listeningStatusChanged;
                race = raceStatusChanged;
                networkStatusChanged = authStatusChanged = joinStatusChanged = listeningStatusChanged = raceStatusChanged = false;
                pending = new List<ICommand>(dispatchers);
            }

            Raise(network, NetworkStatusChanged);
            Raise(auth, AuthStatusChanged);
            Raise(join, JoinStatusChanged);
            Raise(listening, ListeningStatusChanged);
            Raise(race, RaceStatusChanged);

            foreach (var command in pending)
            {
                if (command.Dispatch())
                {
                    lock (dispatchLock)
                    {
                        dispatchers.Remove(command);
                    }
                }
            }
        }

        private void Raise(bool changed, EventHandler handler)
        {
            if (changed && handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
