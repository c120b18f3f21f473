using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using JalroTo.Logging;
using JalroTo.Transport;

namespace JalroTo.Client.Transport
{
    /// <summary>
    /// UDP side of listening to a race. Several times a second it sends the player's controls (a
    /// ping when read-only or before the first controls) to the server, and it stores each world
    /// state the server sends back. The server echoes this client's last timestamp in its world
    /// states, which gives the transport delay.
    /// </summary>
    public class Listener : IDisposable
    {
        private const int SendInterval = 50;

        private readonly ILogger logger = LogManager.GetLogger("Listener");
        private readonly ConnectionState state;
        private readonly UdpProtocol udpProtocol = new UdpProtocol();
        private readonly object startLock = new object();

        private UdpClient udpClient;
        private Thread thread;
        private volatile bool stopping;

        /// <summary>Writes what it receives into state.</summary>
        public Listener(ConnectionState state)
        {
            this.state = state;
        }

        /// <summary>
        /// Starts the exchange with the server's UDP endpoint. Returns false when there is none.
        /// </summary>
        public bool Start(IPEndPoint server, int sessionId, bool isReadOnly)
        {
            if (server == null)
            {
                return false;
            }
            lock (startLock)
            {
                Stop();
                stopping = false;
                var client = new UdpClient(server.AddressFamily);
                udpClient = client;
                thread = new Thread(() => Work(client, server, sessionId, isReadOnly));
                thread.IsBackground = true;
                thread.Name = "Listener";
                thread.Start();
            }
            return true;
        }

        /// <summary>Stops the exchange; does nothing when not started.</summary>
        public void Stop()
        {
            lock (startLock)
            {
                if (thread == null)
                {
                    return;
                }
                stopping = true;
                thread.Join();
                thread = null;
                udpClient.Dispose();
                udpClient = null;
                state.WorldState = null;
            }
        }

        private void Work(UdpClient client, IPEndPoint server, int sessionId, bool isReadOnly)
        {
            while (!stopping)
            {
                try
                {
                    var datagram = GetDatagram(sessionId, isReadOnly);
                    client.Send(datagram, datagram.Length, server);

                    var sendTime = DateTime.UtcNow.AddMilliseconds(SendInterval);
                    int wait;
                    while (!stopping && (wait = (int)(sendTime - DateTime.UtcNow).TotalMilliseconds) > 0)
                    {
                        if (client.Client.Poll(wait * 1000, SelectMode.SelectRead))
                        {
                            var from = new IPEndPoint(IPAddress.Any, 0);
                            Receive(client.Receive(ref from));
                        }
                    }
                }
                catch (SocketException ex)
                {
                    // e.g. ICMP port unreachable while the server is away: try again later.
                    logger.Debug("UDP error {0}", ex.SocketErrorCode);
                    Thread.Sleep(SendInterval);
                }
                catch (System.IO.IOException ex)
                {
                    logger.WarnException("Bad datagram", ex);
                }
            }
        }

        private byte[] GetDatagram(int sessionId, bool isReadOnly)
        {
            var timestamp = DateTime.UtcNow.Ticks;
            var controls = state.ControlState;
            if (isReadOnly || !controls.HasValue)
            {
                return udpProtocol.GetBytes(new PingDatagram { SessionId = sessionId }, timestamp);
            }
            return udpProtocol.GetBytes(new ControlsDatagram { SessionId = sessionId, ControlState = controls.Value }, timestamp);
        }

        private void Receive(byte[] datagram)
        {
            if (datagram.Length < UdpProtocol.MandatoryDatagramBytesCount || udpProtocol.GetDatagramType(datagram) != UdpDatagram.World)
            {
                return;
            }
            var world = udpProtocol.GetWorldDatagram(datagram);
            var echoed = udpProtocol.GetTimestamp(datagram);
            if (echoed > 0)
            {
                state.TransportDelay = TimeSpan.FromTicks(DateTime.UtcNow.Ticks - echoed).TotalSeconds / 2;
            }
            state.WorldState = world;
            state.WorldStateRecs++;
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
