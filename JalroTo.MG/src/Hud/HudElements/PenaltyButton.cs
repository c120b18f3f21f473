/*
 * A HUD button made of a base and a button model. It can blink its base during a countdown, draws
 * the red countdown under itself, and draws an optional red label to its right. Update sets the
 * alphas each frame while visible. Draw converts positions from dips measured from the bottom into
 * pixels from the top before writing text.
 */
using System;
using System.Globalization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using JalroTo.MG.Hud.Elements;
using JalroTo.MG.Hud.Gestures;

namespace JalroTo.MG.Hud.HudElements
{
    public class PenaltyButton : GroupElement
    {
        private ModelElement bottomModel;
        private ModelElement buttonModel;

        private SpriteFont tipsFont;

        public double TimeToRecover { get; set; }

        public bool Blink { get; set; }
        public String Text { get; set; }

        public PenaltyButton(ContentManager content, HudRenderInfo renderInfo, ModelElement bottomModel, ModelElement buttonModel)
            : base(renderInfo)
        {
            Blink = false;
            this.CanStartDrag += OnCanStartDrag;
            this.buttonModel = buttonModel;
            this.bottomModel = bottomModel;
            AddChild(bottomModel);
            AddChild(buttonModel);
            tipsFont = HudFonts.RobotoVeryBig.GetSpriteFont(content, this.RenderInfo.ScreenDensity);
        }

        public override void Update(GameTime gameTime)
        {
            if (this.Visible)
            {
                // Blink
                float alpha = 1;
                if (Blink)
                {
                    // The sine of twice TimeToRecover times pi repeats every half unit. Example:
                    // 1.0 gives 0 and hides the base, while 1.05 gives about 0.31, which the
                    // tripling below raises to 0.93. The base thus stays mostly opaque and dips
                    // only briefly.
                    var halfSecondsToRecover = ((float)TimeToRecover * 2);
                    alpha = (float)Math.Abs(Math.Sin(halfSecondsToRecover * Math.PI));
                    alpha = MathHelper.Clamp(3 * alpha, 0, 1);
                }


                buttonModel.Alpha = 1;
                // Only the base fades; the button model is set back to full opacity each frame.
                bottomModel.Alpha = alpha * HudColors.ButtonsAlpha;
            }

            base.Update(gameTime);
        }

        private void OnCanStartDrag(object sender, DragEventArgs dragArgs)
        {
            dragArgs.CurDraggingElement = (BaseElement)sender;
            dragArgs.IsProcessed = true;
        }

        public override void Draw(DrawElementContext context)
        {
            base.Draw(context);

            // A negative TimeToRecover hides the countdown. N0 with the invariant culture rounds
            // to a whole number with comma grouping, so 1234.6 becomes 1,235.
            if (TimeToRecover >= 0)
            {
                float x = X + Width / 2;
                float y = Y;

                x *= renderInfo.ScreenDensity.Density;
                y = (renderInfo.HeightDip - y) * renderInfo.ScreenDensity.Density;

                string timeText = String.Format(CultureInfo.InvariantCulture, "{0:N0}", TimeToRecover);
                x -= tipsFont.MeasureString(timeText).X / 2;
                context.SpriteBatch.DrawString(tipsFont, timeText, new Vector2(x, y), Color.Red);
            }

            if (Text != null)
            {
                float x = X +Width;
                float y = Y + Height / 2;

                x *= renderInfo.ScreenDensity.Density;
                y = (renderInfo.HeightDip - y) * renderInfo.ScreenDensity.Density;

                y -= tipsFont.MeasureString(Text).Y / 2;
                // The gap to the right of the button is a third of the text height.
                x += tipsFont.MeasureString(Text).Y / 3;  
                context.SpriteBatch.DrawString(tipsFont, Text, new Vector2(x, y), Color.Red);
            }
        }
    }
}
