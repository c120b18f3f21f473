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
        public void DrawTips(string text, string keyboard, float X, float Y, bool JustifyTop, HudRenderInfo renderInfo, Stopwatch localViewStopwatch = null)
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

            var color = Color.White;

            // Dips measured from the bottom are converted to pixels measured from the top, then
            // the text is centred on X.
            X *= renderInfo.ScreenDensity.Density;
            Y = ((renderInfo.HeightDip - Y)) * renderInfo.ScreenDensity.Density;
            
            X -= TipsFont.MeasureString(text).X / 2;

            if (!JustifyTop)
            {
                // By default the text is raised by its own height so that it ends at Y; JustifyTop
                // makes it hang down from Y instead.
                Y -= TipsFont.MeasureString(text).Y;
            }


            SpriteBatch.DrawString(TipsFont, text, new Vector2(X, Y), color);
        }
    }
}
