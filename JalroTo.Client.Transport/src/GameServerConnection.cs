/*
 * Keeps one client session with a game server alive on a background thread, reconnecting after
 * failures and switching to a LAN server when one is found. Public methods called from other
 * threads only set request states on the shared ConnectionState or enqueue commands, then signal
 * the thread. The thread's loop turns each request into TCP calls and writes the results back to
 * State. While listening to a race, it reads pushed game events into the registered handler and
 * runs a UDP listener; the count of events read lets a reconnect resume the stream through
 * Continue. Begin or AnonimousBegin starts the thread, and End or Dispose stops it.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json;
using JalroTo.Client.Transport.Commands;
using JalroTo.GameEvents;
using JalroTo.Logging;
using JalroTo.Transport;

namespace JalroTo.Client.Transport
{
    public class GameServerConnection : IGameServerConnection
    {
        private readonly ILogger logger = LogManager.GetLogger("GameServerConnection");
        /// <summary>
        /// Serializes Begin, AnonimousBegin and End so that at most one connection thread exists at
        /// a time. Monitor locks are reentrant, so the End call inside Begin can take it again.
        /// </summary>
        private readonly object threadCreationLock = new object();
        /// <summary>
        /// Shared by the public LeaveRace and the thread's CheckJoinRaceState, so a Leaving request
        /// set between the join query and the status write is not overwritten by Joined.
        /// </summary>
        private readonly object joinStatusLock = new object();
        
        /// <summary>
        /// Set by End to stop both loops of the connection thread; reset again once the thread has
        /// stopped, so a later Begin can start a new one.
        /// </summary>
        private readonly ManualResetEventSlim connectionEnd = new ManualResetEventSlim();
        /// <summary>
        /// An auto-reset event: each public request setter signals it to cut the idle wait short,
        /// and the wait that sees it consumes the signal.
        /// </summary>
        private readonly AutoResetEvent commandReceived = new AutoResetEvent(false);
        /// <summary>
        /// Filled by ExecuteCommand on any thread and drained only by the connection thread, which
        /// runs each command against the live client.
        /// </summary>
        private readonly ConcurrentQueue<ICommand> commands = new ConcurrentQueue<ICommand>();
        
        private readonly Listener listener;
        
        /// <summary>
        /// Milliseconds between reconnect attempts; End cuts this wait short by setting
        /// connectionEnd.
        /// </summary>
        private const int ReconnectTimeout = 2000;
        /// <summary>
        /// Milliseconds the thread idles between passes when nothing signals it, and also how long
        /// End waits for the thread before forcing the socket closed.
        /// </summary>
        private const int IdleTimeout = 1000;
        /// <summary>
        /// Milliseconds between polls for pushed events while listening.
        /// </summary>
        private const int CheckEventsTimeout = 100;
        private const int LocalSearchInterval = 5000;
        private const int ResourcesCheckInterval = 30000;

        private readonly string address;
        private readonly int port;

        private readonly LocalSearch localSearch;
        private readonly ResourcesChecker resourcesChecker;
        
        private Thread tcpConnectionThread;
        
        /// <summary>
        /// Text reported by DisconnectReason whenever the status is not Connecting; set by connect
        /// failures and by the exception handlers.
        /// </summary>
        private string disconnectReason = "";
        
        private bool disposed;

        /// <summary>
        /// Written by the connection thread and read by End, which disposes it to unblock the
        /// thread; null between sessions.
        /// </summary>
        private TcpTransportClient tcpTransportClient;

        public GameServerConnection(IResourcesCache resourcesCache, string serverAddress)
        {
            // Expects "host:port". A value with no colon makes the index throw, and a non-numeric
            // port makes int.Parse throw, so construction fails on a malformed address.
            var addressParts = serverAddress.Split(':');

            address = addressParts[0];
            port = int.Parse(addressParts[1]);
            
            State = new ConnectionState();
            listener = new Listener(State);

            localSearch = new LocalSearch(LocalSearchInterval);
            // Resource checking is optional: with no cache the thread skips it on every pass.
            if (resourcesCache != null)
            {
                resourcesChecker = new ResourcesChecker(resourcesCache, ResourcesCheckInterval);
            }
        }

        public ConnectionState State { get; private set; }

        #region Working cycle
        /// <summary>
        /// Background thread, so it does not keep the process alive if End is never called.
        /// </summary>
        private void StartThread()
        {
            tcpConnectionThread = new Thread(TcpConnectionWork);
            tcpConnectionThread.IsBackground = true;
            tcpConnectionThread.Name = "Connection";
            tcpConnectionThread.Start();
        }

        /// <summary>
        /// Prepared to run in a separate thread
        /// </summary> 
        private void TcpConnectionWork()
        {
            // Kept across reconnect passes: once a session has begun, later connections call
            // Continue with its SessionId instead of beginning a new session.
            BeginResponse beginResponse = null;    
            do
            {
                // Searches for a LAN server before every attempt; when one is found, State.IsLocal
                // makes Connect use the LAN address.
                LocalSearch();
                try
                {
                    State.NetworkStatus = NetworkStatus.Connecting;

                    Connect();                    
                    // Connect leaves no client when the endpoint cannot be resolved or the
                    // protocol check fails. The break then leaves the outer loop, so the thread
                    // ends and no further reconnects happen.
                    if (tcpTransportClient == null)
                    {
                        State.NetworkStatus = NetworkStatus.NotConnected;
                        break;
                    }

                    using (var client = tcpTransportClient)
                    {
                        beginResponse = BeginOrContinue(client, beginResponse);

                        State.IsLocal = beginResponse.IsLocal;
                        State.CurrentEventDesc = beginResponse.ServerMessage;
                        State.NetworkStatus = NetworkStatus.Connected;

                        // One pass per iteration: run queued commands, handle join and listen
                        // requests, look for LAN, check resources, then idle until signalled or
                        // IdleTimeout.
                        do
                        {
                            ICommand command;
                            while (commands.TryDequeue(out command))
                            {
                                State.AddDispatcher(command);
                                command.Execute(client);
                            }

                            // Join handling runs on every pass whatever the listening state, so
                            // join status keeps being polled while not listening as well.
                            ProcessJoinRequests(client);
                            switch (State.ListeningStatus)
                            {
                                case ListeningStatus.Listening:
                                    ReceiveEvents(client);
                                    break;
                                case ListeningStatus.StartingToListen:
                                    StartListen(client, beginResponse.SessionId);
                                    // In a do-while, continue jumps to the loop condition, so
                                    // after starting to listen the next pass begins at once,
                                    // skipping the LAN search, resource check and idle wait.
                                    continue;
                                case ListeningStatus.StoppingToListen:
                                    StopListen(client);
                                    break;
                                case ListeningStatus.NotListening:
                                    ProcessNotListeningRequests(client);
                                    break;
                            }

                            // Only searches while not already on a LAN server. A find ends this
                            // session cleanly, and after ReconnectTimeout the outer loop
                            // reconnects to the LAN address found.
                            var lanFound = LocalSearch();
                            if (lanFound) 
                            {
                                break;
                            }

                            if (resourcesChecker != null)
                            {
                                resourcesChecker.Check(client);
                            }

                            // Returns as soon as End sets connectionEnd or a request setter
                            // signals commandReceived; otherwise it returns after IdleTimeout, so
                            // queued commands and polls still run about once a second.
                            WaitHandle.WaitAny(new WaitHandle[] { connectionEnd.WaitHandle, commandReceived}, IdleTimeout);
                        }
                        while (!connectionEnd.IsSet);
                        
                        // Reached only on a clean exit from the inner loop, after End or after a
                        // LAN server is found.
                        client.EndSession();
                    }
                    tcpTransportClient = null;
                }
                catch (TimeoutException ex)
                {
                    logger.WarnException("Timeout exception", ex);
                    // The network status becomes NotConnected below, so DisconnectReason reports
                    // this text during the wait before the next attempt.
                    disconnectReason = string.Format("Connecting to {0}   ", address);
                }
                catch (SocketException ex)
                {
                    logger.WarnException("Socket exception", ex);
                    disconnectReason = string.Format("Connecting to {0}   ", address);
                }
                catch (System.IO.IOException ex)
                {
                    logger.WarnException("IO exception", ex);
                    disconnectReason = string.Format("Connecting to {0}   ", address);
                }
                catch (JsonException ex)
                {
                    logger.WarnException("Json exception", ex);
                    disconnectReason = string.Format("Connecting to {0}   ", address);
                }
                catch (ObjectDisposedException)
                {
                }
                catch (Exception ex)
                {
                    logger.WarnException("General exception", ex);
                    disconnectReason = string.Format("Connecting to {0} Unknown exception", address);
                }

                // The client field is still set here only when the pass ended in an exception,
                // because a clean exit clears it. Dropping IsLocal then makes the next attempt go
                // back to the configured server, after a fresh LAN search. The client is released
                // here, as a failed connect leaves it open.
                if (tcpTransportClient != null)
                {
                    logger.Info("Disconnect");
                    State.IsLocal = false;
                    tcpTransportClient.Dispose();
                    tcpTransportClient = null;
                }

                // Every pass, clean or failed, ends here before the ReconnectTimeout wait, which
                // returns true and exits once End has set connectionEnd.
                State.NetworkStatus = NetworkStatus.NotConnected;
                State.Reset();
            }
            while (!connectionEnd.Wait(ReconnectTimeout));
        }

        /// <summary>
        /// Returns true only when a new LAN server was found on this call; while already local it
        /// never searches.
        /// </summary>
        private bool LocalSearch()
        {
            if (!State.IsLocal)
            {
                var lanEndPoint = localSearch.SearchLocalServer();
                if (lanEndPoint != null)
                {
                    State.LocalAddress = lanEndPoint;
                    State.IsLocal = true;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Runs only while not listening. A pending sign-in or sign-out is carried out first, then
        /// the lobby state is fetched on every such pass, so InLobbyResponse refreshes about once
        /// per IdleTimeout.
        /// </summary>
        private void ProcessNotListeningRequests(TcpTransportClient tcpTransportClient)
        {
            switch (State.AuthStatus)
            {
                case AuthStatus.SigninigIn:
                    logger.Debug("Start process AuthStatus.SigninigIn");
                    SignInResponse signInResponse;
                    // A LAN server signs in by the name set in SignInLocaly; the configured server
                    // uses the login and the stored password hash.
                    if (State.IsLocal)
                    {
                        signInResponse = tcpTransportClient.SignInLocaly(State.Name);
                    }
                    else
                    {
                        signInResponse = tcpTransportClient.SignIn(State.Login, State.PasswordHash);
                    }

                    logger.Debug("Processed AuthStatus.SigninigIn: {0}", signInResponse);

                    State.Name = signInResponse.Name;
                    State.AuthToken = signInResponse.Token;
                    // A null, empty or whitespace token counts as a failed sign-in, so the status
                    // returns to NotSignedIn and another sign-in may be requested.
                    State.AuthStatus = String.IsNullOrWhiteSpace(signInResponse.Token) ? AuthStatus.NotSignedIn : AuthStatus.SignedIn;
                    break;
                case AuthStatus.SigninigInThirdParty:
                    SignInResponse thirdPartySignInResponse = tcpTransportClient.SignInThirdPartyServer(State.ThirdPartyServerType, State.ThirdPartyToken);
                    State.Name = thirdPartySignInResponse.Name;
                    State.AuthToken = thirdPartySignInResponse.Token;
                    State.AuthStatus = String.IsNullOrWhiteSpace(thirdPartySignInResponse.Token) ? AuthStatus.NotSignedIn : AuthStatus.SignedIn;
                    break;
                case AuthStatus.SigningOut:
                    tcpTransportClient.SignOut();
                    State.AuthToken = null;
                    State.AuthStatus = AuthStatus.NotSignedIn;
                    break;
            }

            State.InLobbyResponse = tcpTransportClient.Execute<InLobbyRequest, InLobbyResponse>(TcpRequest.InLobby, new InLobbyRequest());
        }

        /// <summary>
        /// Joining and Joined both re-query the join; Joined keeps polling until the race status
        /// becomes InRace, so Ready and Waiting stay current.
        /// </summary>
        private void ProcessJoinRequests(TcpTransportClient tcpTransportClient)
        {
            switch (State.JoinStatus)
            {
                case JoinStatus.Joining:
                    CheckJoinRaceState(tcpTransportClient);
                    break;
                case JoinStatus.Joined:
                    if (State.RaceStatus != RaceStatus.InRace)
                    {
                        CheckJoinRaceState(tcpTransportClient);
                    }
                    break;
                case JoinStatus.Leaving:
                    LeaveRace(tcpTransportClient);
                    break;
            }
        }

        /// <summary>
        /// Reads pushed events every CheckEventsTimeout until a request setter signals or End is
        /// called; the signal is consumed here, and the outer pass then handles whatever was
        /// requested.
        /// </summary>
        private void ReceiveEvents(TcpTransportClient tcpTransportClient)
        {
            var eventsHandler = State.EventsHandler;

            do
            {
                ReceiveEvents(tcpTransportClient, eventsHandler);
                if (commandReceived.WaitOne(CheckEventsTimeout))
                {
                    break;
                }
            } while (!connectionEnd.IsSet);
        }

        private void ReceiveEvents(TcpTransportClient tcpTransportClient, IGameEventsHandler eventsHandler)
        {
            // Reads only what is already buffered, so a call with no pending data returns at once
            // without blocking.
            while (tcpTransportClient.Available != 0)
            {
                var eventType = tcpTransportClient.ReadEvent();
                switch (eventType)
                {
                    case GameEventType.RacerAdded:
                        eventsHandler.OnEventReceived(eventType, tcpTransportClient.ReadEventData<RacerAddedEventData>());
                        break;

                    case GameEventType.RacerRemoved:
                        eventsHandler.OnEventReceived(eventType, tcpTransportClient.ReadEventData<VesselIdEventData>());
                        break;

                    case GameEventType.WaitingForRacers:
                        eventsHandler.OnEventReceived(eventType, tcpTransportClient.ReadEventData<RaceEventData>());
                        break;

                    case GameEventType.RacePrestarted:
                        eventsHandler.OnEventReceived(eventType, tcpTransportClient.ReadEventData<RaceEventData>());
                        break;

                    case GameEventType.RaceStarted:
                        eventsHandler.OnEventReceived(eventType, tcpTransportClient.ReadEventData<RaceEventData>());
                        break;

                    case GameEventType.RuleStateChanged:
                        eventsHandler.OnEventReceived(eventType, tcpTransportClient.ReadEventData<RuleStateChangedEventData>());
                        break;

                    case GameEventType.MarkValidated:
                        eventsHandler.OnEventReceived(eventType, tcpTransportClient.ReadEventData<MarkValidatedEventData>());
                        break;

                    case GameEventType.PenaltyImposed:
                        eventsHandler.OnEventReceived(eventType, tcpTransportClient.ReadEventData<PenaltyImposedEventData>());
                        break;

                    case GameEventType.PenaltyRescinded:
                        eventsHandler.OnEventReceived(eventType, tcpTransportClient.ReadEventData<PenaltyRescinedEventData>());
                        break;

                    case GameEventType.RacerDisqualified:
                        eventsHandler.OnEventReceived(eventType, tcpTransportClient.ReadEventData<VesselIdEventData>());
                        break;

                    case GameEventType.RaceEnded:
                        eventsHandler.OnEventReceived(eventType, tcpTransportClient.ReadEventData<GameEventData>());
                        break;

                    case GameEventType.UpdateResults:
                        eventsHandler.OnEventReceived(eventType, tcpTransportClient.ReadEventData<UpdateResultsEventData>());
                        break;


                    // Unknown event types are still read off the stream, so the next event starts
                    // at the right place.
                    default:
                        tcpTransportClient.ReadUnknownEvent();
                        break;
                }
                // Counts every event read, including unknown ones; BeginOrContinue sends this
                // count as the next event number after a reconnect. For example, after five events
                // the resumed stream is asked to start at 5.
                State.ReceivedEventsCount++;
            }
        }
     
        /// <summary>
        /// Pending events are read before the status changes, so those that arrived before leaving
        /// still reach the handler.
        /// </summary>
        private void LeaveRace(TcpTransportClient tcpTransportClient)
        {
            tcpTransportClient.LeaveRace();
            ReceiveEvents(tcpTransportClient, State.EventsHandler);
            State.JoinStatus = JoinStatus.NotJoined;
        }

        /// <summary>
        /// Events that arrived before the stop are handed to the handler before the UDP listener
        /// stops and the status returns to NotListening.
        /// </summary>
        private void StopListen(TcpTransportClient tcpTransportClient)
        {
            tcpTransportClient.StopListen();
            ReceiveEvents(tcpTransportClient, State.EventsHandler);
            listener.Stop();
            State.ListeningStatus = ListeningStatus.NotListening;
        }

        /// <summary>
        /// A rejected join always resets to NotJoined, so a later JoinRace call can try again;
        /// otherwise the race status is derived from the response.
        /// </summary>
        private void CheckJoinRaceState(TcpTransportClient tcpTransportClient)
        {
            State.JoinRaceResponse = tcpTransportClient.JoinRace(false);
            if (State.JoinRaceResponse.IsRejected)
            {
                State.JoinStatus = JoinStatus.NotJoined;
                return;
            }

            lock (joinStatusLock)
            {
                // A LeaveRace asked for while the query ran stands: the next pass sends it.
                if (State.JoinStatus != JoinStatus.Leaving)
                    State.JoinStatus = JoinStatus.Joined;
            }
            ProcessRaceStatus();
        }

        /// <summary>
        /// No race state or no own vessel means Waiting; an own vessel on the water means InRace,
        /// which stops the repeated join polling; otherwise Ready.
        /// </summary>
        private void ProcessRaceStatus()
        {
            if (State.JoinRaceResponse.State == null)
            {
                State.RaceStatus = RaceStatus.Waiting;
                return;
            }

            var selfVessel = State.JoinRaceResponse.State.Self;
            if (selfVessel == null)
            {
                State.RaceStatus = RaceStatus.Waiting;
                return;
            }

            State.RaceStatus = selfVessel.IsOnWater ? RaceStatus.InRace : RaceStatus.Ready;
        }
        
        /// <summary>
        /// Listening begins only when the server accepts and the UDP listener starts; any other
        /// outcome falls back to NotListening.
        /// </summary>
        private void StartListen(TcpTransportClient tcpTransportClient, int sessionId)
        {
            State.StartListenResponse = tcpTransportClient.StartListen(State.ListeningRaceId);
            if (State.StartListenResponse.IsSuccess)
            {
                var udpEndPoint = GetUdpEndPoint();
                if (listener.Start(udpEndPoint, sessionId, State.StartListenResponse.IsReadOnly))
                {
                    State.ListeningStatus = ListeningStatus.Listening;
                    return;
                }
            }
            State.ListeningStatus = ListeningStatus.NotListening;
        }

        /// <summary>
        /// Splits the server's UDP address as "host:port". A value without a colon or with more
        /// than one gives null, as does a non-numeric port or a host that does not resolve.
        /// </summary>
        private IPEndPoint GetUdpEndPoint()
        {
            var udpAddressParts = State.StartListenResponse.UdpAddress.Split(':');
            if (udpAddressParts.Length != 2)
            {
                return null;
            }

            var udpAddress = udpAddressParts[0];

            int udpPort;
            if (!int.TryParse(udpAddressParts[1], out udpPort))
            {
                return null;
            }

            try
            {
                return GetIpEndPoint(udpAddress, udpPort);
            }
            catch (SocketException)
            {
            }

            return null;
        }

        /// <summary>
        /// On the first connection it begins a new session, anonymously or with the saved token. On
        /// later connections it resumes the earlier session, and if the server refuses, it resets
        /// auth, join and event count and begins afresh through one recursive call, which cannot
        /// recurse further because it passes null.
        /// </summary>
        private BeginResponse BeginOrContinue(TcpTransportClient tcpTransportClient, BeginResponse beginResponse)
        {
            if (beginResponse == null)
            {
                if (State.AuthToken == null)
                {
                    beginResponse = tcpTransportClient.AnonimousBegin(State.ClientInfo);
                }
                else
                {
                    // The status stays SigninigIn while the token is being checked, so a SignIn
                    // request made during this call is ignored by its NotSignedIn check.
                    State.AuthStatus = AuthStatus.SigninigIn;
                    beginResponse = tcpTransportClient.Begin(State.AuthToken, State.ClientInfo);
                    State.Name = beginResponse.Name;
                    State.AuthStatus = beginResponse.IsAuthentificated ? AuthStatus.SignedIn : AuthStatus.NotSignedIn;
                }
            }
            else
            {
                // The event count is only meaningful while listening; otherwise zero is sent.
                var isListening = State.ListeningStatus == ListeningStatus.Listening;
                int nextEventNumber = 0;
                if (isListening)
                {
                    nextEventNumber = State.ReceivedEventsCount;
                }

                var continueResponse = tcpTransportClient.Continue(beginResponse.SessionId, isListening, nextEventNumber);
                if (continueResponse.RequiresReconnect)
                {
                    State.AuthStatus = AuthStatus.NotSignedIn;
                    State.JoinStatus = JoinStatus.NotJoined;
                    State.ReceivedEventsCount = 0;
                    return BeginOrContinue(tcpTransportClient, null);
                }

                State.ListeningStatus = continueResponse.RemainsListening ? ListeningStatus.Listening : ListeningStatus.NotListening;
                // The UDP listener is not carried over from the dropped connection, so it is
                // started again for the resumed session.
                if (State.ListeningStatus == ListeningStatus.Listening)
                {
                    StartListen(tcpTransportClient, beginResponse.SessionId);
                }
            }
            return beginResponse;
        }

        /// <summary>
        /// On success tcpTransportClient holds a connected client. It stays null when the server
        /// address resolves to no IPv4 endpoint or the protocol is rejected, and the caller then
        /// ends the thread.
        /// </summary>
        private void Connect()
        {
            logger.Trace("Trying to connect.");
            IPEndPoint endPoint;
            if (State.IsLocal)
            {
                endPoint = State.LocalAddress;
            }
            else
            {
                // Throws SocketException if DNS lookup fails, which the caller's handler logs
                // before the next attempt.
                endPoint = GetIpEndPoint(address, port);
                if (endPoint == null)
                {
                    disconnectReason = string.Format("server {0} is lost", address);

                    logger.Error("IP endpoint configuration is wrong. Terminating.");
                    return;
                }
            }

            logger.Trace("Connecting to {0}", endPoint);

            tcpTransportClient = new TcpTransportClient();

            if (tcpTransportClient.ConnectAndCheckProtocol(endPoint) == false)
            {
                disconnectReason = "Your version is out of date.\nPlease update it";

                logger.Warn("Server protocol version is not supported. Terminating.");
                // Flags the need to update for the UI and drops the LAN choice, so any later start
                // goes to the configured server.
                State.IsNeedUpdate = true;
                tcpTransportClient.Dispose();
                tcpTransportClient = null;
                State.IsLocal = false;
            }
        }

        #endregion

        /// <summary>
        /// While connecting it reports the target address; in any other state it returns the last
        /// stored failure text, which may be empty.
        /// </summary>
        public string DisconnectReason()
        {
            switch (State.NetworkStatus)
            {
                case NetworkStatus.Connecting:
                    return string.Format("Connecting to {0}...", address);
                default:
                    return disconnectReason;
            }
        }

        #region Start/Stop
        public void Begin(string token, ClientInfo clientInfo)
        {
            lock (threadCreationLock)
            {
                // Any running thread is stopped first, so the new session starts on a fresh thread
                // with the given token.
                End();
                State.AuthToken = token;
                State.ClientInfo = clientInfo;
                StartThread();
            }
        }

        public void AnonimousBegin(ClientInfo clientInfo)
        {
            lock (threadCreationLock)
            {
                End();
                State.ClientInfo = clientInfo;
                StartThread();
            }
        }

        /// <summary>
        /// Sets both events so the thread leaves its idle or event wait, then waits up to
        /// IdleTimeout. If the thread is still blocked in a socket call, disposing the client makes
        /// that call fail, and the join then waits without limit.
        /// </summary>
        public void End()
        {
            lock (threadCreationLock)
            {
                if (tcpConnectionThread != null)
                {
                    connectionEnd.Set();
                    commandReceived.Set();
                    if (tcpConnectionThread.Join(IdleTimeout) == false)
                    {
                        // Copied into a local because the connection thread may set the field to
                        // null at any moment.
                        var client = tcpTransportClient;

                        if (client != null)
                        {
                            client.Dispose();
                        }

                        tcpConnectionThread.Join();
                    }
                    tcpConnectionThread = null;
                }

                // Reset even when no thread was running, so the next thread does not see a stale
                // stop signal.
                connectionEnd.Reset();
            }
        }
        #endregion
        
        #region External Interface
        /// <summary>
        /// Acts only when Joined; the lock pairs with CheckJoinRaceState so this request is not
        /// lost in a concurrent status write.
        /// </summary>
        public void LeaveRace()
        {
            lock (joinStatusLock)
            {
                if (State.JoinStatus == JoinStatus.Joined)
                {
                    State.JoinStatus = JoinStatus.Leaving;
                    commandReceived.Set();
                }
            }
        }

        /// <summary>
        /// Each of these request methods acts only from one state and is otherwise a no-op; the
        /// actual network work happens on the connection thread after the signal.
        /// </summary>
        public void StopListen()
        {
            if (State.ListeningStatus == ListeningStatus.Listening)
            {
                State.ListeningStatus = ListeningStatus.StoppingToListen;
                commandReceived.Set();
            }
        }

        public void StartListen(int raceId, IGameEventsHandler eventsHandler)
        {
            if (State.ListeningStatus == ListeningStatus.NotListening)
            {
                State.ListeningRaceId = raceId;
                State.EventsHandler = eventsHandler;
                // The count restarts at zero so event numbering used by Continue matches the new
                // listening session.
                State.ReceivedEventsCount = 0;
                State.ListeningStatus = ListeningStatus.StartingToListen;
                commandReceived.Set();
            }
        }

        public void JoinRace()
        {
            if (State.JoinStatus == JoinStatus.NotJoined)
            {
                State.JoinStatus = JoinStatus.Joining;
                commandReceived.Set();
            }
        }

        /// <summary>
        /// The command is enqueued without signalling, so it runs when the connection thread next
        /// drains the queue at the start of a pass.
        /// </summary>
        public void ExecuteCommand<TRequest, TResponse>(TcpRequest requestId, TRequest request, Action<TResponse> actionOnResponse) where TResponse : class, new()
        {
            logger.Debug("ExecuteCommand: {0} {1}", requestId, request);

            var command = new Command<TRequest, TResponse>(requestId, request, actionOnResponse);
            commands.Enqueue(command);
        }

        /// <summary>
        /// Takes the first IPv4 address the host resolves to, or null when there is none or the
        /// host name is rejected as an argument; SocketException from the lookup reaches the
        /// caller.
        /// </summary>
        private static IPEndPoint GetIpEndPoint(string address, int port)
        {
            try
            {
                var ip = Dns.GetHostAddresses(address).FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
                if (ip != null)
                {
                    return new IPEndPoint(ip, port);
                }
            }
            catch (ArgumentOutOfRangeException)
            {
            }
            catch (ArgumentException)
            {
            }

            return null;
        }

        /// <summary>
        /// Uses its own short-lived connection to the configured server, separate from the session
        /// thread; returns an empty string on a rejected protocol or a socket, IO or timeout
        /// failure.
        /// </summary>
        public string DownloadSettings()
        {
            try
            {
                var endPoint = GetIpEndPoint(address, port);
                using (var client = new TcpTransportClient())
                {
                    if (client.ConnectAndCheckProtocol(endPoint))
                    {
                        return client.DownloadSettings();
                    }
                }
            }
            catch (SocketException)
            {
            }
            catch (System.IO.IOException)
            {
            }
            catch (TimeoutException)
            {
            }

            return string.Empty;
        }

        /// <summary>
        /// Like DownloadSettings, it uses a separate connection and silently does nothing on a
        /// rejected protocol or a socket, IO or timeout failure.
        /// </summary>
        public void UploadSettings(string settings)
        {
            try
            {
                var endPoint = GetIpEndPoint(address, port);
                using (var client = new TcpTransportClient())
                {
                    if (client.ConnectAndCheckProtocol(endPoint))
                    {
                        client.UploadSettings(settings);
                    }
                }
            }
            catch (SocketException)
            {
            }
            catch (System.IO.IOException)
            {
            }
            catch (TimeoutException)
            {
            }
        }

        public void SignIn(string email, string password)
        {
            logger.Debug("SignIn invoked");
            if (State.AuthStatus == AuthStatus.NotSignedIn)
            {
                State.Login = email;
                // Only the value from CalcPasswordHash is kept in State; the thread sends it on
                // its next not-listening pass.
                State.PasswordHash = TcpTransportClient.CalcPasswordHash(password);
                State.AuthStatus = AuthStatus.SigninigIn;
                commandReceived.Set();
            }
        }

        public void SignInLocaly(string nick)
        {
            if (State.AuthStatus == AuthStatus.NotSignedIn)
            {
                // The nick is sent as the name on a LAN sign-in, and the server's answer then
                // replaces it in State.Name.
                State.Name = nick;
                State.AuthStatus = AuthStatus.SigninigIn;
                commandReceived.Set();
            }
        }

        public void SignInThirdPartyServer(string thirdPartyServerType, string token)
        {
            if (State.AuthStatus == AuthStatus.NotSignedIn)
            {
                State.ThirdPartyServerType = thirdPartyServerType;
                State.ThirdPartyToken = token;
                State.AuthStatus = AuthStatus.SigninigInThirdParty;
                commandReceived.Set();
            }
        }

        public void SignOut()
        {
            if (State.AuthStatus == AuthStatus.SignedIn)
            {
                State.AuthStatus = AuthStatus.SigningOut;
                commandReceived.Set();
            }
        }

        public void SendChatMessage(string text)
        {
        }
        #endregion
        #region IDisposable
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Managed resources are released only when called from Dispose; End runs first so the
        /// thread stops before the events it waits on are disposed.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    End();

                    connectionEnd.Dispose();
                    commandReceived.Dispose();
                    listener.Dispose();
                    localSearch.Dispose();
                    if (resourcesChecker != null)
                    {
                        resourcesChecker.Dispose();
                    }
                }
            }
            disposed = true;
        }

        ~GameServerConnection()
        {
            Dispose(false);
        }
        #endregion
    }
}
