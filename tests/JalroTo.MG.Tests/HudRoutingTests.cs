/*
 * Checks how a HUD tree routes touches given in screen pixels from the top-left. A tap reaches
 * only the element under the point, or the root when the point falls in a gap. A drag stays with
 * the button it began on, and that button clicks once when the drag ends, even if the finger has
 * moved onto another button.
 */
using System;
using Microsoft.Xna.Framework;
using JalroTo.MG.Hud;
using JalroTo.MG.Hud.Elements;
using JalroTo.MG.Hud.Gestures;
using JalroTo.MG.Hud.HudElements;
using JalroTo.MG.Platform;
using Xunit;

namespace JalroTo.MG.Tests
{
    public class HudRoutingTests
    {
        // 1280x720 pixels at density 1.5: the HUD is 853x480 dips, Y up from the bottom.
        static readonly HudRenderInfo Info = new HudRenderInfo { WidthPixels = 1280, HeightPixels = 720, ScreenDensity = ScreenDensity.Hdpi };
        static readonly GameTime Time = new GameTime(TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(0.03));

        // A panel at (100, 50) dips scaled by 2 holds two 40x20 buttons side by side, at X 0 and 50
        // of its own units: on screen the left one spans pixels 150..270, the right one 300..420,
        // both rows 585..645 from the top.
        static (GroupElement root, SpriteButtonElement left, SpriteButtonElement right) BuildHud()
        {
            // The root covers the whole HUD, so every point on the screen lands inside it.
            var root = new GroupElement(Info) { Name = "root", Width = Info.WidthDip, Height = Info.HeightDip };
            var panel = new GroupElement(Info) { Name = "panel", X = 100, Y = 50, VectorScale = 2, Width = 180, Height = 40 };
            var left = new SpriteButtonElement(Info, null, new Rectangle(0, 0, 40, 20), Rectangle.Empty, Rectangle.Empty) { Name = "left", Width = 40, Height = 20 };
            var right = new SpriteButtonElement(Info, null, new Rectangle(0, 0, 40, 20), Rectangle.Empty, Rectangle.Empty) { Name = "right", X = 50, Width = 40, Height = 20 };
            root.AddChild(panel);
            panel.AddChild(left);
            panel.AddChild(right);
            return (root, left, right);
        }

        [Fact]
        public void TapGoesToTheChildUnderThePointOnly()
        {
            var (root, left, right) = BuildHud();
            string tapped = null;
            left.Tap += (s, e) => { tapped = "left"; e.IsProcessed = true; };
            right.Tap += (s, e) => { tapped = "right"; e.IsProcessed = true; };
            root.Tap += (s, e) => { tapped = "root"; e.IsProcessed = true; };

            // (360, 615) is dip x 240 and dip y 70 from the bottom, which is panel point ((240 -
            // 100) / 2, (70 - 50) / 2) = (70, 10), inside the right button's 50..90 by 0..20; the
            // final value shows the root did not overwrite right.
            Assert.True(root.ProcessTap(new TapEventArgs(Time, 0, new Vector2(360, 615))));
            Assert.Equal("right", tapped);

            // x 285 falls in the 270..300 pixel gap between the buttons, so the tap goes to the
            // root.
            root.ProcessTap(new TapEventArgs(Time, 0, new Vector2(285, 615)));
            Assert.Equal("root", tapped);
        }

        [Fact]
        public void DragStaysWithTheChildItStartedOn()
        {
            var (root, left, right) = BuildHud();
            var drags = new DragGesturesProcessHelper();
            int leftClicks = 0, rightClicks = 0;
            left.Click += (s, e) => leftClicks++;
            right.Click += (s, e) => rightClicks++;

            // Touch 7 starts at (200, 600), over the left button, which becomes pressed at once.
            drags.ProcessDragGesture(root, new DragEventArgs(Time, 7, TouchState.Start, new Vector2(200, 600), new Vector2(200, 600)));
            Assert.True(left.IsPressed);
            drags.ProcessDragGesture(root, new DragEventArgs(Time, 7, TouchState.InProgress, new Vector2(200, 600), new Vector2(360, 615)));
            // The drag finishes over the right button, yet the asserts below require one click on
            // left, none on right, and neither button left pressed.
            drags.ProcessDragGesture(root, new DragEventArgs(Time, 7, TouchState.Finished, new Vector2(200, 600), new Vector2(360, 615)));

            Assert.Equal(1, leftClicks);
            Assert.Equal(0, rightClicks);
            Assert.False(left.IsPressed);
            Assert.False(right.IsPressed);
        }
    }
}
