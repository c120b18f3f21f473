/*
 * Builds a centred loading panel for the HUD: a translucent blue background model, a top message
 * line, a progress bar with a percentage label over it, and a cancel button. All children are
 * created and laid out once in SetupLayout. The constructor runs SetupLayout before the Progress
 * and MessageText setters because those setters write straight into the child elements. Tapping
 * the cancel button marks the tap as handled and raises the Cancel event.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using JalroTo.MG.Hud;
using JalroTo.MG.Hud.Elements;
using JalroTo.MG.Helpers;

namespace JalroTo.MG.Hud.HudElements
{
    public class ProgressPanelElement : GroupElement
    {
        private readonly ContentManager content;

        ProgressBarElement progressEl;
        TextElement progressText;
        TextElement messageText;
        ModelElement cancelBtn;

        public event EventHandler Cancel;

        public ProgressPanelElement(HudRenderInfo renderInfo, ContentManager content)
            : base(renderInfo)
        {
            this.content = content;
            SetupLayout();
            Progress = 0.5f;
            MessageText = "Loading content ...";
        }

        /// <summary>
        /// Setting the value updates both the bar and its label. The label truncates toward zero,
        /// so 0.567 shows "56%" and 0.999 shows "99%".
        /// </summary>
        public float Progress
        {
            get { return progressEl.Progress; }
            set {
                progressEl.Progress = value;
                progressText.Text = string.Format ("{0}%", (int)(value*100));
            } 
        }

        public string MessageText
        {
            get { return messageText.Text; }
            set { messageText.Text = value; }
        }

        public void SetupLayout()
        {
            // Panel width is 80% of the screen width in dip, capped at 400: a 600 dip screen gives
            // 400, and a 300 dip screen gives 240.
            float w = Math.Min (400, renderInfo.WidthDip * 0.8f);
            float h = 150;

            // Background
            var bgModel = new ModelElement (RenderInfo, content.Load<Model> ("Models/finishPanel"));
            bgModel.BoundingBox = new Aabb2 (-0.5f, -0.473621f, 0.5f, 0.473621f);
            bgModel.ScaleOnlyHeight (h);
            bgModel.ScaleOnlyWidth (w);
            bgModel.DiffuseColor = HudColors.Blue.ToVector3 ();
            bgModel.Alpha = 0.9f;
            AddChild (bgModel);

            var messageTextFont = HudFonts.RobotoNormal.GetSpriteFont (content, RenderInfo.ScreenDensity);
            messageText = new TextElement (renderInfo, messageTextFont);
            messageText.Width = w;
            messageText.X = w / 2;
            messageText.Y = 143;
            messageText.TextHorizAlign = TextHorizAlign.Center;
            messageText.TextVertAlign = TextVertAlign.Top;
            messageText.Color = HudColors.White;
            AddChild (messageText);

            progressEl = new ProgressBarElement (renderInfo);
            progressEl.Y = 60;
            progressEl.Width = w * 0.9f;
            progressEl.Height = 50;
            // Centres the bar horizontally; for example, w of 400 gives a bar width of 360 and an
            // X of 20.
            progressEl.X = (w - progressEl.Width)/2;
            progressEl.ExternalColor = HudColors.Green;
            progressEl.InternalColor = HudColors.Yellow;
            AddChild (progressEl);

            var progressTextFont = HudFonts.RobotoBig.GetSpriteFont (content, RenderInfo.ScreenDensity);
            progressText = new TextElement (renderInfo, progressTextFont);
            progressText.Width = progressEl.Width;
            progressText.Height = progressEl.Height;
            // The label spans the bar, and with centred alignment its X and Y are set to the bar's
            // centre point.
            progressText.X = progressEl.X + progressText.Width/2;
            progressText.Y = progressEl.Y + progressText.Height/2;
            progressText.TextHorizAlign = TextHorizAlign.Center;
            progressText.TextVertAlign = TextVertAlign.Center;
            progressText.Color = HudColors.LobbyBackground;
            AddChild (progressText);

            cancelBtn = new ModelElement (RenderInfo, content.Load<Model> ("Models/buttonExit"));
            cancelBtn.Name = "cancelBtn";
            cancelBtn.BoundingBox = new Aabb2 (-0.5f, -0.126866f, 0.5f, 0.126866f);
            cancelBtn.ScaleToHeightAspect (40);
            // Centres the button horizontally using the width that ScaleToHeightAspect has just
            // set.
            cancelBtn.X = (w - cancelBtn.Width) / 2;
            cancelBtn.Y = 10;
            cancelBtn.DiffuseColor = HudColors.Green.ToVector3 ();
            cancelBtn.Tap += OnCancelTap;
            AddChild (cancelBtn);

            // The panel takes the background model's size and is centred on the screen; for
            // example, a 400 by 150 panel on an 800 by 480 dip screen sits at 200, 165.
            Width = bgModel.Width;
            Height = bgModel.Height;
            X = (RenderInfo.WidthDip - Width)/2;
            Y = (RenderInfo.HeightDip - Height)/2;
        }

        private void OnCancelTap (object sender, Hud.Gestures.TapEventArgs e)
        {
            // Marks the tap as processed before raising Cancel, and the raise is skipped when
            // Cancel has no subscribers.
            e.IsProcessed = true;
            if (Cancel != null) {
                Cancel (this, EventArgs.Empty);
            }
        }
    }
}
