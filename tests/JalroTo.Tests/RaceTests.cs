/*
 * Runs the world, race and wind step by step, as single-player does, through Step. The tests cover
 * a boat sailing on its own, a computer-sailed race to results, a false start and a port-starboard
 * collision. Tests that pass no pilots leave each boat on its set course.
 */
using System.Collections.Generic;
using System.Linq;
using JalroTo.GameEvents;
using Microsoft.Xna.Framework;
using Xunit;

namespace JalroTo.Tests
{
    public class RaceTests
    {
        /// <summary>
        /// Seconds per step: 20 steps make 1 s, and 20000 steps make 1000 s of game time.
        /// </summary>
        const float Dt = 0.05f;

        /// <summary>One step as the single-player mode runs it.</summary>
        static void Step(World world, Race race, WindGrid wind, IEnumerable<IAutopilot> pilots)
        {
            // Pilots set controls before race.Update and the world move, so this step sails with
            // them.
            foreach (var p in pilots)
                p.Vessel.SetControls(p.Update(Dt, world));
            race.Update();
            // The wind is advanced to the end-of-step time before world.Update moves the boats
            // through it. Tracks and wind shadows come after, from the new positions.
            wind.UpdateToTime(world.WorldTime + Dt);
            world.Update(Dt, wind);
            world.UpdateTracks(Dt);
            world.UpdateWindShadows(Dt, wind);
        }

        static Vessel AddVessel(World world, ushort id, Vector3 position, float course)
        {
            var v = new Vessel(id, world.Settings, J80Polar.Create());
            world.AddVessel(v, position, course);
            return v;
        }

        [Fact]
        public void BoatSailsWithoutAWorld()
        {
            var settings = new Settings();
            var wind = new WindGrid(settings);
            var boat = new Vessel(1, settings, J80Polar.Create());
            // The boat sails for 1 s (20 steps) with a null world. Starting from velocity 3, it
            // must end more than 2 units along X.
            boat.Velocity = 3;
            for (int i = 0; i < 20; i++)
                boat.Update(Dt, wind, null);
            Assert.True(boat.Position.Translation.X > 2);
        }

        [Fact]
        public void ComputerBoatsRaceFromPrestartToResults()
        {
            var world = new World(new Settings());
            var wind = new WindGrid(world.Settings);
            wind.Init(0, 1, 2);
            var log = new EventsLog();
            var race = new Race(world, wind, 900, 5, log);
            List<Mark> marks;
            List<int> order;
            Distance.GenerateDistance_upNdown(out marks, out order, 1, 100, 200, 40, 50, 16, 1);
            world.AddMarks(marks.ToArray(), order.ToArray());
            var pilots = new List<IAutopilot>();
            for (ushort id = 1; id <= 4; id++)
                pilots.Add(new Autopilot() { Vessel = AddVessel(world, id, world.GenerateInitialPos(), 90) });
            world.PrestartRace(30, false);

            // The 20000-step cap ends the loop if the race never ends, and the next assert then
            // fails.
            for (int step = 0; step < 20000 && world.RaceState != RaceState.Ended; step++)
                Step(world, race, wind, pilots);

            Assert.Equal(RaceState.Ended, world.RaceState);
            var results = world.GetRaceResults();
            Assert.All(results, r => Assert.Equal(EndRaceReason.FINISH, r.reason));
            // Results come in finishing order with positions 1 to 4. Each pair of neighbours must
            // also have non-decreasing race times.
            Assert.Equal(new uint[] { 1, 2, 3, 4 }, results.Select(r => r.position));
            Assert.True(results.Zip(results.Skip(1), (a, b) => a.raceTime <= b.raceTime).All(ok => ok));
            // Every boat rounded every mark, start to finish, in order.
            var events = log.Take(0);
            foreach (var p in pilots)
                Assert.Equal(new short[] { 0, 1, 2, 3 }, events.Where(e => e.Type == GameEventType.MarkValidated)
                    .Select(e => (MarkValidatedEventData)e.Data).Where(d => d.VesselId == p.Vessel.Id).Select(d => d.MarkId));
            Assert.Equal(GameEventType.RaceEnded, events.Last().Type);
        }

