/*
 * Runs the client's own online code against a GameServer Server in the same process. Each test
 * starts a server through Harness with two bots and sub-second race timings, connects over
 * loopback, and pumps every connection with Harness.WaitFor so that answers and events are
 * dispatched as on the game thread. The tests cover entering the lobby anonymously, the account
 * commands, a whole race from the join through the results to a replay of the archived track, and
 * finding a server by LAN search. Each test disposes its server and connections, and the assembly
 * runs tests one at a time.
 */
using System;
using System.Linq;
using JalroTo;
using JalroTo.Client.Logic;
using JalroTo.Client.Transport;
using JalroTo.GameEvents;
using JalroTo.Transport;
using Microsoft.Xna.Framework;
using Xunit;

namespace GameServer.Tests
{
	/// <summary>
	/// The game's online jobs through GameServerConnection, MultiplayerMode and TrackPlayer against
	/// the stand-in.
	/// </summary>
	public class OnlinePlayTests
	{
		[Fact]
		public void AnonymousBeginReachesTheLobby()
		{
			using (var server = Harness.StartServer())
			using (var c = Harness.Connect(server))
			{
				// An anonymous begin is enough to get a lobby answer; a fresh server already lists
				// a race that waits for racers.
				Harness.WaitFor(() => c.State.InLobbyResponse != null, c);
				Assert.Equal(NetworkStatus.Connected, c.State.NetworkStatus);
				Assert.Equal(AuthStatus.NotSignedIn, c.State.AuthStatus);
				Assert.Contains(c.State.InLobbyResponse.Races, r => r.RaceState == "waiting");
			}
		}

		[Fact]
		public void AccountsRegisterSignInResumeAndChange()
		{
			using (var server = Harness.StartServer())
			using (var c = Harness.Connect(server))
			{
				Harness.WaitFor(() => c.State.NetworkStatus == NetworkStatus.Connected, c);
				var register = new RegisterRequest { Email = "ann@example.org", PasswordHash = TcpTransportClient.CalcPasswordHash("secret"), BoatName = "Ann" };
				// Registering the same e-mail twice shows the server checks for duplicates: the
				// first call succeeds and the second answers EmailAlreadyExists.
				Assert.Equal(UserProfileError.NoError, Harness.Execute<RegisterRequest, RegisterResponse>(c, TcpRequest.Register, register).Error);
				Assert.Equal(UserProfileError.EmailAlreadyExists, Harness.Execute<RegisterRequest, RegisterResponse>(c, TcpRequest.Register, register).Error);

				c.SignIn("ann@example.org", "wrong");
				// Waiting until AuthStatus leaves SigninigIn, rather than for a given status, lets
				// the same wait serve both a failed and a successful sign-in.
				Harness.WaitFor(() => c.State.AuthStatus != AuthStatus.SigninigIn, c);
				Assert.Equal(AuthStatus.NotSignedIn, c.State.AuthStatus);

				c.SignIn("ann@example.org", "secret");
				Harness.WaitFor(() => c.State.AuthStatus != AuthStatus.SigninigIn, c);
				Assert.Equal(AuthStatus.SignedIn, c.State.AuthStatus);
				Assert.False(string.IsNullOrEmpty(c.State.AuthToken));

				// A second connection that begins with the token gets signed in without a password
				// and takes the boat name given at registration as its name.
				using (var resumed = Harness.Connect(server, c.State.AuthToken))
				{
					Harness.WaitFor(() => resumed.State.NetworkStatus == NetworkStatus.Connected, resumed);
					Assert.Equal(AuthStatus.SignedIn, resumed.State.AuthStatus);
					Assert.Equal("Ann", resumed.State.Name);
				}

				var change = new ChangePasswordRequest { OldPasswordHash = TcpTransportClient.CalcPasswordHash("secret"), NewPasswordHash = TcpTransportClient.CalcPasswordHash("better") };
				Assert.True(Harness.Execute<ChangePasswordRequest, ChangePasswordResponse>(c, TcpRequest.ChangePassword, change).IsSuccess);
				// Sending the same change again fails, because the old hash no longer matches the
				// stored password.
				Assert.False(Harness.Execute<ChangePasswordRequest, ChangePasswordResponse>(c, TcpRequest.ChangePassword, change).IsSuccess);

				var update = new UpdateProfileRequest { Email = "ann@example.org", BoatName = "Ann II", Nationality = "NZ" };
				Assert.Equal(UserProfileError.NoError, Harness.Execute<UpdateProfileRequest, UpdateProfileResponse>(c, TcpRequest.UpdateProfile, update).Error);
				// Reading the profile back after the update checks that the server kept the new
				// boat name.
				Assert.Equal("Ann II", Harness.Execute<GetProfileRequest, GetProfileResponse>(c, TcpRequest.GetProfile, new GetProfileRequest()).BoatName);
			}
		}

