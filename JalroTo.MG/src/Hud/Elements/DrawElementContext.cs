using System.Diagnostics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace JalroTo.MG.Hud.Elements
{
    public class DrawElementContext
    {
        public SpriteBatch SpriteBatch { get; set; }

        public GraphicsDevice GraphicsDevice { get; set; }

        public SpriteFont TipsFont { get; set; }

        public Stopwatch ViewTipsStopWatch { get; set; }

        /// <summary>
        /// The hint shows only while the global stopwatch is under 5 s, or, after that, while the
        /// local stopwatch is under 5 s. The keyboard argument is not drawn.
        /// </summary>
        public void DrawTips(string text, string keyboard, float x, float y, bool justifyTop, HudRenderInfo renderInfo, Stopwatch localViewStopwatch = null)
        {
            // With no global stopwatch assigned, no hint is ever drawn.
            if (ViewTipsStopWatch == null)
            {
                return;
            }

            var seconds = ViewTipsStopWatch.Elapsed.TotalSeconds;

            if (seconds > 5)
            {
                if (localViewStopwatch == null)
                {
                    return;
                }
                else
                {
                    seconds = localViewStopwatch.Elapsed.TotalSeconds;

                    if (seconds > 5)
                    {
                        return;
                    }
                }
            }

            // Dips measured from the bottom are converted to pixels measured from the top, then
            // the text is centred on x.
            x *= renderInfo.ScreenDensity.Density;
            y = ((renderInfo.HeightDip - y)) * renderInfo.ScreenDensity.Density;
            
            x -= TipsFont.MeasureString(text).X / 2;

            if (!justifyTop)
            {
                // By default the text is raised by its own height so that it ends at y; justifyTop
                // makes it hang down from y instead.
                y -= TipsFont.MeasureString(text).Y;
            }


            SpriteBatch.DrawString(TipsFont, text, new Vector2(x, y), Color.White);
        }
    }
}