        [Fact]
        public void BoatOverTheLineAtTheStartMustReturnBeforeItStarts()
        {
            var world = new World(new Settings());
            var wind = new WindGrid(world.Settings);
            var race = new Race(world, wind, 900, 5);
            List<Mark> marks;
            List<int> order;
            Distance.GenerateDistance_upNdown(out marks, out order, 1, 100, 200, 40, 50, 16, 1);
            world.AddMarks(marks.ToArray(), order.ToArray());
            // Both sail close-hauled on starboard tack, one below the line and one already over it.
            var onTime = AddVessel(world, 1, new Vector3(70, -5, 0), -45);
            var early = AddVessel(world, 2, new Vector3(90, 5, 0), -45);
            var none = new IAutopilot[0];
            // Steps run until the world leaves Prestarted, so both boats are checked at the moment
            // of the start.
            world.PrestartRace(1, false);
            while (world.RaceState == RaceState.Prestarted)
                Step(world, race, wind, none);

            Assert.True(Race.IsFalseStart(early, world));
            Assert.False(Race.IsFalseStart(onTime, world));
            // After 20 more seconds, the on-time boat has passed mark 0 and heads for 1, while the
            // early one still owes mark 0.
            for (int i = 0; i < 400; i++)
                Step(world, race, wind, none);
            Assert.Equal(1, onTime.RaceState.NextMark);
            Assert.Equal(0, early.RaceState.NextMark);

            // Back below the line, then across it: now it has started.
            early.Position.Translation = new Vector3(90, -10, 0);
            // PositionPrevious is set to the same spot, so the boat looks as if it had already
            // been there on the step before.
            early.PositionPrevious = early.Position;
            for (int i = 0; i < 200; i++)
                Step(world, race, wind, none);
            Assert.Equal(1, early.RaceState.NextMark);
        }

        [Fact]
        public void PortTackBoatThatHitsAStarboardBoatIsPenalisedAndRecoversByCircling()
        {
            var world = new World(new Settings());
            var wind = new WindGrid(world.Settings);
            var log = new EventsLog();
            var race = new Race(world, wind, 900, 5, log);
            // The port-tack boat's bow hits the starboard-tack boat amidships.
            var port = AddVessel(world, 1, new Vector3(0, 0, 0), 60);
            var starboard = AddVessel(world, 2, new Vector3(2.7f, 1.6f, 0), -60);
            port.Velocity = starboard.Velocity = 3;
            world.PrestartRace(0, false);
            world.Update(Dt, wind);
            race.Update();
            var recover = new AutopilotRecover(false);
            var pilots = new List<IAutopilot> { recover };
            recover.Vessel = port;
            for (int i = 0; i < 10; i++)
                Step(world, race, wind, pilots);

            // Assert.Single fails on zero or on two penalties, so the contact must be penalised
            // exactly once.
            Assert.Equal("10", Assert.Single(port.RaceState.Penalties).Rule);
            Assert.False(starboard.RaceState.IsPenalted);
            Assert.True(recover.IsOn());

            // Up to 1200 steps (60 s) are allowed, and the loop leaves early as soon as the
            // recover pilot switches off. The log must then hold exactly one PenaltyRescinded for
            // the port boat.
            for (int i = 0; i < 1200 && recover.IsOn(); i++)
                Step(world, race, wind, pilots);
            Assert.False(recover.IsOn());
            var rescinded = log.Take(0).Where(e => e.Type == GameEventType.PenaltyRescinded).Select(e => (PenaltyRescinedEventData)e.Data);
            Assert.Equal("10", Assert.Single(rescinded, d => d.VesselId == port.Id).RuleId);
        }
    }
}