		[Fact]
		public void JoinedRaceIsSailedWatchedLeftAndReplayed()
		{
			using (var server = Harness.StartServer())
			using (var racer = Harness.Connect(server))
			using (var watcher = Harness.Connect(server))
			{
				Harness.WaitFor(() => racer.State.NetworkStatus == NetworkStatus.Connected, racer);
				Harness.WaitFor(() => watcher.State.InLobbyResponse != null, watcher);
				// The race id is taken from the lobby before the join, so the next lines can check
				// that the join went to that waiting race.
				int raceId = watcher.State.InLobbyResponse.Races.Single(r => r.RaceState == "waiting").RaceId;
				racer.JoinRace();
				Harness.WaitFor(() => racer.State.RaceStatus == RaceStatus.InRace, racer);
				Assert.Equal(JoinStatus.Joined, racer.State.JoinStatus);
				Assert.Equal(raceId, racer.State.JoinRaceResponse.State.RaceId);

				var game = new FakeGame();
				var mode = new MultiplayerMode(racer);
				game.Mode = mode;
				mode.Init(game, game, Harness.Polars);
				racer.StartListen(raceId, game);
				Harness.WaitFor(() => racer.State.ListeningStatus == ListeningStatus.Listening, racer);
				// The racer has a boat in the race, so its listen is not read-only; the watcher's
				// below is read-only because it never joined.
				Assert.False(racer.State.StartListenResponse.IsReadOnly);
				mode.ContentLoaded();
				mode.SetControls(VesselControlState.Default);

				var watcherGame = new FakeGame();
				var watching = new MultiplayerMode(watcher);
				watcherGame.Mode = watching;
				watching.Init(watcherGame, watcherGame, Harness.Polars);
				// The watcher starts listening only once the lobby reports the race out of the
				// waiting state.
				Harness.WaitFor(() => watcher.State.InLobbyResponse.Races.Single(r => r.RaceId == raceId).RaceState == "race", watcher);
				watcher.StartListen(raceId, watcherGame);
				Harness.WaitFor(() => watcher.State.ListeningStatus == ListeningStatus.Listening, watcher);
				Assert.True(watcher.State.StartListenResponse.IsReadOnly);
				watching.ContentLoaded();

				// Both modes are passed so that each of them is updated every frame while the
				// racer's connection is dispatched.
				Harness.WaitFor(() => mode.World.World.RaceState == RaceState.Started, racer, mode, watching);
				// The boats are numbered from 1: the client reads id 0 as "no boat of mine".
				Assert.Null(watching.World.GetVessel(watching.PlayerVesselId));
				// Bots are added when the race is built, before any player joins, so vessel 1 is
				// the first bot, driven by the Autopilot.
				var bot = mode.World.World.GetVessel(1);
				var from = bot.Position.Translation;
				Harness.WaitFor(() => (bot.Position.Translation - from).Length() > 1, racer, mode, watching);
				var sent = racer.State.WorldState.Vessels.Single(v => v.Id == 1).RawPosition;
				Assert.True(racer.State.WorldStateRecs > 10);
				// Elements 4 and 5 of RawPosition are the M41 and M42 translation of the sent
				// matrix; the client's boat must lie within 3 units of the last position the
				// server sent.
				Assert.True((bot.Position.Translation - new Vector3(sent[4], sent[5], 0)).Length() < 3);
				Harness.WaitFor(() => mode.World.World.RaceState == RaceState.Ended && watching.World.World.RaceState == RaceState.Ended, racer, mode, watching);

				var events = game.Events.ToArray();
				// Three boats: the two bots and the joined player.
				Assert.Equal(3, mode.World.VesselCount);
				// The server logs RacerAdded for the bots at construction and for the player in
				// Join before WaitingForRacers, so these are the first three events.
				Assert.All(events.Take(3), e => Assert.Equal(GameEventType.RacerAdded, e));
				Assert.Equal(new[] { GameEventType.WaitingForRacers, GameEventType.RacePrestarted, GameEventType.RaceStarted },
					events.Where(e => e == GameEventType.WaitingForRacers || e == GameEventType.RacePrestarted || e == GameEventType.RaceStarted));
				Assert.Equal(GameEventType.RaceEnded, events.Last());
				// Exactly three UpdateResults events, as many as there are boats.
				Assert.Equal(3, events.Count(e => e == GameEventType.UpdateResults));
				// The watcher must have received the same events in the same order as the racer.
				Assert.Equal(events, watcherGame.Events.ToArray());
				Assert.All(mode.World.World.GetRaceResults(), r => Assert.True(r.IsValid));

				// The race has ended by now, so on the server the leave goes to UserAbandonRace
				// rather than removing the boat.
				racer.LeaveRace();
				Harness.WaitFor(() => racer.State.JoinStatus == JoinStatus.NotJoined, racer);
				racer.StopListen();
				Harness.WaitFor(() => racer.State.ListeningStatus == ListeningStatus.NotListening, racer);

				// The race is archived once ResultsDuration has passed after its end; the lobby
				// then reports it as "archive" with the track's Url.
				Harness.WaitFor(() => racer.State.InLobbyResponse != null && racer.State.InLobbyResponse.Races.Any(r => r.RaceId == raceId && r.RaceState == "archive"), racer);
				var archived = racer.State.InLobbyResponse.Races.First(r => r.RaceId == raceId);
				var replay = new TrackPlayer(TrackPlayer.SailTrackScheme + "://" + archived.Url);
				replay.Init(game, game, Harness.Polars);
				// The racer's connection is passed only so that WaitFor has something to dispatch
				// while the track loads.
				Harness.WaitFor(() => replay.GameLoadingState.Successed, racer);
				var start = replay.World.World.WorldTime;
				// Passing replay as a mode updates it each frame; its world time must move more
				// than one second past where it started.
				Harness.WaitFor(() => replay.World.World.WorldTime > start + 1, racer, replay);
				Assert.Equal(3, replay.World.VesselCount);
				Assert.Null(replay.World.GetVessel(replay.PlayerVesselId));
			}
		}

		[Fact]
		public void LanSearchFindsTheServerAndAGuestSignsIn()
		{
			// The configured server address leads nowhere: only the LAN search can find the stand-in.
			using (var server = Harness.StartServer(lan: true))
			using (var c = new GameServerConnection(null, "127.0.0.1:1"))
			{
				c.AnonimousBegin(ClientInfo.Empty);
				Harness.WaitFor(() => c.State.NetworkStatus == NetworkStatus.Connected, c);
				// The connection reached the server through the LAN search, so it reports itself
				// as local.
				Assert.True(c.State.IsLocal);
				// On a local server a guest signs in by name alone, without an account.
				c.SignInLocaly("Skipper");
				Harness.WaitFor(() => c.State.AuthStatus == AuthStatus.SignedIn, c);
				Assert.Equal("Skipper", c.State.Name);
			}
		}
	}
}
