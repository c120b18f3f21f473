/*
 * Builds a slide-to-latch control. Dragging the inner button along X to endOffset and releasing it
 * there keeps the control on; releasing it anywhere short starts a return animation and turns the
 * control off. Holding Space also turns it on while the key is down. Update merges the drag latch
 * and the key into ControlState, which selects the on or off texture. The tips stopwatch restarts
 * on every drag event and on every frame the control is on.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using JalroTo.MG.Hud.Elements;
using JalroTo.MG.Hud.Gestures;
using JalroTo.MG.Input;
using JalroTo.Logging;
using System.Diagnostics;

namespace JalroTo.MG.Hud.HudElements
{
    public class FreeSailsButton : GroupElement
    {
        public FreeSailsButton(HudRenderInfo renderInfo, ModelElement button, Texture2D textureOff, Texture2D textureOn, float startOffset, float endOffset) : base(renderInfo)
        {
            viewTipsStopwatch.Restart();
            Name = "FreeSailsButton";
            this.button = button;
            this.textureOff = textureOff;
            this.textureOn = textureOn;
            this.startOffset = startOffset;
            this.endOffset = endOffset;
            UpdateButtonTexture();
            CanStartDrag += OnCanStartDrag;
            Drag += OnDrag;
            animation = new FreeSailsButtonReturnAnimation(renderInfo, this);
            AddChild(animation);
        }

        private void OnDrag(object sender, DragEventArgs e)
        {
            log.Trace("OnDrag: {0}", e);
            switch (e.State)
            {
                // Finishing the return animation first means the recorded start point is where the
                // animation leaves the button, not a position partway through it.
                case TouchState.Start:
                    animation.Finish(e.GameTime);
                    touchControlState = true;
                    startDragButtonPoint = new Vector2(button.X, button.Y);
                    break;
                case TouchState.InProgress:
                    // The delta is taken in local coordinates, so the new X is the starting X plus
                    // the horizontal finger movement. It is clamped to the track, and Y movement
                    // is ignored.
                    Matrix worldMatrix = CalculateWorldMatrix();
                    Vector2 dragDelta = CalculateDragDeltaInLocalCoordinate(e, worldMatrix);
                    SetButtonX(startDragButtonPoint.X + dragDelta.X);
                    break;
                case TouchState.Finished:
                    ProcessDragFinish(e.GameTime);
                    break;
            }
            e.IsProcessed = true;
            viewTipsStopwatch.Restart();
        }

        private void ProcessDragFinish(GameTime gameTime)
        {
            // An exact comparison works here because SetButtonX clamps to endOffset whenever the
            // button is dragged past it.
            if (button.X != endOffset)
            {
                touchControlState = false;
                animation.Start(gameTime);
            }
            else
            {
                touchControlState = true;
            }
        }

        private void SetButtonX(float newX)
        {
            if (newX < startOffset) newX = startOffset;
            if (newX > endOffset) newX = endOffset;
            button.X = newX;
        }

        private void OnCanStartDrag(object sender, DragEventArgs dragArgs)
        {
            // Claims every drag offered to this element, with the sender as the dragged element.
            dragArgs.CurDraggingElement = (BaseElement) sender;
            dragArgs.IsProcessed = true;
        }

        public bool ControlState
        {
            get { return controlState; }
            set
            {
                if (controlState == value) return;
                controlState = value;
                UpdateButtonTexture();
            }
        }

        public float NormalizedButtonOffset
        {
            get
            {
                // Gives 0 at startOffset and 1 at endOffset, e.g. start 10, end 110 and X 60 give
                // 0.5. The setter maps values back the same way and clamps them, so 1.5 lands at
                // endOffset.
                return (button.X - startOffset)/(endOffset - startOffset);
            }
            set
            {
                float buttonX = value*(endOffset - startOffset) + startOffset;
                SetButtonX(buttonX);
            }
        }

        public OnOffState RealVesselState
        {
            get { return realVesselState; }
            set
            {
                // Stores the vessel state, and a change re-runs UpdateButtonTexture.
                if (realVesselState == value) return;
                realVesselState = value;
                UpdateButtonTexture();
            }
        }

        void UpdateButtonTexture()
        {
            if (controlState)
            {
                button.Texture = textureOn;
            }
            else
            {
                button.Texture = textureOff;
            }
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            // Setting the value through the property swaps the texture only when the value
            // changes.
            ControlState = (touchControlState || Input.Keyboard.GetState().IsKeyDown(Keys.Space));
            if (ControlState)
            {
                viewTipsStopwatch.Restart();
            }
        }

        public override void Draw(DrawElementContext context)
        {
            base.Draw(context);
            context.DrawTips("FREE SAILS", "HOLD 'SPACE'", X + Width / 2f, Y, true, RenderInfo, viewTipsStopwatch);
        }
        
        private static readonly ILogger log = LogManager.GetLogger("FreeSailsButton");

        readonly ModelElement button;
        readonly Texture2D textureOff;
        readonly Texture2D textureOn;
        readonly float startOffset;
        readonly float endOffset;
        Stopwatch viewTipsStopwatch = new Stopwatch();
        OnOffState realVesselState;

        Vector2 startDragButtonPoint;
        bool controlState;

        FreeSailsButtonReturnAnimation animation;

        bool touchControlState;
    }
}
