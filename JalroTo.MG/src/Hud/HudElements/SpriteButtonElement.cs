/*
 * A HUD button drawn as a sprite, switching its source rectangle within one texture between
 * normal, pressed and disabled frames. It subscribes to its own drag events: it claims the drag
 * when one can start, raises Click from the drag handler, and clears the touch-pressed state when
 * the touch finishes. Every state change recomputes the frame through one chooser, in which
 * disabled wins over pressed. An externally set pressed flag can show the pressed frame without
 * any touch.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using JalroTo.Logging;
using JalroTo.MG.Hud.Elements;
using JalroTo.MG.Hud.Gestures;

namespace JalroTo.MG.Hud.HudElements
{
    public class SpriteButtonElement : SpriteElement
    {
        private readonly Rectangle normalRect;
        private readonly Rectangle pressedRect;
        private readonly Rectangle disabledRect;

        private bool isPressed;
        private bool enabled;

        private EventHandler click;

        /// <summary>
        /// Pressed look set from outside, kept apart from the touch-driven isPressed so that a
        /// finished touch does not clear it.
        /// </summary>
        private bool externalPressed;

        public event EventHandler Click { add { click += value; } remove { click -= value; } }

        public SpriteButtonElement(HudRenderInfo renderInfo, Texture2D texture, Rectangle normalRect, Rectangle pressedRect, Rectangle disabledRect) : base(renderInfo)
        {
            this.normalRect = normalRect;
            this.pressedRect = pressedRect;
            this.disabledRect = disabledRect;

            Texture = texture;
            SrcTextureRectangle = normalRect;

            CanStartDrag += OnCanStartDrag;
            Drag += OnDrag;
            // The enabled field starts false, so this assignment gets past the equality check in
            // the setter and sets the normal frame through ChooseRectangle.
            Enabled = true;
        }

        public override void Draw(DrawElementContext context)
        {
            base.Draw(context);
        }

        private void OnCanStartDrag(object sender, DragEventArgs dragArgs)
        {
            // Names the sender as the element that owns this drag and marks the query as handled.
            dragArgs.CurDraggingElement = (BaseElement) sender;
            dragArgs.IsProcessed = true;
        }

        private void OnDrag(object sender, DragEventArgs e)
        {
            // Click fires on touch start, not on release, so sliding off the button afterwards
            // does not cancel it; InProgress is ignored.
            switch (e.State)
            {
                case TouchState.Start:
                    log.Trace("{0} - TouchState.Start", Name);
                    IsPressed = true;
                    OnClick();
                    break;
                case TouchState.InProgress:
                    break;
                case TouchState.Finished:
                    log.Trace("{0} - TouchState.Finished", Name);
                    IsPressed = false;
                    break;
            }

            // Set for every state, including InProgress.
            e.IsProcessed = true;
        }

        /// <summary>
        /// Disabled beats everything; otherwise the pressed frame shows if either flag is set. For
        /// example, enabled with externalPressed true and isPressed false gives pressedRect, and
        /// disabled with both flags true gives disabledRect.
        /// </summary>
        private Rectangle ChooseRectangle()
        {
            if (!enabled)
            {
                return disabledRect;
            }

            if (!isPressed && !ExternalPressed)
            {
                return normalRect;
            }

            return pressedRect;
        }

        public bool Enabled
        {
            get { return enabled; }
            set
            {
                if (enabled == value)
                {
                    return;
                }

                enabled = value;
                SrcTextureRectangle = ChooseRectangle();
            }
        }

        public float TexAspect
        {
            // Height over width of the normal frame; a 64 by 32 frame gives 0.5.
            get { return ((float) normalRect.Height)/normalRect.Width; }
        }

        public float TexWidth
        {
            get { return normalRect.Width; }
        }

        public float TexHeight
        {
            get { return normalRect.Height; }
        }

        /// <summary>
        /// Clears only the touch-pressed flag, so an ExternalPressed look stays.
        /// </summary>
        public void DropPressed()
        {
            IsPressed = false;
        }

        public bool IsPressed
        {
            get { return isPressed; }
            set
            {
                if (isPressed == value)
                {
                    return;
                }

                isPressed = value;
                SrcTextureRectangle = ChooseRectangle();
            }
        }

        public void ResetState()
        {
            // Writes the fields directly instead of going through the setters, so the frame is
            // recomputed only once, below; enabled keeps its value.
            externalPressed = false;
            isPressed = false;
            SrcTextureRectangle = ChooseRectangle();
        }

        public bool ExternalPressed
        {
            get { return externalPressed; }
            set
            {
                // Unlike the other setters there is no equality check, so every assignment
                // recomputes the frame.
                externalPressed = value;
                SrcTextureRectangle = ChooseRectangle();
            }
        }

        private void OnClick()
        {
            // A disabled button still has IsPressed set in OnDrag, but the disabled frame hides it
            // and no Click is raised.
            if (!enabled)
            {
                return;
            }

            if (click != null)
            {
                click(this, EventArgs.Empty);
            }
        }

        private static readonly ILogger log = LogManager.GetLogger("SpriteBtn");
    }
}
