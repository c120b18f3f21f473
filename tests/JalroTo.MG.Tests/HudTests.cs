using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using JalroTo.MG.Hud.Gestures;
using JalroTo.MG.Hud.Gestures.Recognize;
using JalroTo.MG.Render;
using JalroTo.MG.Sounds;
using Xunit;

namespace JalroTo.MG.Tests
{
    public class HudTests
    {
        static readonly GameTime Time = new GameTime(TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(0.03));

        [Fact]
        public void WinchEventsBeforeTheSoundsLoadAreIgnored()
        {
            var sounds = new SailSounds(null);
            sounds.OnStartWinchMove(1, true);
            sounds.OnStopWinchMove(1);
        }

        [Fact]
        public void FinishedPinchReportsWhereTheFingersEnded()
        {
            var pinch = new PinchGestureRecognizer();
            pinch.Process(Time, new[] { new GestureInput(1, new Vector2(100, 200), TouchLocationState.Pressed), new GestureInput(2, new Vector2(200, 200), TouchLocationState.Pressed) });
            pinch.Process(Time, new[] { new GestureInput(1, new Vector2(50, 200), TouchLocationState.Moved), new GestureInput(2, new Vector2(250, 200), TouchLocationState.Moved) });

            var finished = (PinchEventArgs)pinch.Process(Time, new[] { new GestureInput(1, new Vector2(50, 200), TouchLocationState.Moved) }).TouchEventArgs;

            Assert.Equal(TouchState.Finished, finished.TouchState);
            Assert.Equal(new Vector2(250, 200), finished.Finger2);
            Assert.Equal(2f, finished.Scale);
        }
    }
}
