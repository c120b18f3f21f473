/*
 * Keeps timing state for frame measurement: two stopwatches that start running as soon as the
 * object is constructed, fields for frames per second, frame counts and frame times, and a Plot
 * that is created and loaded in LoadContent.
 */
using System.Diagnostics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using JalroTo.MG.Hud;

namespace JalroTo.MG.Helpers
{
    public class PerfCounter
    {
        private Stopwatch fpsStopwatch = new Stopwatch ();
        private Stopwatch frameStopwatch = new Stopwatch ();

        double framesPerSecond;
        private int frameCounter;
        double frameTime;
        double maxFrameTime;
        double showMaxFrameTime;

        Plot plot;

        public PerfCounter ()
        {
            fpsStopwatch.Start ();
            frameStopwatch.Start ();
        }

        public void LoadContent(ContentManager content, GraphicsDevice graphicsDevice)
        {
            // The plot exists only after this call, so LoadContent must run before any code that
            // reads the plot field.
            plot = new Plot (1024, -0.2, 0.2);
            plot.LoadContent (content, graphicsDevice);
        }

        public void Update()
        {
        }

        public void Draw (SpriteBatch spriteBatch, SpriteFont mainFont, HudRenderInfo RenderInfo,
            GraphicsDevice GraphicsDevice)
        {
        }
    }
}
