using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace JalroTo.MG.Tests
{
    /// <summary>
    /// A Game with its graphics device and the built content, loaded as the game loads it (ContentManagerWithCache).
    /// Needs a display (xvfb-run); classes that open a Game share the "Game" collection.
    /// </summary>
    public abstract class GameTest : IDisposable
    {
        protected readonly Game game = new Game();
        protected readonly ContentManagerWithCache content;

        protected GameTest()
        {
            ((IGraphicsDeviceManager)new GraphicsDeviceManager(game)).CreateDevice();
            content = new ContentManagerWithCache(game.Services, "Content", null);
        }

        public void Dispose()
        {
            content.Unload();
            game.Dispose();
        }

        /// <summary>The pixels that draw leaves on a black render target of that size.</summary>
        protected Color[] Render(int width, int height, Action draw)
        {
            using (var target = new RenderTarget2D(game.GraphicsDevice, width, height, false, SurfaceFormat.Color, DepthFormat.Depth24))
            {
                game.GraphicsDevice.SetRenderTarget(target);
                game.GraphicsDevice.Clear(Color.Black);
                draw();
                game.GraphicsDevice.SetRenderTarget(null);
                var pixels = new Color[width * height];
                target.GetData(pixels);
                return pixels;
            }
        }
    }
}
