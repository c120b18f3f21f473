/*
 * Runs a whole training race in a SinglePlayerMode, giving the player's boat an Autopilot's
 * controls at each 1/30 s step. It checks that results arrive with the player's boat finished, at
 * the position reported to ShowResults, and as the only entry labelled "Me".
 */
using System.Linq;
using JalroTo.Client.Logic;
using Xunit;

namespace JalroTo.Client.Tests
{
    public class SinglePlayerModeTests
    {
        [Fact]
        public void TrainingRaceRunsFromPrestartToResults()
        {
            var settings = new WorldSettings();
            settings.Reset();
            var hooks = new Hooks();
            var mode = new SinglePlayerMode(settings);
            Assert.True(mode.Init(hooks, hooks, Hooks.Polars()));
            mode.ContentLoaded();
            Assert.Equal(RaceState.Prestarted, mode.World.World.RaceState);

            // The test's helm steers the player's boat through the mode's controls.
            var helm = new Autopilot { Vessel = mode.World.GetVessel(mode.PlayerVesselId).Vessel };
            const double dt = 1 / 30.0;
            // At most 36,000 steps, which is 1200 s of race time at 30 steps a second; the loop
            // stops as soon as ShowResults has stored results.
            for (int i = 0; i < 30 * 1200 && hooks.Results == null; i++)
            {
                mode.SetControls(helm.Update(dt, mode.World.World));
                mode.Update(dt);
            }

            Assert.NotNull(hooks.Results);
            Assert.Equal(settings.MinRacersCount + 1, mode.World.VesselCount);
            var mine = hooks.Results.Keys.Single(r => r.IsValid && r.vesselId == mode.PlayerVesselId);
            Assert.Equal(EndRaceReason.FINISH, mine.reason);
            Assert.Equal((int)mine.position, hooks.MyPosition);
            // Exactly one result is labelled "Me", and it is the player's.
            Assert.Equal(new[] { mine }, hooks.Results.Where(r => r.Value == "Me").Select(r => r.Key));
        }
    }
}
