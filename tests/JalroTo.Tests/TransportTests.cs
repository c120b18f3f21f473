/*
 * Round-trips the wire formats. On TCP, a request type, a request, a response and two game events
 * are written to one stream and read back in the same order after a rewind. On UDP, each datagram
 * is turned into bytes and parsed back, with the byte counts checked.
 */
using System.IO;
using System.Net;
using JalroTo.GameEvents;
using JalroTo.Transport;
using Xunit;

namespace JalroTo.Tests
{
    public class TransportTests
    {
        [Fact]
        public void TcpProtocolRequestsResponsesAndEventsRoundTrip()
        {
            var stream = new MemoryStream();
            // A buffer smaller than the messages takes the long-message path.
            var tcp = new TcpProtocol(stream, 16, TcpProtocol.Version);
            tcp.WriteRequestTypeToStream(TcpRequest.SignIn);
            tcp.WriteToStream(new SignInRequest { Login = "ann", Password = new byte[] { 1, 2, 255 } });
            // A 300-character name is far past the 16-byte buffer, and only its length is checked
            // on the way back.
            tcp.WriteToStream(new BeginResponse { SessionId = 7, Name = new string('x', 300), IsAuthentificated = true });
            // Written with type 200 and only base GameEventData, as an event the reader will not
            // recognise.
            tcp.WriteToStream((GameEventType)200, new GameEventData { GameTime = 1 });
            tcp.WriteToStream(GameEventType.PenaltyImposed, new PenaltyImposedEventData { VesselId = 3, RuleId = "10", Duration = 45, GameTime = 12.5 });

            stream.Position = 0;
            Assert.Equal(TcpRequest.SignIn, tcp.ReadRequestTypeFromStream());
            var request = tcp.ReadFromStream<SignInRequest>();
            Assert.Equal("ann", request.Login);
            Assert.Equal(new byte[] { 1, 2, 255 }, request.Password);
            var response = tcp.ReadFromStream<BeginResponse>();
            Assert.Equal(7, response.SessionId);
            Assert.Equal(300, response.Name.Length);
            Assert.True(response.IsAuthentificated);
            // An event the reader does not know is skipped whole.
            Assert.Equal((GameEventType)200, tcp.ReadGameEventFromStream());
            // ReadUnknownPacket must consume that event's whole body, or the next type read would
            // land inside it.
            tcp.ReadUnknownPacket();
            Assert.Equal(GameEventType.PenaltyImposed, tcp.ReadGameEventFromStream());
            var penalty = tcp.ReadFromStream<PenaltyImposedEventData>();
            Assert.Equal(3, penalty.VesselId);
            Assert.Equal("10", penalty.RuleId);
            Assert.Equal(12.5, penalty.GameTime);
            // With every message read, one more event read hits the end of the stream and throws.
            Assert.Throws<EndOfStreamException>(() => tcp.ReadGameEventFromStream());
            Assert.Equal(1, tcp.UdpTransportVersion);
        }

        [Fact]
        public void UdpProtocolDatagramsRoundTrip()
        {
            var udp = new UdpProtocol();
            // The timestamp 123 is carried in the datagram, and GetTimestamp reads it back. The
            // control state must compare equal after the round trip.
            byte[] bytes = udp.GetBytes(new ControlsDatagram { SessionId = 5, ControlState = new VesselControlState(-0.5f, true, false, true) }, 123L);
            Assert.Equal(18, bytes.Length);
            Assert.Equal(UdpDatagram.Controls, udp.GetDatagramType(bytes));
            Assert.Equal(123L, udp.GetTimestamp(bytes));
            var controls = udp.GetControlsDatagram(bytes);
            Assert.Equal(5, controls.SessionId);
            Assert.Equal(new VesselControlState(-0.5f, true, false, true), controls.ControlState);

            Assert.Equal(9, udp.GetPingDatagram(udp.GetBytes(new PingDatagram { SessionId = 9 }, 1)).SessionId);

            var vessel = new VesselInfo { Id = 4, ControlState = new VesselControlState(0.25f, false, true, false), Velocity = 2.5f, AngleToWind = -0.7f, RawPosition = new float[] { 0, 1, -1, 0, 10, 20 } };
            bytes = udp.GetBytes(new WorldDatagram { GameEventsCount = 3, GameTime = 12.5f, ServerTime = 13, Vessels = new[] { vessel, vessel } }, 77, 1);
            // Size grows by 55 bytes per vessel: two vessels give 9 + 14 + 110 = 133 bytes.
            Assert.Equal(9 + 14 + 2 * 55, bytes.Length);
            var world = udp.GetWorldDatagram(bytes);
            Assert.Equal(3, world.GameEventsCount);
            Assert.Equal(12.5f, world.GameTime);
            Assert.Equal(13f, world.ServerTime);
            Assert.Equal(2, world.Vessels.Length);
            // Checking the second vessel confirms the repeated vessel part is read at the right
            // offset, not just the first entry.
            Assert.Equal(4, world.Vessels[1].Id);
            Assert.Equal(vessel.ControlState, world.Vessels[1].ControlState);
            Assert.Equal(-0.7f, world.Vessels[1].AngleToWind);
            Assert.Equal(vessel.RawPosition, world.Vessels[1].RawPosition);

            bytes = udp.GetBytes(new LocalSearchDatagram(), 1);
            Assert.Equal(14, bytes.Length);
            Assert.NotNull(udp.GetLocalSearchDatagram(bytes));
            // Overwriting byte 9 of the 14 makes the parser reject the datagram and return null
            // instead of throwing.
            bytes[9] = 9;
            Assert.Null(udp.GetLocalSearchDatagram(bytes));
            var address = new IPEndPoint(IPAddress.Loopback, 8071);
            // IPEndPoint compares by address and port, so the loopback endpoint on port 8071 must
            // come back equal.
            Assert.Equal(address, udp.GetLocalSearchAnswerDatagram(udp.GetBytes(new LocalSearchAnswerDatagram { Address = address }, 1)).Address);
        }
    }
}
