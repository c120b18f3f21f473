/*
 * A panel, hidden at first, that Show fills with text, lays out over a background sized to that
 * text, and makes visible. With a zero duration it shows a button that closes the panel on tap.
 * With a positive duration the button is hidden and Update hides the panel once that many seconds
 * of game time have passed.
 */
using System;
using Microsoft.Xna.Framework;
using JalroTo.MG.Hud.Elements;
using JalroTo.MG.Hud.Gestures;

namespace JalroTo.MG.Hud.HudElements
{
    public class MessageBoxElement : GroupElement
    {
        private readonly TextElement textElement;
        private readonly BaseElement button;
        private readonly ModelElement background;

        public MessageBoxElement(
            HudRenderInfo hudRenderInfo, 
            TextElement textElement, 
            BaseElement button,
            ModelElement background)
            : base(hudRenderInfo)
        {
            this.textElement = textElement;
            this.button = button;
            this.background = background;

            textElement.TextHorizAlign = TextHorizAlign.Center;

            this.Visible = false;

            button.Tap += OnButtonTap;

            AddChild(background);
            AddChild(textElement);
            AddChild(button);
        }

        public void Show(string text, double duration)
        {
            textElement.Text = text;
            textElement.X = this.Width / 2;

            float totalHeight = textElement.Height + button.Height;
            // Centres the text-plus-button block vertically. Example: panel height 200, text 30
            // and button 20 give text Y 125 and button Y 75.
            textElement.Y = (this.Height + totalHeight) / 2;

            button.Y = textElement.Y - textElement.Height - button.Height;

            Visible = true;

            this.duration = duration;
            // MaxValue marks the end time as not yet known. The first Update after Show sets it
            // from that frame's game time, so calling Show again restarts the countdown.
            this.stopTime = TimeSpan.MaxValue;
            button.Visible = duration == 0;

            // Adds 20 units of padding around the text, plus room for the button when it is shown.
            // The height gets 10 more when the background is scaled.
            float requiredWidth = textElement.Width + 20;
            float requiredHeight = textElement.Height + 20;
            if (button.Visible)
            {
                requiredHeight += button.Height;
            }

            background.X = textElement.X - requiredWidth / 2;
            background.Y = textElement.Y - requiredHeight;
            background.ScaleOnlyWidth(requiredWidth);
            background.ScaleOnlyHeight(requiredHeight + 10);
        }

        private TimeSpan stopTime;
        private double duration;

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // A negative duration hides the button, and the panel is never timed out here.
            if (duration > 0)
            {
                if (stopTime == TimeSpan.MaxValue)
                {
                    stopTime = gameTime.TotalGameTime + TimeSpan.FromSeconds(duration);
                }

                if (stopTime < gameTime.TotalGameTime)
                {
                    this.Visible = false;
                }
            }
        }

        private void OnButtonTap(object sender, TapEventArgs e)
        {
            this.Visible = false;
        }

        public Color Color
        {
            get { return textElement.Color; }
            set { textElement.Color = value; }
        }
    }

}
