// Stand-in for the game's server (stubs/GameServer): a plain game server on 127.0.0.1 for the game's
// GameServerConnection: accounts, lobby, races, watching, replays and resources.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;
using JalroTo;
using JalroTo.Transport;

namespace GameServer
{
	/// <summary>
	/// Listens on 127.0.0.1 (TCP for requests and race events, UDP for controls and World datagrams,
	/// HTTP for tracks and resources, and LAN search on UDP 8072 with --lan), and ticks every race
	/// 20 times a second. All state changes happen under one lock.
	/// </summary>
	public class Server : IDisposable
	{
		/// <summary>Game time of one race tick (seconds).</summary>
		public const float TickDuration = 0.05f;

		public readonly ServerOptions Options;
		private readonly object sync = new object();
		private readonly Accounts accounts = new Accounts();
		private readonly Dictionary<int, PlayerSession> sessions = new Dictionary<int, PlayerSession>();
		private readonly List<ServerRace> races = new List<ServerRace>();
		private readonly Guid eventGuid = Guid.NewGuid();
		private readonly Stopwatch clock = Stopwatch.StartNew();
		private readonly IPolars polars;
		private TcpListener tcpListener;
		private UdpWorldStream udp;
		private FileServer http;
		private LanResponder lan;
		private Thread tickThread;
		private volatile bool running;
		private int nextSessionId = 1000;
		private int nextRaceId = 1;

		/// <summary>The last string a client uploaded with UploadSettings.</summary>
		public string StoredSettings;

		public Server(ServerOptions options)
		{
			Options = options;
			polars = PolarsFile.Load(options.PolarsFile ?? PolarsFile.DefaultPath);
		}

		/// <summary>TCP port in use.</summary>
		public int Port { get { return ((IPEndPoint)tcpListener.LocalEndpoint).Port; } }
		/// <summary>UDP port of the world stream in use.</summary>
		public int UdpPort { get { return udp.Port; } }
		/// <summary>HTTP port in use.</summary>
		public int HttpPort { get { return http.Port; } }

		/// <summary>Seconds since the server started (World datagrams' ServerTime).</summary>
		public float ServerTime { get { return (float)clock.Elapsed.TotalSeconds; } }

		/// <summary>Opens the listeners, the first race and the race ticks.</summary>
		public void Start()
		{
			Directory.CreateDirectory(Options.TracksFolder);
			tcpListener = new TcpListener(IPAddress.Loopback, Options.Port);
			tcpListener.Start();
			udp = new UdpWorldStream(this, Options.UdpPort < 0 ? Port : Options.UdpPort);
			http = new FileServer(Options.HttpPort, Options.TracksFolder, Options.ResourcesFolder);
			if (Options.Lan) lan = new LanResponder(new IPEndPoint(IPAddress.Loopback, Port));
			lock (sync) OpenRace();
			running = true;
			new Thread(AcceptWork) { IsBackground = true, Name = "Accept" }.Start();
			tickThread = new Thread(TickWork) { IsBackground = true, Name = "Races" };
			tickThread.Start();
		}

		public void Dispose()
		{
			running = false;
			if (tcpListener != null) tcpListener.Stop();
			if (tickThread != null) tickThread.Join();
			lock (sync)
			{
				foreach (var s in sessions.Values.Where(s => s.Connection != null)) s.Connection.Close();
			}
			if (udp != null) udp.Dispose();
			if (http != null) http.Dispose();
			if (lan != null) lan.Dispose();
		}

		private void AcceptWork()
		{
			try
			{
				while (running) new ClientConnection(this, tcpListener.AcceptTcpClient()).Start();
			}
			catch (SocketException) { }
			catch (ObjectDisposedException) { }
		}

		private void TickWork()
		{
			double next = clock.Elapsed.TotalSeconds;
			while (running)
			{
				next += TickDuration;
				var wait = next - clock.Elapsed.TotalSeconds;
				if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));

