// Stand-in for the game's server (stubs/GameServer): one player's session, which outlives a dropped
// TCP connection so the client can Continue it.
using System;
using System.Net;
using JalroTo;
using JalroTo.Transport;

namespace GameServer
{
	/// <summary>
	/// Who the player is, which race they joined or watch, how many of its events they have, and
	/// where their UDP datagrams come from. Fields change under the server lock.
	/// </summary>
	public class PlayerSession
	{
		public readonly int Id;
		public readonly Guid Guid = Guid.NewGuid();
		public string Name;
		public Account Account;
		public string Token;
		public ClientConnection Connection;

		public ServerRace JoinedRace;
		public ushort VesselId;
		public VesselControlState Controls;

		public ServerRace ListeningRace;
		/// <summary>Events of ListeningRace already written to the client.</summary>
		public int SentEvents;
		/// <summary>Set by Continue: events resume from SentEvents once the client re-sends StartListen.</summary>
		public bool ResumePending;

		public IPEndPoint UdpEndPoint;
		/// <summary>Timestamp of the client's last datagram, echoed in World datagrams.</summary>
		public long LastTimestamp;

		public int? InvitedToRace;
		public string InvitedToRaceMessage;

		public PlayerSession(int id)
		{
			Id = id;
			Name = "Guest" + id;
		}

		/// <summary>
		/// Writes the events of the watched race that the client does not have yet, in log order.
		/// </summary>
		public void PushEvents()
		{
			var connection = Connection;
			if (connection != null) connection.PushEvents(this);
		}
	}
}
