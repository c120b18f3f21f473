/*
 * Drives a MultiplayerMode built on an unopened GameServerConnection with null as Init's first
 * argument. It checks that a RaceEnded event passed to OnEventReceived leaves the world's race
 * Ended after one Update step.
 */
using JalroTo.Client.Logic;
using JalroTo.Client.Transport;
using JalroTo.GameEvents;
using JalroTo.Transport;
using Xunit;

namespace JalroTo.Client.Tests
{
    public class MultiplayerModeTests
    {
        [Fact]
        public void RaceEndedFromTheServerEndsTheRaceWithoutASoundHandler()
        {
            using (var connection = new GameServerConnection(null, "127.0.0.1:8071"))
            {
                // Default settings and empty mark arrays are put on the connection's state before
                // the mode is made from it.
                connection.State.StartListenResponse = new StartListenResponse
                {
                    Settings = new Settings(), Marks = new MarkInfo[0], MarksIterations = new int[0],
                };
                var mode = new MultiplayerMode(connection);
                mode.Init(null, new Hooks(), Hooks.Polars());
                mode.ContentLoaded();

                mode.OnEventReceived(GameEventType.RaceEnded, new GameEventData { GameTime = 1 });
                mode.Update(1 / 30.0);
                Assert.Equal(RaceState.Ended, mode.World.World.RaceState);
            }
        }
    }
}