				var listeners = new List<PlayerSession>();
				var datagrams = new Dictionary<ServerRace, WorldDatagram>();
				lock (sync)
				{
					foreach (var race in races.Where(r => !r.IsArchived).ToList())
					{
						race.Tick(TickDuration);
						if (race.IsArchived) Archived(race);
						if (!race.IsOpen) OpenRace();
						datagrams[race] = new WorldDatagram
						{
							GameEventsCount = race.Log.Count, GameTime = (float)race.World.WorldTime,
							ServerTime = ServerTime, Vessels = race.GetVesselInfos()
						};
					}
					listeners.AddRange(sessions.Values.Where(s => s.ListeningRace != null && s.Connection != null));
				}
				// Written outside the lock: a slow client holds up only its own connection.
				foreach (var s in listeners)
				{
					s.PushEvents();
					WorldDatagram datagram;
					var endPoint = s.UdpEndPoint;
					var race = s.ListeningRace;
					if (endPoint != null && race != null && datagrams.TryGetValue(race, out datagram))
						udp.Send(datagram, s.LastTimestamp, endPoint);
				}
			}
		}

		/// <summary>A race's results time is over: its players are free to join another.</summary>
		private void Archived(ServerRace race)
		{
			Console.WriteLine("{0} archived as {1}", race.Name, race.TrackName);
			foreach (var s in sessions.Values.Where(s => s.JoinedRace == race)) s.JoinedRace = null;
		}

		#region Sessions and accounts
		/// <summary>A new session, signed in when the token is known.</summary>
		public BeginResponse Begin(AnonimousBeginRequest request, string token, ClientConnection connection, out PlayerSession session)
		{
			lock (sync)
			{
				session = new PlayerSession(nextSessionId++) { Connection = connection };
				sessions[session.Id] = session;
				var account = accounts.FromToken(token);
				if (account != null)
				{
					session.Account = account;
					session.Token = token;
					session.Name = account.BoatName;
				}
				return new BeginResponse
				{
					SessionId = session.Id, Name = session.Name, IsAuthentificated = account != null,
					IsEmailConfirmed = account != null, ServerMessage = "JalroTo stand-in server", IsLocal = Options.Lan
				};
			}
		}

		/// <summary>Resumes a session on a new connection, or asks the client to begin again.</summary>
		public ContinueResponse Continue(ContinueRequest request, ClientConnection connection, out PlayerSession session)
		{
			lock (sync)
			{
				if (!sessions.TryGetValue(request.SessionId, out session))
					return new ContinueResponse { RequiresReconnect = true };
				if (session.Connection != null) session.Connection.Close();
				session.Connection = connection;
				bool remains = request.WasListening && session.ListeningRace != null && !session.ListeningRace.IsArchived;
				if (remains)
				{
					session.SentEvents = request.EventsCount;
					session.ResumePending = true;
				}
				else
				{
					session.ListeningRace = null;
				}
				return new ContinueResponse { RemainsListening = remains };
			}
		}

		/// <summary>A dropped connection keeps its session for Continue.</summary>
		public void Disconnected(PlayerSession session, ClientConnection connection)
		{
			lock (sync)
			{
				if (session != null && session.Connection == connection) session.Connection = null;
			}
		}

		/// <summary>The client ends its session: it leaves its race and stops listening.</summary>
		public void End(PlayerSession session)
		{
			if (session == null) return;
			lock (sync)
			{
				LeaveRace(session);
				session.ListeningRace = null;
				session.Connection = null;
				sessions.Remove(session.Id);
			}
		}

		/// <summary>Signs in with e-mail and password hash; an empty Token when they are wrong.</summary>
		public SignInResponse SignIn(PlayerSession session, SignInRequest request)
		{
			lock (sync)
			{
				Account account;
				string token = accounts.SignIn(request.Login, request.Password, out account);
				return SignedIn(session, account, token);
			}
		}

		/// <summary>A guest nick signs in only on a LAN server.</summary>
		public SignInResponse SignInLocaly(PlayerSession session, SignInLocalyRequest request)
		{
			lock (sync)
			{
				if (!Options.Lan || string.IsNullOrWhiteSpace(request.Nick)) return new SignInResponse();
				Account account;
				string token = accounts.SignInGuest(request.Nick, out account);
				return SignedIn(session, account, token);
			}
		}

		private SignInResponse SignedIn(PlayerSession session, Account account, string token)
		{
			if (token == null) return new SignInResponse { Name = session.Name };
			session.Account = account;
			session.Token = token;
			session.Name = account.BoatName;
			return new SignInResponse { Name = session.Name, IsEmailConfirmed = account.Email != null, Token = token };
		}

		/// <summary>Back to a guest; the token stops being valid.</summary>
		public void SignOut(PlayerSession session)
		{
			lock (sync)
			{
				accounts.SignOut(session.Token);
				session.Account = null;
				session.Token = null;
				session.Name = "Guest" + session.Id;
			}
		}

		/// <summary>Registers an account (the client signs in with it afterwards).</summary>
		public RegisterResponse Register(RegisterRequest request)
		{
			lock (sync) return new RegisterResponse { Error = accounts.Register(request) };
		}

		/// <summary>The signed-in player's profile (empty for a guest).</summary>
		public GetProfileResponse GetProfile(PlayerSession session)
		{
			lock (sync)
			{
				var a = session.Account;
				if (a == null) return new GetProfileResponse();
				return new GetProfileResponse
				{
					Email = a.Email, BoatName = a.BoatName, Nationality = a.Nationality, IsSubscribed = a.IsSubscribed,
					IsEmailConfirmed = a.Email != null, UserGuid = a.Guid, ChampionshipGuid = eventGuid
				};
			}
		}

		/// <summary>Changes the signed-in player's profile.</summary>
		public UpdateProfileResponse UpdateProfile(PlayerSession session, UpdateProfileRequest request)
		{
			lock (sync)
			{
				if (session.Account == null || session.Account.PasswordHash == null)
					return new UpdateProfileResponse { Error = UserProfileError.EmailAlreadyExists };
				var error = accounts.Update(session.Account, request);
				if (error == UserProfileError.NoError) session.Name = session.Account.BoatName;
				return new UpdateProfileResponse { Error = error };
			}
		}

		/// <summary>Changes the signed-in player's password when the old one matches.</summary>
		public ChangePasswordResponse ChangePassword(PlayerSession session, ChangePasswordRequest request)
		{
			lock (sync) return new ChangePasswordResponse { IsSuccess = accounts.ChangePassword(session.Account, request) };
		}
		#endregion

		#region Lobby and races
		/// <summary>The lobby: connected players, races with their states, the invitation.</summary>
		public InLobbyResponse InLobby(PlayerSession session)
		{
			lock (sync)
			{
				var players = sessions.Values.Where(s => s.Connection != null || s == session).OrderBy(s => s.Id).ToList();
				return new InLobbyResponse
				{
					IsAuthentificated = session.Account != null,
					EventGuid = eventGuid,
					EventDescription = "Races on the stand-in server",
					ServerMessages = new string[0],
					Players = players.Select(PlayerInfo).ToArray(),
					MyPlayerInfoIndex = players.IndexOf(session),
					Races = races.Select(r => new TransportRaceInfo
					{
						RaceId = r.Id, Name = r.Name, RaceState = r.LobbyState, StartTime = r.StartTime,
						DurationType = "Time", Duration = Options.RaceMaxDuration,
						Url = r.IsArchived && r.TrackName != null ? string.Format("127.0.0.1:{0}/tracks/{1}", HttpPort, r.TrackName) : null,
						Players = sessions.Values.Where(s => s.JoinedRace == r).Select(PlayerInfo).ToArray()
					}).ToArray(),
					InvitedToRace = session.InvitedToRace,
					InvitedToRaceMessage = session.InvitedToRaceMessage
				};
			}
		}

		private static TransportPlayerInfo PlayerInfo(PlayerSession s)
		{
			return new TransportPlayerInfo
			{
				Guid = s.Account != null ? s.Account.Guid : s.Guid, Name = s.Name, IsLatestVersion = true,
				IsInRace = s.JoinedRace != null, RaceState = s.JoinedRace != null ? s.JoinedRace.LobbyState : "",
				Flag = s.Account != null ? s.Account.Nationality : null
			};
		}

		/// <summary>
		/// Joins the race the player is invited to, else the race waiting for racers (a new one when
		/// none waits); a player already in a live race gets its state again.
		/// </summary>
		public JoinRaceStateResponse JoinRace(PlayerSession session, JoinRaceRequest request)
		{
			lock (sync)
			{
				var race = session.JoinedRace;
				if (race == null)
				{
					int? wanted = request.RaceId ?? session.InvitedToRace;
					race = races.FirstOrDefault(r => r.Id == wanted && r.IsOpen) ?? OpenRace();
					session.InvitedToRace = null;
					session.InvitedToRaceMessage = null;
					session.JoinedRace = race;
					session.VesselId = race.Join(session).Vessel.Id;
					Console.WriteLine("{0} joins {1}", session.Name, race.Name);
				}
				return new JoinRaceStateResponse
				{
					WaitingMessage = race.IsOpen ? "Waiting for racers" : race.Name + " is on",
					WaitingPlayersCount = race.PlayersCount,
					State = race.GetStateDto(session.VesselId)
				};
			}
		}

		/// <summary>The race waiting for racers; a new one when none waits.</summary>
		private ServerRace OpenRace()
		{
			var race = races.FirstOrDefault(r => r.IsOpen);
			if (race == null)
			{
				race = new ServerRace(nextRaceId++, Options, polars);
				races.Add(race);
			}
			return race;
		}

		/// <summary>The player leaves the race they joined.</summary>
		public void LeaveRace(PlayerSession session)
		{
			lock (sync)
			{
				if (session.JoinedRace == null) return;
				session.JoinedRace.Leave(session);
				session.JoinedRace = null;
				session.Controls = VesselControlState.Default;
			}
		}

		/// <summary>
		/// Watching a live race: read-only unless the player sails in it. Events then go from #0
		/// (or from where a continued session left off).
		/// </summary>
		public StartListenResponse StartListen(PlayerSession session, StartListenRequest request)
		{
			lock (sync)
			{
				var race = races.FirstOrDefault(r => r.Id == request.RaceId && !r.IsArchived);
				if (race == null) return new StartListenResponse();
				if (!(session.ResumePending && session.ListeningRace == race)) session.SentEvents = 0;
				session.ResumePending = false;
				session.ListeningRace = race;
				return new StartListenResponse
				{
					IsSuccess = true, IsReadOnly = session.JoinedRace != race,
					UdpAddress = "127.0.0.1:" + UdpPort,
					Marks = race.Marks, MarksIterations = race.MarksIterations,
					WindStartTime = race.WindStartTime, WindSeed1 = race.WindSeed1, WindSeed2 = race.WindSeed2,
					Settings = race.Settings
				};
			}
		}

		/// <summary>No more events or World datagrams for the session.</summary>
		public void StopListen(PlayerSession session)
		{
			lock (sync)
			{
				session.ListeningRace = null;
				session.ResumePending = false;
			}
		}

		/// <summary>A datagram from a client: where to send its World datagrams, and its controls.</summary>
		public void Datagram(int sessionId, IPEndPoint from, long timestamp, VesselControlState? controls)
		{
			lock (sync)
			{
				PlayerSession session;
				if (!sessions.TryGetValue(sessionId, out session)) return;
				session.UdpEndPoint = from;
				session.LastTimestamp = timestamp;
				if (controls.HasValue && session.JoinedRace != null) session.Controls = controls.Value;
			}
		}

		/// <summary>
		/// The console's invite command: the named player is invited to the race (by default the
		/// race waiting for racers). Returns what happened, for the console.
		/// </summary>
		public string Invite(string playerName, int? raceId)
		{
			lock (sync)
			{
				var session = sessions.Values.FirstOrDefault(s => string.Equals(s.Name, playerName, StringComparison.OrdinalIgnoreCase));
				if (session == null) return "No player " + playerName;
				var race = raceId.HasValue ? races.FirstOrDefault(r => r.Id == raceId && r.IsOpen) : OpenRace();
				if (race == null) return "No race " + raceId + " waiting for racers";
				session.InvitedToRace = race.Id;
				session.InvitedToRaceMessage = "You are invited to " + race.Name;
				return session.Name + " invited to " + race.Name;
			}
		}

		/// <summary>The player turns the invitation down.</summary>
		public void DenyInvitation(PlayerSession session, DenyInvitationRequest request)
		{
			lock (sync)
			{
				if (session.InvitedToRace == request.InvitedToRace)
				{
					Console.WriteLine("{0} denies the invitation to race {1}", session.Name, request.InvitedToRace);
					session.InvitedToRace = null;
					session.InvitedToRaceMessage = null;
				}
			}
		}

		/// <summary>Each named resource found in the resources folder, with its MD5 and HTTP address.</summary>
		public CheckResourcesResponse CheckResources(CheckResourcesRequest request)
		{
			var found = new List<DownloadableResource>();
			foreach (var name in request.Names ?? new string[0])
			{
				string file = http.ResourceFile(name);
				if (file == null) continue;
				using (var md5 = MD5.Create())
				{
					found.Add(new DownloadableResource
					{
						Name = name, Hash = md5.ComputeHash(File.ReadAllBytes(file)),
						Uri = string.Format("http://127.0.0.1:{0}/resources/{1}", HttpPort, file.EndsWith(".xnb") && !name.EndsWith(".xnb") ? name + ".xnb" : name)
					});
				}
			}
			return new CheckResourcesResponse { Resources = found.ToArray() };
		}
		#endregion
	}
}
