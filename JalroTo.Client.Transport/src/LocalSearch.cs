using System;
using System.Net;
using System.Net.Sockets;
using JalroTo.Transport;

namespace JalroTo.Client.Transport
{
    /// <summary>
    /// Looks for a game server on the LAN: sends the search datagram to UDP port 8072 and takes
    /// the TCP endpoint from the answer. The datagram goes to the address in the environment
    /// variable JALROTO_LAN_SEARCH_ADDRESS, by default the broadcast address.
    /// </summary>
    public class LocalSearch : IDisposable
    {
        /// <summary>
        /// Environment variable with the address the search goes to.
        /// </summary>
        public const string AddressVariable = "JALROTO_LAN_SEARCH_ADDRESS";

        private const int AnswerTimeout = 100;

        private readonly int interval;
        private readonly UdpProtocol udpProtocol = new UdpProtocol();
        private readonly IPEndPoint searchEndPoint;
        private readonly UdpClient udpClient;
        private DateTime lastSearch = DateTime.MinValue;

        /// <summary>
        /// Searches at most once per intervalMs milliseconds.
        /// </summary>
        public LocalSearch(int intervalMs)
        {
            interval = intervalMs;
            var address = Environment.GetEnvironmentVariable(AddressVariable);
            searchEndPoint = new IPEndPoint(string.IsNullOrEmpty(address) ? IPAddress.Broadcast : IPAddress.Parse(address), UdpProtocol.LocalSearchPort);
            udpClient = new UdpClient(AddressFamily.InterNetwork);
            udpClient.EnableBroadcast = true;
        }

        /// <summary>
        /// The TCP endpoint of a LAN server, or null when none answered or the last search was
        /// less than an interval ago. Waits at most a tenth of a second.
        /// </summary>
        public IPEndPoint SearchLocalServer()
        {
            if ((DateTime.UtcNow - lastSearch).TotalMilliseconds < interval)
            {
                return null;
            }
            lastSearch = DateTime.UtcNow;
            try
            {
                var datagram = udpProtocol.GetBytes(new LocalSearchDatagram(), DateTime.UtcNow.Ticks);
                udpClient.Send(datagram, datagram.Length, searchEndPoint);
                var end = DateTime.UtcNow.AddMilliseconds(AnswerTimeout);
                int wait;
                while ((wait = (int)(end - DateTime.UtcNow).TotalMilliseconds) > 0)
                {
                    if (!udpClient.Client.Poll(wait * 1000, SelectMode.SelectRead))
                    {
                        break;
                    }
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    var answer = udpClient.Receive(ref from);
                    if (answer.Length > 0 && udpProtocol.GetDatagramType(answer) == UdpDatagram.LocalSearchAnswer)
                    {
                        var result = udpProtocol.GetLocalSearchAnswerDatagram(answer);
                        if (result != null)
                        {
                            return result.Address;
                        }
                    }
                }
            }
            catch (SocketException)
            {
            }
            return null;
        }

        public void Dispose()
        {
            udpClient.Dispose();
        }
    }
}
