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
    }
}
