/*
 * Writes a track the way TrackReader expects it: one TrackHeader, then TrackFrame messages, all
 * through TcpProtocol into a memory stream. It then reads the stream back and compares header
 * fields, frame count, vessel positions and typed event data.
 */
using System.IO;
using JalroTo.GameEvents;
using JalroTo.Tracking;
using JalroTo.Transport;
using Xunit;

namespace JalroTo.Tests
{
    public class TrackReaderTests
    {
        [Fact]
        public void TrackReaderReadsTheHeaderThenEveryFrame()
        {
            var stream = new MemoryStream();
            var writer = new TcpProtocol(stream, 1024, TcpProtocol.Version);
            writer.WriteToStream(new TrackHeader
            {
                RaceName = "Test race",
                Settings = new Settings { HullDragFactor = 42 },
                WindSeed1 = 11,
                Marks = new[] { new MarkInfo { Name = "Start line", Type = (byte)Mark.enType.GATE, RuleRole = (byte)Mark.enRuleRole.START, SecondaryPositionX = 100 } },
                MarksIterations = new[] { 0 },
                Vessels = new[] { new TrackHeaderVessel { Name = "Ann", Info = new VesselInfo { Id = 1 } } },
                PrestartTime = 5,
                PrestartDuration = 30,
            });
            // The first frame has vessels and no events, the second has events and no vessels, so
            // each part is read on its own.
            writer.WriteToStream(new TrackFrame { Time = 5, Vessels = new[] { new VesselInfo { Id = 1, Velocity = 2, RawPosition = new float[] { 1, 0, 0, 1, 3, 4 } } } });
            writer.WriteToStream(new TrackFrame
            {
                Time = 5.5,
                Events = new[]
                {
                    new GameEvent(GameEventType.PenaltyImposed, new PenaltyImposedEventData { VesselId = 1, RuleId = "31", Duration = 45 }),
                    new GameEvent(GameEventType.VesselTimeOut, new VesselIdEventData { VesselId = 1 }),
                }
            });

            // Rewinds before reading; left at the end, the reader would find nothing to read.
            stream.Position = 0;
            TrackFile track = TrackReader.Read(stream);

            Assert.Equal("Test race", track.Header.RaceName);
            Assert.Equal(42, track.Header.Settings.HullDragFactor);
            Assert.Equal(11, track.Header.WindSeed1);
            Assert.Equal(Mark.enRuleRole.START, (Mark.enRuleRole)Assert.Single(track.Header.Marks).RuleRole);
            Assert.Equal("Ann", Assert.Single(track.Header.Vessels).Name);
            Assert.Equal(30, track.Header.PrestartDuration);
            // Two frames means the reader went on to the end of the stream rather than stopping
            // after the header.
            Assert.Equal(2, track.Frames.Length);
            Assert.Equal(new float[] { 1, 0, 0, 1, 3, 4 }, Assert.Single(track.Frames[0].Vessels).RawPosition);
            Assert.Equal(5.5, track.Frames[1].Time);
            // Each event's Data comes back as the class matching its type, which IsType checks
            // exactly rather than as a base class.
            Assert.Equal("31", Assert.IsType<PenaltyImposedEventData>(track.Frames[1].Events[0].Data).RuleId);
            Assert.Equal(GameEventType.VesselTimeOut, track.Frames[1].Events[1].Type);
            Assert.Equal(1, Assert.IsType<VesselIdEventData>(track.Frames[1].Events[1].Data).VesselId);
        }
    }
}
