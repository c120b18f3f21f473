/*
 * A HUD on/off toggle for the spinnaker. A tap, Tab or PageDown moves the control state from Off
 * or On into a transition and starts a three-second animation. SetRealSpinnakerState takes reports
 * of the actual state, finishes that animation and settles the control on Off or On. Drawing
 * crossfades the off and on textures by AlphaOff2On and shows a tip, passing it a stopwatch that
 * restarts on each tap or key press.
 */
using System.Diagnostics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using JalroTo.MG.Hud.Elements;
using JalroTo.MG.Hud.Gestures;
using JalroTo.MG.Input;
using Keyboard = JalroTo.MG.Input.Keyboard;

namespace JalroTo.MG.Hud.HudElements
{
    public class SpinnakerButton : GroupElement
    {
        private readonly ModelElement bottom;
        private readonly ModelElement buttonModel;
        private readonly SpinnakerButtonAnimation animation;
        private readonly Texture2D textureOff;
        private readonly Texture2D textureOn;

        /// <summary>
        /// The user-requested state, including the Off2On and On2Off transitions; taps and keys act
        /// only from Off or On.
        /// </summary>
        private OnOffState controlState;
        /// <summary>
        /// The last reported state, kept so that repeated reports are skipped.
        /// </summary>
        private OnOffState realSpinnakerState;
        /// <summary>
        /// Restarted at construction and on every tap or key press, even ignored ones, and handed
        /// to DrawTips.
        /// </summary>
        private Stopwatch viewTipsStopwatch = new Stopwatch();

        public SpinnakerButton(HudRenderInfo renderInfo, ModelElement bottom, ModelElement buttonModel, Texture2D textureOff, Texture2D textureOn)
            : base(renderInfo)
        {
            viewTipsStopwatch.Restart();
            this.bottom = bottom;
            this.buttonModel = buttonModel;
            this.textureOff = textureOff;
            this.textureOn = textureOn;

            Alpha = 1;
            buttonModel.Texture = textureOff;

            // Taps toggle the state, and any drag that starts is claimed by this element.
            this.Tap += OnTap;
            this.CanStartDrag += OnCanStartDrag;
            animation = new SpinnakerButtonAnimation(renderInfo, this);

            // Only bottom and the animation become children; buttonModel is not added, and Draw
            // renders it directly.
            AddChild(bottom);
            AddChild(animation);
        }

        private void OnTap(object sender, TapEventArgs e)
        {
            // Taps during Off2On or On2Off are ignored and left unprocessed.
            switch (controlState)
            {
                case OnOffState.Off:
                {
                    controlState = OnOffState.Off2On;
                    StartAnimation(e.GameTime, OnOffState.Off2On);
                    e.IsProcessed = true;
                } break;
                case OnOffState.On:
                {
                    controlState = OnOffState.On2Off;
                    StartAnimation(e.GameTime, OnOffState.On2Off);
                    e.IsProcessed = true;
                } break;
            }
            viewTipsStopwatch.Restart();
        }

        void OnCanStartDrag(object sender, DragEventArgs dragArgs)
        {
            // Marks the sender as the element being dragged and marks the event as handled.
            dragArgs.CurDraggingElement = (BaseElement)sender;
            dragArgs.IsProcessed = true;
        }

        public OnOffState SpinnakerControlState
        {
            get { return controlState; }
            set
            {
                // Assigning the current state does nothing. Off and On snap the rotation to 0 and
                // the on-texture weight to 0 or 1, while the transition states leave both values
                // untouched.
                if (controlState == value)
                    return;

                controlState = value;

                switch (controlState)
                {
                    case OnOffState.Off:
                        RotationAngle = 0;
                        AlphaOff2On = 0;
                        break;
                    case OnOffState.On2Off:
                        break;
                    case OnOffState.On:
                        RotationAngle = 0;
                        AlphaOff2On = 1;
                        break;
                    case OnOffState.Off2On:
                        break;
                }
            }
        }

        public float RotationAngle { get; set; }

        /// <summary>
        /// Weight of the on texture in Draw: 0 shows only textureOff, 1 shows only textureOn, and
        /// 0.5 shows each at half of Alpha.
        /// </summary>
        public float AlphaOff2On { get; set; }

        public float Alpha { get; set; }

        private void StartAnimation(GameTime gameTime, OnOffState animationKind)
        {
            animation.Duration = 3;
            animation.Start(gameTime, animationKind);
        }

        public void SetRealSpinnakerState(OnOffState realState, GameTime gameTime)
        {
            // A report equal to the control state, or a repeat of the last report, changes
            // nothing. For example, after a tap from Off the state is Off2On; a report of On
            // finishes the animation and jumps the control to On. Reports of transition states are
            // only recorded.
            if (realState == controlState)
                return;

            if (realState == realSpinnakerState)
                return;

            this.realSpinnakerState = realState;

            switch (realSpinnakerState)
            {
                case OnOffState.Off:
                    // Finishing the animation first and then setting the state through the
                    // property snaps RotationAngle and AlphaOff2On to their final values.
                    animation.Finish(gameTime);
                    SpinnakerControlState = realState;
                    break;
                case OnOffState.On2Off:
                    break;
                case OnOffState.On:
                    animation.Finish(gameTime);
                    SpinnakerControlState = realState;
                    break;
                case OnOffState.Off2On:
                    break;
                default:
                    break;
            }
        }

        public override void Activate()
        {
            base.Activate();
            // Set directly, bypassing the property, so RotationAngle and AlphaOff2On keep their
            // current values. The reported state is forgotten too, so the game's next report is
            // applied.
            controlState = OnOffState.Off;
            realSpinnakerState = OnOffState.Off;
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // Tab and PageDown give the same transitions as a tap, and the stopwatch restarts on
            // any press, even during a transition.
            bool keyboardControlPressed = false;
            keyboardControlPressed |= Keyboard.IsPressKey(Keys.Tab);
            keyboardControlPressed |= Keyboard.IsPressKey(Keys.PageDown);


            if (keyboardControlPressed)
            {
                switch (controlState)
                {
                    case OnOffState.Off:
                    {
                        controlState = OnOffState.Off2On;
                        StartAnimation(gameTime, OnOffState.Off2On);
                        break;
                    }
                    case OnOffState.On:
                    {
                        controlState = OnOffState.On2Off;
                        StartAnimation(gameTime, OnOffState.On2Off);
                        break;
                    }
                }

                viewTipsStopwatch.Restart();
            }
        }

        public override void Draw(DrawElementContext context)
        {
            // The button model is drawn twice with complementary alphas to crossfade; Alpha 1 with
            // AlphaOff2On 0.25 draws off at 0.75 and on at 0.25.
            bottom.Draw(context);

            buttonModel.Rotation = RotationAngle;
            buttonModel.Alpha = Alpha * (1 - AlphaOff2On);
            buttonModel.Texture = textureOff;
            buttonModel.Draw(context);

            buttonModel.Alpha = Alpha * AlphaOff2On;
            buttonModel.Texture = textureOn;
            buttonModel.Draw(context);

            // The tip is anchored at the horizontal center of the button's bottom edge.
            context.DrawTips("SPINNAKER", "PRESS 'TAB'", X + Width / 2, Y + Height, false, RenderInfo, viewTipsStopwatch);
        }
    }
}
