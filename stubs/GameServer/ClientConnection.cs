// Stand-in for the game's server (stubs/GameServer): one TCP connection speaking JalroTo.Transport's TcpProtocol
// (handshake byte, TcpRequest byte + JSON request, one JSON response, pushed race events).
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using JalroTo.GameEvents;
using JalroTo.Transport;

namespace GameServer
{
	/// <summary>
	/// Reads requests on its own thread and answers each that returns something with exactly one
	/// JSON message; End, LeaveRace, StopListen and SignOut get none. Race events are written
	/// between messages under the same write lock.
	/// </summary>
	public class ClientConnection
	{
		private readonly Server server;
		private readonly TcpClient tcp;
		private readonly object writeLock = new object();
		private TcpProtocol protocol;
		private PlayerSession session;

		public ClientConnection(Server server, TcpClient tcp)
		{
			this.server = server;
			this.tcp = tcp;
		}

		/// <summary>Serves the connection on its own thread.</summary>
		public void Start()
		{
			new Thread(Run) { IsBackground = true, Name = "Client" }.Start();
		}

		/// <summary>Drops the connection (a session stays for Continue).</summary>
		public void Close()
		{
			tcp.Close();
		}

		private void Run()
		{
			try
			{
				tcp.NoDelay = true;
				var stream = tcp.GetStream();
				int version = stream.ReadByte();
				bool accepted = version == TcpProtocol.Version;
				stream.WriteByte((byte)(accepted ? 1 : 0));
				if (!accepted) return;
				protocol = new TcpProtocol(stream, 64 * 1024, version);
				while (Handle(protocol.ReadRequestTypeFromStream())) { }
			}
			catch (IOException) { }
			catch (ObjectDisposedException) { }
			catch (SocketException) { }
			catch (Newtonsoft.Json.JsonException) { }
			finally
			{
				server.Disconnected(session, this);
				tcp.Close();
			}
		}

		private T Read<T>()
		{
			return protocol.ReadFromStream<T>();
		}

		private void Answer<T>(T response)
		{
			lock (writeLock) protocol.WriteToStream(response);
		}

		/// <summary>Handles one request; false ends the connection.</summary>
		private bool Handle(TcpRequest request)
		{
			switch (request)
			{
				case TcpRequest.Begin:
					Answer(server.Begin(Read<AnonimousBeginRequest>(), null, this, out session));
					return true;
				case TcpRequest.BeginWithToken:
					var withToken = Read<BeginWithTokenRequest>();
					Answer(server.Begin(withToken, withToken.Token, this, out session));
					return true;
				case TcpRequest.Continue:
					Answer(server.Continue(Read<ContinueRequest>(), this, out session));
					return true;
				case TcpRequest.End:
					Read<object>();
					server.End(session);
					session = null;
					return false;
				case TcpRequest.DownloadSettings:
					// The settings requests come on a short connection of their own, with no session.
					Read<object>();
					Answer(server.StoredSettings ?? "");
					return true;
				case TcpRequest.UploadSettings:
					server.StoredSettings = Read<string>();
					return true;
			}

			if (session == null)
			{
				// Every other request needs a session begun on this connection.
				Read<object>();
				return false;
			}

			switch (request)
			{
				case TcpRequest.SignIn:
					Answer(server.SignIn(session, Read<SignInRequest>()));
					break;
				case TcpRequest.SignInLocaly:
					Answer(server.SignInLocaly(session, Read<SignInLocalyRequest>()));
					break;
				case TcpRequest.SignInWithThirdParty:
					Read<SignInWithThirdPartyRequest>();
					Answer(new SignInResponse());
					break;
				case TcpRequest.SignOut:
					Read<object>();
					server.SignOut(session);
					break;
				case TcpRequest.Register:
					Answer(server.Register(Read<RegisterRequest>()));
					break;
				case TcpRequest.GetProfile:
					Read<GetProfileRequest>();
					Answer(server.GetProfile(session));
					break;
				case TcpRequest.UpdateProfile:
					Answer(server.UpdateProfile(session, Read<UpdateProfileRequest>()));
					break;
				case TcpRequest.ChangePassword:
					Answer(server.ChangePassword(session, Read<ChangePasswordRequest>()));
					break;
				case TcpRequest.InLobby:
					Read<InLobbyRequest>();
					Answer(server.InLobby(session));
					break;
				case TcpRequest.JoinRace:
					Answer(server.JoinRace(session, Read<JoinRaceRequest>()));
					break;
				case TcpRequest.LeaveRace:
					Read<object>();
					server.LeaveRace(session);
					break;
				case TcpRequest.DenyRaceInvitation:
					server.DenyInvitation(session, Read<DenyInvitationRequest>());
					Answer(new DenyInvitationResponse());
					break;
				case TcpRequest.StartListen:
					var startListen = Read<StartListenRequest>();
					lock (writeLock)
					{
						// The answer goes out before the first event: the session is marked as
						// listening only once it is written.
						protocol.WriteToStream(server.StartListen(session, startListen));
					}
					session.PushEvents();
					break;
				case TcpRequest.StopListen:
					Read<object>();
					server.StopListen(session);
					break;
				case TcpRequest.CheckResources:
					Answer(server.CheckResources(Read<CheckResourcesRequest>()));
					break;
				default:
					// A request this stand-in does not serve: its message is read and dropped.
					protocol.ReadUnknownPacket();
					break;
			}
			return true;
		}

		/// <summary>
		/// Writes the events of the session's watched race from SentEvents on; a failed write
		/// closes the connection.
		/// </summary>
		public void PushEvents(PlayerSession s)
		{
			lock (writeLock)
			{
				var race = s.ListeningRace;
				if (race == null || s.ResumePending || protocol == null) return;
				try
				{
					foreach (GameEvent e in race.Log.Take(s.SentEvents))
					{
						protocol.WriteToStream<GameEventData>(e.Type, e.Data);
						s.SentEvents++;
					}
				}
				catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException || ex is SocketException)
				{
					tcp.Close();
				}
			}
		}
	}
}
