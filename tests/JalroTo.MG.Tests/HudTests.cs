/*
 * Checks HUD pieces two ways. Plain tests feed the sail sounds and the pinch recognizer directly.
 * HudDrawTests draw into an off-screen target through the GameTest base and inspect the pixels it
 * returns. Render gives back a row-major colour array, so pixel (x, y) sits at index y * width +
 * x, which the wind test relies on.
 */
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
        /// <summary>
        /// One fixed time serves every frame: 1 s of total time with a 0.03 s step. The pinch test
        /// passes it unchanged to each Process call.
        /// </summary>
        static readonly GameTime Time = new GameTime(TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(0.03));

        [Fact]
        public void WinchEventsBeforeTheSoundsLoadAreIgnored()
        {
            // There are no asserts here. The test passes as long as neither winch call throws on
            // sounds built with null and never loaded.
            var sounds = new SailSounds(null);
            sounds.OnStartWinchMove(1, true);
            sounds.OnStopWinchMove(1);
        }

        [Fact]
        public void FinishedPinchReportsWhereTheFingersEnded()
        {
            // Three frames follow: both fingers go down 100 apart, both move to 200 apart, then
            // only finger 1 is left, which ends the pinch.
            var pinch = new PinchGestureRecognizer();
            pinch.Process(Time, new[] { new GestureInput(1, new Vector2(100, 200), TouchLocationState.Pressed), new GestureInput(2, new Vector2(200, 200), TouchLocationState.Pressed) });
            pinch.Process(Time, new[] { new GestureInput(1, new Vector2(50, 200), TouchLocationState.Moved), new GestureInput(2, new Vector2(250, 200), TouchLocationState.Moved) });

            var finished = (PinchEventArgs)pinch.Process(Time, new[] { new GestureInput(1, new Vector2(50, 200), TouchLocationState.Moved) }).TouchEventArgs;

            Assert.Equal(TouchState.Finished, finished.TouchState);
            Assert.Equal(new Vector2(250, 200), finished.Finger2);
            // Scale 2 is the spread going from 100 to 200. Finger2 keeps (250, 200), its last
            // position before it lifted.
            Assert.Equal(2f, finished.Scale);
        }
    }

    /// <summary>What the game screen draws, drawn into a render target (needs a display: xvfb-run).</summary>
    [Collection("Game")]
    public class HudDrawTests : GameTest
    {
        readonly GraphicsDevice device;

        public HudDrawTests()
        {
            device = game.GraphicsDevice;
        }

        [Fact]
        public void OnePenaltyIsShownInRed()
        {
            var world = new World(new Settings());
            var vessel = new Vessel(1, world.Settings, null);
            vessel.RaceState.Penalties.Add(new Penalty(0, "Rule 10", 45, 1));
            var hud = new HUDGraphics();
            hud.LoadContent(content, Platform.ScreenDensity.Mdpi);
            var batch = new SpriteBatch(device);

            var pixels = Render(800, 480, () =>
            {
                batch.Begin();
                hud.Draw(world, new GameTime(), vessel, "", false, Matrix.Identity, Matrix.Identity, device, batch);
                batch.End();
            });

            Assert.Contains(pixels, p => p.R > 200 && p.G < 60 && p.B < 60);
        }

        [Fact]
        public void WindSquaresDarkenTheSeaBeneathThem()
        {
            var wind = new WindGrid(new Settings());
            // The 16-unit cell with the weakest wind near the origin, where the squares are lightest.
            var cells = Enumerable.Range(-10, 21).SelectMany(i => Enumerable.Range(-10, 21).Select(j => new Vector2(i, j)));
            // The search covers 21 x 21 cells from -10 to 10 on each axis, each sampled at its
            // centre. For index (2, -1) the sample point is (40, -8) and the corner is (32, -16).
            var corner = 16 * cells.OrderBy(c => wind.GetWindAtPoint((c.X + 0.5f) * 16, (c.Y + 0.5f) * 16).Length()).First();
            var graphics = new WindGraphics();
            graphics.LoadContent(content, device);
            // Culling is off so the squares draw whichever way their triangles wind as seen from
            // this top-down camera.
            device.RasterizerState = RasterizerState.CullNone;

            // 64 world units on 64 pixels, centred on the cell's lower-left corner.
            var pixels = Render(64, 64, () => graphics.Draw(wind, 512,
                Matrix.CreateLookAt(new Vector3(corner, 100), new Vector3(corner, 0), Vector3.UnitY), Matrix.CreateOrthographic(64, 64, 1, 200), device));

            // 2.5 units right of and above the corner: inside the cell, clear of its arrow at the
            // centre. The sea texture is (40, 90, 140); a square multiplies it, so every channel is darker.
            var p = pixels[29 * 64 + 34];
            // The pixel's own text is the failure message, so a failing run shows which colour was
            // drawn.
            Assert.True(p.R < 40 && p.G < 90 && p.B < 140, p.ToString());
        }
    }
}
