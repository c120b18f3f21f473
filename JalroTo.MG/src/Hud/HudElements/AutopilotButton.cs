/*
 * A HUD button that raises AutopilotTap when it is tapped or when the A key is detected. Each
 * time, it restarts its own tip timer so the AUTOPILOT tip shows again. Only the base model is
 * added as a child. Draw paints the base, then the button model with the on or off texture chosen
 * from Autopilot, and applies Alpha to the button model alone.
 */
using System;
using System.Diagnostics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using JalroTo.MG.Hud.Elements;
using JalroTo.MG.Hud.Gestures;
using JalroTo.MG.Input;

namespace JalroTo.MG.Hud.HudElements
{
    public class AutopilotButton : GroupElement
    {
        private readonly ModelElement bottom;
        private readonly ModelElement buttonModel;
        private readonly Texture2D textureOn;
        private readonly Texture2D textureOff;

        private Stopwatch viewTipsStopwatch = new Stopwatch();

        public AutopilotButton(
            HudRenderInfo renderInfo, 
            ModelElement bottom, 
            ModelElement buttonModel,
            Texture2D textureOn,
            Texture2D textureOff)
            : base(renderInfo)
        {
            // Started at once so the tip shows for the first seconds after creation. DrawTips
            // falls back to this timer once the shared one passes five seconds.
            viewTipsStopwatch.Restart();
            this.bottom = bottom;
            this.buttonModel = buttonModel;
            this.textureOn = textureOn;
            this.textureOff = textureOff;
            Alpha = 1f;
            buttonModel.Texture = textureOff;
            this.Tap += OnTap;
            this.CanStartDrag += OnCanStartDrag;
            AddChild(bottom);
        }

        public bool Autopilot { get; set; }

        public event EventHandler<TapEventArgs> AutopilotTap;

        public override void Update(GameTime gameTime)
        {
            if (Keyboard.IsPressKey(Microsoft.Xna.Framework.Input.Keys.A))
            {
                if (AutopilotTap != null)
                {
                    // A key press has no touch, so the event gets touch id 0 and a zero position.
                    AutopilotTap(this, new TapEventArgs(gameTime, 0, Vector2.Zero));
                }

                viewTipsStopwatch.Restart();
            }

            base.Update(gameTime);
        }

        private void OnTap(object sender, TapEventArgs e)
        {
            if (AutopilotTap != null)
            {
                AutopilotTap(this, e);
            }

            viewTipsStopwatch.Restart();
        }

        private void OnCanStartDrag(object sender, DragEventArgs dragArgs)
        {
            // Claims the drag for the element that raised the event and marks it as handled.
            dragArgs.CurDraggingElement = (BaseElement)sender;
            dragArgs.IsProcessed = true;
        }

        public float Alpha { get; set; }

        public override void Draw(DrawElementContext context)
        {
            bottom.Draw(context);

            buttonModel.Alpha = Alpha;
            buttonModel.Texture = Autopilot ? textureOn : textureOff;
            buttonModel.Draw(context);

            // Centred over the button at its top edge. With justifyTop false, the text sits above
            // that edge.
            context.DrawTips("AUTOPILOT", "PRESS 'A'", X + Width / 2, Y + Height, false, RenderInfo, viewTipsStopwatch);
        }

    }
}
