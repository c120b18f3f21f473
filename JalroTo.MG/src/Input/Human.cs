/*
 * Turns player input into one rudder value and draws the steering controls. Drags on the element,
 * rotation gestures passed in through OnRotationDrag, the mouse wheel, arrow keys and two
 * on-screen sprite buttons all write the shared angle field. Update settles that field once per
 * frame, eases it back toward zero when nothing holds it, and clamps it to ±MaxRudderAngle.
 * RudderAngle exposes the result, Draw turns a wheel model by it in a corner viewport, and
 * DrawCourse draws rudder and heading lines around the vessel. LoadContent must run before Update
 * or Draw, because it creates the buttons, model and line effect that they use.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using JalroTo.MG.Platform;
using JalroTo.MG.Hud;
using JalroTo.MG.Hud.Elements;
using JalroTo.MG.Hud.HudElements;
using JalroTo.MG.Hud.Gestures;
using Keys = Microsoft.Xna.Framework.Input.Keys;
 
namespace JalroTo.MG.Input
{
    /// <summary>
    /// Screen element that owns the steering wheel area; the two sprite buttons are its children,
    /// so they are positioned in its local coordinates.
    /// </summary>
    internal class Human : GroupElement
    {
        private readonly IPlatformServices platformServices;
        /// <summary>
        /// Limit on angle; Update clamps to it at the end of every frame, and RudderAngle uses it
        /// as the saturation point of its response curve.
        /// </summary>
        private static float MaxRudderAngle = 0.5f;
        /// <summary>
        /// Raw rudder value written by every input source; after each Update it lies in
        /// [-MaxRudderAngle, MaxRudderAngle].
        /// </summary>
        private float angle = 0;
        enRotationBehavior RotationBehavior = enRotationBehavior.WHEEL_STILE;
        /// <summary>
        /// The three Tap fields carry a rotation gesture from OnRotationDrag to Update: the angle
        /// where the touch began and the angle it has reached since.
        /// </summary>
        bool TapStarted = false;
        double TapStartAngle = 0;
        double TapWantedAngle = 0;
        /// <summary>
        /// Two line segments for the world-space overlay: vertices 0–1 are the rudder line and 2–3
        /// the heading line.
        /// </summary>
        VertexPositionColor[] TapLines = new VertexPositionColor[4];
        BasicEffect TapEffect;
        public Vessel Vessel { get; set; }
        /// <summary>
        /// False while a vertical drag on the element holds the rudder; Update uses it to block
        /// keys, buttons and auto-centering.
        /// </summary>
        bool freeHelm = true;

        /// <summary>
        /// Set from outside; DrawCourse uses it to pick the heading line colour.
        /// </summary>
        public bool IsExeededCourseChangingLimit { get; set; }

        public Human(JalroToScreenManager game, HudRenderInfo renderInfo, IPlatformServices platformServices)
            : base(renderInfo)
        {
            this.game = game;
            // Stays null until assigned; DrawCourse checks for null before building its lines.
            Vessel = null;
            this.platformServices = platformServices;
        }

        #region IInput


        public double RudderAngle
        {
            get
            {
                // Tap and wheel-as-rudder input are returned linearly; all other sources go
                // through the curve below.
                if (TapStarted)
                    return angle;
                if (platformServices.PreferenceService.MouseWheelMode == enMouseWheelMode.MWM_RUDDER)
                    return angle;
                // Squared response that keeps the sign, with the same end points: raw 0.25 gives
                // (0.25/0.5)² × 0.5 = 0.125, while raw 0.5 still gives 0.5. This gives finer
                // control near centre.
                return Math.Sign(angle) * Math.Pow(Math.Abs(angle / MaxRudderAngle), 2) * MaxRudderAngle;
            }
        }

        Model modelWheel;
        Helpers.Rectd rectWheel;

        JalroToScreenManager game;
        SpriteButtonElement buttonLeft;
        SpriteButtonElement buttonRight;

        Texture2D gameButtonsAtlas;

        public void LoadContent(ContentManager content)
        {
            modelWheel = content.Load<Model>("Models/wheel");
            int h = game.GraphicsDevice.PresentationParameters.BackBufferHeight;
            int w = game.GraphicsDevice.PresentationParameters.BackBufferWidth;
            float aspect = (float)w / (float)h;
            // The wheel's height fraction is about three inches' worth of pixels, capped at 0.9 of
            // the screen: at 160 DPI on a 1080-pixel-high back buffer, 480/1080 ≈ 0.444.
            double maxRelSize = 3.0 * RenderInfo.ScreenDensity.DPI / h;
            maxRelSize = MathHelper.Clamp((float)maxRelSize, 0f, 0.9f);
            // Width fraction that is 0.2 of the height in absolute terms: for 16:9, 0.2/1.778 ≈
            // 0.1125, placed so its left edge sits at 1 − 0.135 = 0.865.
            double relSize = 0.2 / aspect;
            rectWheel = new Helpers.Rectd(1 - relSize * 1.2, 0, relSize, 1);
            // Shifting by −1, scaling, then shifting back scales the rect about the point (1,1),
            // the bottom-right corner in these top-down coordinates, so the wheel shrinks into
            // that corner.
            rectWheel.Offset(-1, -1);
            rectWheel.Scale(maxRelSize, maxRelSize);
            rectWheel.Offset(1, 1);


            this.X = (float)rectWheel.X * RenderInfo.WidthDip;
            // Rect coordinates grow downward from the top (as Draw's viewport takes them), while
            // element coordinates grow upward from the bottom, hence 1 - Bottom.
            this.Y = (1 - (float)rectWheel.Bottom) * RenderInfo.HeightDip;
            this.Width = (float)rectWheel.Width * RenderInfo.WidthDip;
            this.Height = (float)rectWheel.Height * RenderInfo.HeightDip;

            // The handlers are attached here rather than in the constructor, so the element takes
            // no drags before content is loaded.
            CanStartDrag += new EventHandler<DragEventArgs>(OnCanStartDrag);
            Drag += new EventHandler<DragEventArgs>(OnDrag);

            TapEffect = new BasicEffect(game.GraphicsDevice);
            TapEffect.VertexColorEnabled = true;

            gameButtonsAtlas = game.Content.Load<Texture2D>("Textures/GameButtonsAtlas");

            // Element Y grows upward, so the buttons are stacked around the element's vertical
            // middle: left button on top at Height/2, right button directly beneath it.
            float topY = Height / 2;

            // The atlas is laid out in 98×72 cells; the left button uses column 1 and the right
            // button column 0, with row 0 for the first rectangle and row 1 for the other two.
            buttonLeft = new SpriteButtonElement(renderInfo, gameButtonsAtlas, new Rectangle(98 * 1, 72 * 0, 98, 72), new Rectangle(98 * 1, 72 * 1, 98, 72), new Rectangle(98 * 1, 72 * 1, 98, 72));
            buttonLeft.Name = "buttonLeft";
            buttonLeft.Width = Width;
            buttonLeft.Height = Width * buttonLeft.TexAspect;
            buttonLeft.X = 0;
            buttonLeft.Y = topY;
            AddChild(buttonLeft);

            buttonRight = new SpriteButtonElement(renderInfo, gameButtonsAtlas, new Rectangle(98 * 0, 72 * 0, 98, 72), new Rectangle(98 * 0, 72 * 1, 98, 72), new Rectangle(98 * 0, 72 * 1, 98, 72));
            buttonRight.Name = "buttonRight";
            buttonRight.Width = Width;
            buttonRight.Height = Width * buttonRight.TexAspect;
            buttonRight.X = 0;
            buttonRight.Y = topY - buttonLeft.Height;
            AddChild(buttonRight);

            // Half of each button's width-minus-height excess is summed, and the two buttons are
            // then pushed apart by half of that each, leaving a gap between them.
            float dw = (buttonRight.Width - buttonRight.Height) / 2 + (buttonLeft.Width - buttonLeft.Height) / 2;
            buttonLeft.Y += dw / 2;
            buttonRight.Y -= dw / 2;
        }

        /// <summary>
        /// In button mode the element declines the drag, so touches reach the sprite buttons
        /// instead; otherwise it claims the drag for itself.
        /// </summary>
        void OnCanStartDrag(object sender, DragEventArgs dragArgs)
        {
            if (ButtonMode)
                return;

            dragArgs.CurDraggingElement = (Hud.Elements.BaseElement)sender;
            dragArgs.IsProcessed = true;
        }

        void OnDrag(object sender, DragEventArgs e)
        {
            if (!ButtonMode)
                switch (e.State)
                {
                    case TouchState.Start:
                        freeHelm = false;
                        break;
                    case TouchState.InProgress:
                        {
                            // Absolute, not accumulated: the rudder follows the vertical distance
                            // from the drag's start point, so a drag of a quarter of the screen
                            // height gives 0.5, the clamp limit.
                            angle = (float)((e.CurPosition.Y - e.StartPosition.Y) / RenderInfo.HeightPixels) * 2;
                        }
                        break;
                    case TouchState.Finished:
                        freeHelm = true;
                        break;
                }
            // Marked processed even in button mode, so the drag is consumed here either way.
            e.IsProcessed = true;
        }

        private bool ButtonMode
        {
            get
            {
                return RenderInfo.ButtonMode;
            }
        }

        /// <summary>
        /// Turns a rotation gesture around the screen centre into tap angles; Update later converts
        /// those angles into rudder motion.
        /// </summary>
        public void OnRotationDrag(Vessel vessel, DragEventArgs e)
        {
            double wantAngle = 0;

            switch (e.State)
            {
                case TouchState.Start:
                    Vector2 startTouchFromCentre = e.StartPosition;
                    startTouchFromCentre -= new Vector2(RenderInfo.WidthPixels / 2, RenderInfo.HeightPixels / 2);
                    // Touch Y grows downward on screen, so it is flipped to make Atan2 measure
                    // counter-clockwise angles in the usual way.
                    startTouchFromCentre.Y = -startTouchFromCentre.Y;

                    switch (RotationBehavior)
                    {
                        case enRotationBehavior.FOLLOW_FINGER:
                            {
                                // FOLLOW_FINGER measures the touch in the vessel's own frame:
                                // TransformNormal with the inverse position matrix removes the
                                // heading and ignores translation.
                                Matrix m = Matrix.Invert(vessel.Position);
                                Vector2 startTouchXY = Vector2.TransformNormal(startTouchFromCentre, m);

                                TapStarted = true;
                                TapStartAngle = Math.Atan2(startTouchXY.Y, startTouchXY.X);
                                TapWantedAngle = TapStartAngle;
                                wantAngle = TapStartAngle;

                            } break;
                        case enRotationBehavior.WHEEL_STILE:
                            {
                                TapStarted = true;
                                // WHEEL_STILE measures the plain screen angle, as if the finger
                                // were turning a wheel centred on the screen.
                                TapStartAngle = Math.Atan2(startTouchFromCentre.Y, startTouchFromCentre.X);
                                TapWantedAngle = TapStartAngle;
                                wantAngle = TapStartAngle;
                            } break;

                    }
                    break;
                case TouchState.InProgress:
                    Vector2 touchFromCentre = e.CurPosition;
                    touchFromCentre -= new Vector2(RenderInfo.WidthPixels / 2, RenderInfo.HeightPixels / 2);
                    touchFromCentre.Y = -touchFromCentre.Y;

                    switch (RotationBehavior)
                    {
                        case enRotationBehavior.FOLLOW_FINGER:
                            {
                                float dampK = 0.75f;

                                Matrix m = Matrix.Invert(vessel.Position);
                                Vector2 zeroAngleTouch = Vector2.TransformNormal(touchFromCentre, m);
                                wantAngle = Math.Atan2(zeroAngleTouch.Y, zeroAngleTouch.X);

                                // Rotating by −angular velocity × 0.75 takes the turn already
                                // under way off the wanted angle, so the rudder eases off before
                                // the bow reaches the finger.
                                zeroAngleTouch = Vector2.TransformNormal(zeroAngleTouch, Matrix.CreateRotationZ(-(float)vessel.AngularVelocity * dampK));
                                TapWantedAngle = Math.Atan2(zeroAngleTouch.Y, zeroAngleTouch.X);
                            } break;
                        case enRotationBehavior.WHEEL_STILE:
                            {
                               
                                TapWantedAngle = Math.Atan2(touchFromCentre.Y, touchFromCentre.X);
                                // Wrapped to [−π, π] so the difference taken from TapStartAngle in
                                // Update does not jump at the ±π seam.
                                TapWantedAngle = MathHelper.WrapAngle((float)TapWantedAngle);
                                wantAngle = TapWantedAngle;
                            } break;
                    }
                    break;
                case TouchState.Finished:
                    TapStarted = false;
                    break;
            }

            // For FOLLOW_FINGER the overlay lines are rebuilt on every gesture event; DrawCourse
            // then skips its own line building while such a tap is active.
            switch (RotationBehavior)
            {
                case enRotationBehavior.FOLLOW_FINGER:
                    {
                        var right = vessel.Position.Right;
                        right.X = -right.X;
                        Matrix m = Matrix.CreateLookAt(new Vector3(0, 0, 1), Vector3.Zero, right);
                        TapEffect.View = m;

                        Vector3 end = .25f * Vector3.UnitY;
                        // The rudder line is the heading direction turned by how far the finger
                        // has moved from its start angle, a quarter unit long like the heading
                        // line.
                        Vector3 start = .25f * Vector3.TransformNormal(Vector3.UnitY, Matrix.CreateRotationZ((float)(wantAngle - TapStartAngle)));

                        TapLines[0] = new VertexPositionColor(Vector3.Zero, Hud.HudColors.RudderVector);
                        TapLines[1] = new VertexPositionColor(start, Hud.HudColors.RudderVector);

                        TapLines[2] = new VertexPositionColor(Vector3.Zero, Hud.HudColors.HeadVector);
                        TapLines[3] = new VertexPositionColor(end, Hud.HudColors.HeadVector);
                    } break;
            }
        }

        public override void Activate()
        {
            base.Activate();
            // Clears a gesture that was cut off, so it cannot keep driving the rudder after the
            // element is activated again.
            TapStarted = false;
        }

        public override void Update(GameTime gameTime)
        {
            // Buttons show only in button mode; in other modes the drag handlers own the element
            // area.
            buttonLeft.Visible = buttonRight.Visible = ButtonMode;

            base.Update(gameTime);

            KeyboardState kbs = Keyboard.GetState();

            double dt = gameTime.ElapsedGameTime.TotalSeconds;
            // Reset every frame so that the highlight reflects only the sources that act in this
            // frame.
            buttonLeft.ExternalPressed = false;
            buttonRight.ExternalPressed = false;

            // rudderUnclaimed stays true only while no input source has claimed the rudder this
            // frame; the sources below take priority in order: tap, mouse wheel, keys, buttons, and
            // auto-centering runs only if none claimed it.
            bool rudderUnclaimed = freeHelm;
            if (TapStarted)
            {
                rudderUnclaimed = false;
                switch (RotationBehavior)
                {
                    case enRotationBehavior.FOLLOW_FINGER:
                         {
                             float clampAngle = 1;
                             float clampK = 4;
                             // Rate control: the rudder moves at four times the angular offset per
                             // second, capped at 1. An offset of 0.1 gives 0.4 per second; 0.25 or
                             // more gives the full 1 per second.
                             float da = MathHelper.WrapAngle((float)(TapWantedAngle - TapStartAngle));
                             da =  MathHelper.Clamp(da * clampK, -clampAngle, clampAngle);
                             angle += da * (float)dt;

                             // The matching on-screen button is highlighted as feedback for the
                             // direction of the gesture.
                             if (da > 0)
                                 buttonLeft.ExternalPressed = true;
                             if (da < 0)
                                 buttonRight.ExternalPressed = true;

                         } break;
                    case enRotationBehavior.WHEEL_STILE:
                         {
                             float da = MathHelper.WrapAngle((float)(TapWantedAngle - TapStartAngle));
                             float rudderPerWheelAngle = 0.5f;
                             // Position control: the rudder equals half the wheel turn, so a
                             // quarter turn (≈1.571) gives ≈0.785, which the final clamp cuts to
                             // 0.5.
                             angle = da * rudderPerWheelAngle;
                         } break;
                }

            }
            if (platformServices.PreferenceService.MouseWheelMode == enMouseWheelMode.MWM_RUDDER)
            {
                var ms = Mouse.GetState();
                var deltaWheel = ms.ScrollWheelValue - Mouse.GetLastState().ScrollWheelValue;
                if (deltaWheel != 0 && Mouse.Active)
                {
                    // One wheel notch is counted as 120 units, so each notch moves the rudder by 2
                    // × dt.
                    var delta = deltaWheel / 120f;
                    angle += 2f * delta * (float)dt;
                }
                // Claimed even without scrolling, so in this mode the rudder holds its position,
                // and keys, buttons and auto-centering never run.
                rudderUnclaimed = false;
            }

            if (rudderUnclaimed)
            {
                // Holding either Ctrl key halves the key turn rate to 0.5 per second; Left wins
                // when both arrows are held.
                bool slowTurn = (kbs.IsKeyDown(Keys.LeftControl) || kbs.IsKeyDown(Keys.RightControl));
                float turnRate = slowTurn ? 0.5f : 1.0f;
                if (kbs.IsKeyDown(Keys.Left))
                {
                    angle += turnRate * (float)dt;
                    buttonLeft.ExternalPressed = true;
                    rudderUnclaimed = false;
                }
                else if (kbs.IsKeyDown(Keys.Right))
                {
                    angle -= turnRate * (float)dt;
                    buttonRight.ExternalPressed = true;
                    rudderUnclaimed = false;
                }
            }

            if (ButtonMode)
                if (rudderUnclaimed)
                {
                    // On-screen buttons turn at 1 per second and act only when no key claimed the
                    // rudder this frame.
                    float speed = 1;
                    if (buttonLeft.IsPressed)
                    {
                        angle += speed * (float)dt;
                        rudderUnclaimed = false;
                    }
                    else if (buttonRight.IsPressed)
                    {
                        angle -= speed * (float)dt;
                        rudderUnclaimed = false;
                    }
                }

            if (freeHelm)
            {
                // Auto-centering moves toward zero at 1 per second without overshooting: −0.3 with
                // dt 0.016 becomes −0.284, and a value smaller than one step becomes exactly 0.
                if (rudderUnclaimed && !TapStarted)
                {
                    int sign = Math.Sign(angle);
                    angle = Math.Abs(angle);
                    angle -= 1.0f * (float)dt;
                    if (angle < 0)
                    {
                        angle = 0;
                    }
                    angle *= sign;
                }
            }

            // A single final clamp bounds every source, including the absolute drag and
            // wheel-style values.
            angle = MathHelper.Clamp(angle, -MaxRudderAngle, MaxRudderAngle);
        }

        public override void Draw(DrawElementContext context)
        {
            // Children are drawn first, before the visibility check, so the buttons render by
            // their own Visible flags.
            base.Draw(context);

            GraphicsDevice device = context.GraphicsDevice;

            if (!Visible)
                return;

            // Tips are drawn in both modes beside the buttons; the left tip is raised by a button
            // height so it sits at the top edge of the upper button.
            context.DrawTips("TURN RIGHT", "HOLD 'RIGHT'", X + Width / 2, Y + buttonRight.Y, true, RenderInfo);
            context.DrawTips("TURN LEFT", "HOLD 'LEFT'", X + Width / 2, Y + buttonLeft.Y + buttonRight.Height, false , RenderInfo);

            if (ButtonMode)
                return;

            Color color = new Color(10, 50, 90);

            Viewport oldViewport = device.Viewport;
            // The wheel is drawn into its own viewport, built from rectWheel scaled to back-buffer
            // pixels, and the old viewport is restored afterward so later drawing is not confined
            // to it.
            Viewport newViewport = new Viewport((int)(device.PresentationParameters.BackBufferWidth * rectWheel.X), (int)(device.PresentationParameters.BackBufferHeight * rectWheel.Y), (int)(device.PresentationParameters.BackBufferWidth * rectWheel.Width), (int)(device.PresentationParameters.BackBufferHeight * rectWheel.Height));
            device.Viewport = newViewport;

            // The wheel turns twice as far as the rudder, so full rudder 0.5 shows a 1-radian
            // turn, with the unit orthographic projection filling the viewport.
            Matrix rotMatrix = Matrix.CreateRotationX((float)RudderAngle * 2);
            Matrix projection = Matrix.CreateOrthographic(1, 1, -100, 100);
            foreach (ModelMesh mesh in modelWheel.Meshes)
            {
                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.View = Matrix.Identity;
                    effect.Projection = projection;
                    effect.World = rotMatrix;
                    // Colour and alpha are forced onto every mesh effect each frame, which
                    // overrides the model's own material.
                    effect.DiffuseColor = color.ToVector3();
                    effect.Alpha = 0.6f;
                }
                mesh.Draw();
            }

            device.Viewport = oldViewport;
        }

        public void DrawCourse(Matrix viewMatrix, Matrix projectionMatrix, double zoom, GraphicsDevice graphicsDevice)
        {
            // While a FOLLOW_FINGER tap is active, OnRotationDrag owns TapLines, so the lines are
            // not rebuilt here.
            bool draw = !(TapStarted && RotationBehavior != enRotationBehavior.WHEEL_STILE);
            bool needTapEffect = TapStarted;
            if (draw)
            {
                if (Vessel != null)
                    if (RudderAngle != 0 || Math.Abs(Vessel.AngularVelocity) > 0.05)
                    {
                        Vector3 end = Vector3.UnitX;

                        Vector3 start = Vector3.TransformNormal(Vector3.UnitX, Matrix.CreateRotationZ((float)RudderAngle));

                        // With the rudder at zero the rudder line collapses to a point, leaving
                        // only the heading line visible.
                        if (RudderAngle == 0)
                            start = Vector3.Zero;

                        TapLines[0] = new VertexPositionColor(Vector3.Zero, Hud.HudColors.RudderVector);
                        TapLines[1] = new VertexPositionColor(start, Hud.HudColors.RudderVector);
                        TapLines[2] = new VertexPositionColor(Vector3.Zero, IsExeededCourseChangingLimit ? Hud.HudColors.HeadVector16on : Hud.HudColors.HeadVector);
                        TapLines[3] = new VertexPositionColor(end, IsExeededCourseChangingLimit ? Hud.HudColors.HeadVector16on : Hud.HudColors.HeadVector);
                        needTapEffect = true;
                        // Once lines are built here, they are drawn only if the vessel is in a
                        // race.
                        needTapEffect &= Vessel.IsInRace;
                    }
            }
             

            if (needTapEffect)
            {
                float s = 0.25f;
                float displayAspect = RenderInfo.WidthDip / RenderInfo.HeightDip;
                TapEffect.World = Vessel.Position;
                // The lines follow the vessel's position and heading and are scaled to 0.25 ×
                // zoom, so their on-screen length tracks the camera zoom.
                TapEffect.World = Matrix.CreateScale((float)zoom * s) * TapEffect.World;

                TapEffect.Projection = projectionMatrix;
                TapEffect.View = viewMatrix;

                foreach (EffectPass pass in TapEffect.CurrentTechnique.Passes)
                {
                    pass.Apply();

                    // When the element is hidden, only the heading segment (vertices 2–3) is drawn
                    // and the rudder segment is left out.
                    if (Visible)
                        graphicsDevice.DrawUserPrimitives(PrimitiveType.LineList, TapLines, 0, 2);
                    else
                        graphicsDevice.DrawUserPrimitives(PrimitiveType.LineList, TapLines, 2, 1);
                }
            }
        }

        #endregion
    }
}
