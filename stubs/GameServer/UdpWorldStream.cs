// Stand-in for the game's server (stubs/GameServer): the UDP side, JalroTo.Transport's UdpProtocol (Controls and
// Ping in, World datagrams out; LAN search answers).
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using JalroTo;
using JalroTo.Transport;

namespace GameServer
{
	/// <summary>
	/// Receives Controls (racers) and Ping (watchers) datagrams and sends World datagrams back to
	/// the endpoint they came from, echoing the client's last timestamp.
	/// </summary>
	public class UdpWorldStream : IDisposable
	{
		private readonly Server server;
		private readonly UdpClient udp;
		private readonly UdpProtocol protocol = new UdpProtocol();

		public UdpWorldStream(Server server, int port)
		{
			this.server = server;
			udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
			new Thread(ReceiveWork) { IsBackground = true, Name = "UDP" }.Start();
		}

		/// <summary>UDP port in use.</summary>
		public int Port { get { return ((IPEndPoint)udp.Client.LocalEndPoint).Port; } }

		/// <summary>One World datagram (UDP version 1) to a client.</summary>
		public void Send(WorldDatagram datagram, long timestamp, IPEndPoint to)
		{
			var bytes = protocol.GetBytes(datagram, timestamp, 1);
			try { udp.Send(bytes, bytes.Length, to); }
			catch (SocketException) { }
			catch (ObjectDisposedException) { }
		}

		/// <summary>
		/// Hands each datagram that arrives, with its sender, to handle, until the socket is closed.
		/// </summary>
		internal static void ReceiveEach(UdpClient udp, Action<byte[], IPEndPoint> handle)
		{
			var from = new IPEndPoint(IPAddress.Any, 0);
			while (true)
			{
				byte[] d;
				try { d = udp.Receive(ref from); }
				catch (SocketException) { continue; }
				catch (ObjectDisposedException) { return; }
				handle(d, from);
			}
		}

		private void ReceiveWork()
		{
			ReceiveEach(udp, (d, from) =>
			{
				try
				{
					switch (protocol.GetDatagramType(d))
					{
						case UdpDatagram.Controls:
							var controls = protocol.GetControlsDatagram(d);
							server.Datagram(controls.SessionId, from, protocol.GetTimestamp(d), controls.ControlState);
							break;
						case UdpDatagram.Ping:
							server.Datagram(protocol.GetPingDatagram(d).SessionId, from, protocol.GetTimestamp(d), null);
							break;
					}
				}
				catch (Exception ex) when (ex is ArgumentException || ex is System.IO.EndOfStreamException || ex is IndexOutOfRangeException)
				{
					// A short or broken datagram is dropped.
				}
			});
		}

		public void Dispose()
		{
			udp.Close();
		}
	}

	/// <summary>
	/// Answers LAN search datagrams on UDP 8072 (127.0.0.1) with the server's TCP endpoint; started
	/// only with --lan.
	/// </summary>
	public class LanResponder : IDisposable
	{
		private readonly UdpClient udp;
		private readonly UdpProtocol protocol = new UdpProtocol();
		private readonly IPEndPoint tcpEndPoint;

		public LanResponder(IPEndPoint tcpEndPoint)
		{
			this.tcpEndPoint = tcpEndPoint;
			udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, UdpProtocol.LocalSearchPort));
			new Thread(ReceiveWork) { IsBackground = true, Name = "LAN" }.Start();
		}

		private void ReceiveWork()
		{
			UdpWorldStream.ReceiveEach(udp, (d, from) =>
			{
				if (d.Length == 0 || protocol.GetDatagramType(d) != UdpDatagram.LocalSearch || protocol.GetLocalSearchDatagram(d) == null)
					return;
				var answer = protocol.GetBytes(new LocalSearchAnswerDatagram { Address = tcpEndPoint }, protocol.GetTimestamp(d));
				try { udp.Send(answer, answer.Length, from); }
				catch (SocketException) { }
			});
		}

		public void Dispose()
		{
			udp.Close();
		}
	}
}
