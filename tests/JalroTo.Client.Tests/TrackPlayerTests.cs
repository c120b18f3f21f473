/*
 * Writes a track file and plays it through TrackPlayer, checking boat 1's position against its
 * known straight-line course. The file is a BinaryWriter stream of JSON strings: a header with
 * marks, settings and the boat's start, then one frame per tenth of a second. The player loads the
 * file in the background, so Load polls GameLoadingState before any test steps time forward, steps
 * it back, or plays a file that has no frames.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using JalroTo.Client.Logic;
using JalroTo.Tracking;
using Newtonsoft.Json;
using Xunit;

namespace JalroTo.Client.Tests
{
    public class TrackPlayerTests
    {
        /// <summary>Boat 1 sailing north at 2 m/s from y = -50.</summary>
        static VesselInfo At(double time)
        {
            // The sixth RawPosition value is the northward coordinate that the tests compare with
            // Position.M42; at time 3 it is -50 + 6 = -44.
            return new VesselInfo { Id = 1, Velocity = 2, RawPosition = new float[] { 1, 0, 0, 1, 0, (float)(-50 + 2 * time) } };
        }

        /// <summary>A track of an up-and-down course with boat 1 on it and a frame each tenth of a second.</summary>
        static string WriteTrack(int frames)
        {
            List<Mark> marks;
            List<int> order;
            Distance.GenerateDistance_upNdown(out marks, out order);
            var header = new TrackHeader
            {
                RaceName = "Track", Settings = new Settings(), WindSeed1 = 1, WindSeed2 = 2, PrestartDuration = 60,
                Marks = marks.Select(m => new MarkInfo
                {
                    Name = m.Name, Type = (byte)m.Type, RuleRole = (byte)m.RuleRole, LeftDistanceMark = m.LeftDistanceMark,
                    ZoneRadius = m.ZoneRadius, PositionX = m.Position.X, PositionY = m.Position.Y,
                    SecondaryPositionX = m.PositionSecondary.X, SecondaryPositionY = m.PositionSecondary.Y
                }).ToArray(),
                MarksIterations = order.ToArray(),
                Vessels = new[] { new TrackHeaderVessel { Name = "A", Info = At(0) } },
            };
            var file = Path.GetTempFileName();
            using (var writer = new BinaryWriter(File.Create(file)))
            {
                // BinaryWriter.Write(string) writes a length prefix before each JSON text, which
                // keeps the header and the frames apart.
                writer.Write(JsonConvert.SerializeObject(header));
                // Frames start at i = 1, which is 0.1 s; the header's vessel info gives the
                // position at time 0.
                for (int i = 1; i <= frames; i++)
                {
                    writer.Write(JsonConvert.SerializeObject(new TrackFrame { Time = i / 10.0, Vessels = new[] { At(i / 10.0) } }));
                }
            }
            return file;
        }

        static TrackPlayer Load(string file)
        {
            var hooks = new Hooks();
            var player = new TrackPlayer(file);
            player.Init(hooks, hooks, Hooks.Polars());
            // Waits up to 200 × 25 ms = 5 s for loading to succeed.
            for (int i = 0; i < 200 && !player.GameLoadingState.Successed; i++)
            {
                Thread.Sleep(25);
            }
            Assert.True(player.GameLoadingState.Successed);
            return player;
        }

        [Fact]
        public void PlaysATrackFileForwardAndBack()
        {
            var file = WriteTrack(60);
            var player = Load(file);
            Assert.Equal("Track", player.RaceName);

            // 90 steps of 1/30 s reach about 3 s, inside the 6 s of frames.
            for (int i = 0; i < 90; i++)
            {
                player.Update(1 / 30.0);
            }
            var world = player.World.World;
            Assert.InRange(world.WorldTime, 2.85, 3.01);
            Assert.Equal(-50 + 2 * world.WorldTime, world.GetVessel(1).Position.M42, 2);

            // Back to the latest snapshot at or before 1.5 s (the first one while the rest are still being parsed).
            player.Update(-1.5);
            world = player.World.World;
            Assert.InRange(world.WorldTime, 0, 1.6);
            Assert.Equal(-50 + 2 * world.WorldTime, world.GetVessel(1).Position.M42, 2);
            File.Delete(file);
        }

        [Fact]
        public void LoadsATrackFileWithoutFramesAtItsStart()
        {
            var file = WriteTrack(0);
            var player = Load(file);
            // With no frames, the boat must still be at the header's starting y of -50.
            player.Update(1 / 30.0);
            Assert.Equal(-50, player.World.World.GetVessel(1).Position.M42, 2);
            File.Delete(file);
        }
    }
}
