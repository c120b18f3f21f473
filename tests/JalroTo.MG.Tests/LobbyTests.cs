using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using JalroTo.MG.Hud;
using JalroTo.MG.Hud.Elements;
using JalroTo.MG.Hud.Gestures;
using JalroTo.MG.Platform;
using JalroTo.MG.Screens;
using Xunit;

namespace JalroTo.MG.Tests
{
    /// <summary>
    /// The lobby's table over the whole 1280x720 screen at density 1.5, with the built fonts.
    /// Needs a display (xvfb-run).
    /// </summary>
    [Collection("Game")]
    public class LobbyTests : IDisposable
    {
        static readonly HudRenderInfo Info = new HudRenderInfo { WidthPixels = 1280, HeightPixels = 720, ScreenDensity = ScreenDensity.Hdpi };
        static readonly GameTime Time = new GameTime(TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(0.03));

        readonly Game game = new Game();
        readonly ContentManagerWithCache content;
        readonly LobbyTable table;

        public LobbyTests()
        {
            ((IGraphicsDeviceManager)new GraphicsDeviceManager(game)).CreateDevice();
            content = new ContentManagerWithCache(game.Services, "Content", null);
            table = new LobbyTable(game.GraphicsDevice, Info, content) { Width = Info.WidthDip, Height = Info.HeightDip };
        }

        public void Dispose()
        {
            content.Unload();
            game.Dispose();
        }

        // Rows start below the header and its padding of an eighth of its height above and below;
        // a row is as tall as the header without its quarter.
        float FirstRowTop { get { return table.TableHeaderHeight * 1.25f; } }
        float RowHeight { get { return table.TableHeaderHeight / 1.25f; } }

        [Fact]
        public void TapOnTheLowerPartOfARowPicksThatRow()
        {
            table.Columns = new float[] { 1, 1 };
            table.Header = new[] { "Name", "Players" };
            table.Rows = new[,] { { "Race 1", "1" }, { "Race 2", "2" }, { "Race 3", "3" } };
            int row = -1;
            table.TapCell += (s, e) => row = e.TapRow;

            table.ProcessTap(new TapEventArgs(Time, 0, new Vector2(300, FirstRowTop + RowHeight - 2)));

            Assert.Equal(0, row);
        }

        [Fact]
        public void RightAlignedTextKeepsItsPaddingInsideTheColumn()
        {
            table.Columns = new float[] { 1 };
            table.Header = new[] { "Wins" };
            table.Rows = new[,] { { "WWWW" } };
            table.Aligns[0] = 1;

            var pixels = new Color[Info.WidthPixels * Info.HeightPixels];
            using (var target = new RenderTarget2D(game.GraphicsDevice, Info.WidthPixels, Info.HeightPixels))
            {
                game.GraphicsDevice.SetRenderTarget(target);
                game.GraphicsDevice.Clear(Color.Black);
                table.Draw(new DrawElementContext { GraphicsDevice = game.GraphicsDevice });
                game.GraphicsDevice.SetRenderTarget(null);
                target.GetData(pixels);
            }

            // The rightmost bright (text) pixel of the row; the row's divider line is dim.
            int right = -1;
            for (int y = (int)FirstRowTop; y < FirstRowTop + RowHeight; y++)
                for (int x = 0; x < Info.WidthPixels; x++)
                    if (pixels[y * Info.WidthPixels + x].R > 200)
                        right = Math.Max(right, x);

            // The text ends a third of the font height (a row) before the column's right edge.
            Assert.InRange(right, Info.WidthPixels / 2, Info.WidthPixels - RowHeight / 6);
        }
    }
}
