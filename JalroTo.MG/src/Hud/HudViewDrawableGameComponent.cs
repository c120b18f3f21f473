/*
 * Builds and owns the in-race HUD: top and bottom info panels, the right-lane sail, horn,
 * autopilot and penalty buttons, an exit button, the countdown, the finish panel and a message
 * box. All of them are laid out once in LoadContent from hudRenderInfo and Game.Content. Race
 * logic drives the view through IHudView, where setters push text, colors and states into child
 * elements and getters read button states back. Taps on child buttons are re-raised as this view's
 * own events, with the view as sender. Every member that reaches a child element needs LoadContent
 * to have run first, because the children are assigned only in CreateLayout.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using JalroTo.Client.Logic;
using JalroTo.MG.Hud.Controls;
using JalroTo.MG.Hud.Elements;
using JalroTo.MG.Hud.Elements.Animations;
using JalroTo.MG.Hud.Gestures;
using JalroTo.MG.Hud.HudElements;
using JalroTo.MG.Platform;

namespace JalroTo.MG.Hud
{
    public class HudViewDrawableGameComponent : UIDrawableComponent, IHudView
    {
        const float topElementsImportNormalizeScaleCoeff = 0.075f;

        private readonly Slider wheelSlider;
        /// <summary>
        /// May stay null; CreateLayout and ZoomPos check it before use.
        /// </summary>
        private VerticalSliderElement leftSlider;
        private VerticalSliderElement rightSlider;
        private MessageBoxElement messageBox;
        private SpinnakerButton spinnakerButton;
        private FreeSailsButton freeSailsButton;
        private HornButton hornButton;
        private AutopilotButton autopilotButton;
        private PenaltyButton penaltyButton;
        private SpriteButtonElement exitBtn;
        private TopPanelElement topPanel;
        private BottomPanelElement bottomPanel;
        private FinishPanel finishPanel;
        private CountdownElements countdown;
        /// <summary>
        /// Passed to the countdown when CreateLayout runs, so it has to be set through SailSounds
        /// before LoadContent for the countdown to receive it.
        /// </summary>
        private ISailSounds sailSounds;

        public event EventHandler WheelChanged;
        public event EventHandler ZoomChanged;

        /// <summary>
        /// Raised by the exit button tap, and also reaches the top panel's exit tap for handlers
        /// added through TopPanelExitTap.
        /// </summary>
        public event EventHandler ExitTap;
        public event EventHandler PenaltyTap;
        public event EventHandler AutopilotTap;

        /// <summary>
        /// The autopilot and penalty properties read and write the buttons directly and keep no
        /// copy in the view.
        /// </summary>
        public bool Autopilot
        {
            get { return autopilotButton.Autopilot; }
            set { autopilotButton.Autopilot = value; }
        }

        /// <summary>
        /// Penalty state is represented only by the penalty button's visibility.
        /// </summary>
        public bool Penalted
        {
            get { return penaltyButton.Visible; }
            set { penaltyButton.Visible = value; }
        }

        public double TimeToRecover
        {
            get { return penaltyButton.TimeToRecover; }
            set { penaltyButton.TimeToRecover = value; }
        }

        public bool PenaltyBlink
        {
            get { return penaltyButton.Blink; }
            set { penaltyButton.Blink = value; }
        }

        public string PenaltyText
        {
            get { return penaltyButton.Text; }
            set { penaltyButton.Text = value; }
        }

        /// <summary>
        /// Bottom edge of the bottom panel, for example Y 400 plus Height 80 gives 480.
        /// </summary>
        public float BottomPanelY
        {
            get { return bottomPanel.Y + bottomPanel.Height; }
        }
        public HudViewDrawableGameComponent(Game game, IPlatformServices platformServices)
            : base(game, platformServices)
        {
            wheelSlider = new Slider();
        }
        

        public float WheelPos { get; set; }

        public void LoadContent()
        {
            base.LoadContent();
            CreateLayout();
        }

        public void UnloadContent() { }
        public void Activate()
        {
            base.Activate();
            topPanel.PanelExpandCoeff = 0; // panel should be collapsed at view activation
        }

        /// <summary>
        /// Creation order matters where elements depend on each other: topPanel comes before the
        /// penalty button, and sailSounds is read when the countdown is built.
        /// </summary>
        private void CreateLayout()
        {
            // top ui part
            topPanel = new TopPanelElement(Game.Content, hudRenderInfo);
            topPanel.Name = "topPanel";

            bottomPanel = new BottomPanelElement(Game.Content, hudRenderInfo);
            bottomPanel.Name = "bottomPanel";

            messageBox = MessageBoxBuilder.Build(hudRenderInfo, Game.Content);
            messageBox.Name = "messageBox";


            // right buttons lane
            spinnakerButton = ButtonsBuilder.BuildSpinnakerButton(hudRenderInfo, Game.Content);
            spinnakerButton.Name = "spinnakerBtn";
            freeSailsButton = ButtonsBuilder.BuildFreeSailsButton(hudRenderInfo, Game.Content);
            freeSailsButton.Name = "freeSailsBtn";
            hornButton = ButtonsBuilder.BuildHornButton(hudRenderInfo, Game.Content);
            hornButton.Name = "hornButton";
            autopilotButton = ButtonsBuilder.BuildAutopilotButton(hudRenderInfo, Game.Content);
            autopilotButton.Name = "autoPilotBtn";
            autopilotButton.AutopilotTap += OnAutopilotTap;
            // topPanel must already exist here, because the penalty button is placed using the top
            // panel's collapsed Y.
            penaltyButton = ButtonsBuilder.BuildPenaltyButton(hudRenderInfo, Game.Content, topPanel.CollapsedY);
            penaltyButton.Name = "penaltyBtn";
            penaltyButton.Tap += OnPenaltyTap;

            // left buttons lane
            var buttonPos = ButtonsBuilder.CalculateButtonPos(hudRenderInfo);
            var atlasTex = Game.Content.Load<Texture2D>("Textures/GameButtonsAtlas");
            var normalTextureSrc = new Rectangle(0, 288, 126, 42);
            var selectedTextureSrc = new Rectangle(126, 288, 126, 42);
            // The disabled look reuses the same atlas sub-rectangle as the selected look.
            var disabledTextureSrc = new Rectangle(126, 288, 126, 42);
            exitBtn = new SpriteButtonElement(hudRenderInfo, atlasTex, normalTextureSrc, selectedTextureSrc, disabledTextureSrc);
            exitBtn.Name = "exitBtn";
            float margin = buttonPos.Left / 2;
            exitBtn.Width = buttonPos.Left + buttonPos.Diameter;
            // Height keeps the width-to-height ratio given by TexAspect.
            exitBtn.Height = exitBtn.Width * exitBtn.TexAspect;
            exitBtn.X = margin;
            exitBtn.Y = hudRenderInfo.HeightDip - exitBtn.Height - margin;
            exitBtn.Tap += OnExitTap;
            AddChild(exitBtn);

            finishPanel = new FinishPanel(hudRenderInfo, Game.Content);
            finishPanel.Name = "finishPanel";

            countdown = new CountdownElements(Game.Content, hudRenderInfo, sailSounds);
            countdown.Name = "countDown";

            AddChild(topPanel);
            AddChild(bottomPanel);
            AddChild(spinnakerButton);
            AddChild(freeSailsButton);
            AddChild(hornButton);
            AddChild(autopilotButton);
            AddChild(penaltyButton);
            AddChild(countdown);
            if (leftSlider != null)
            {
                AddChild(leftSlider);
            }
            AddChild(finishPanel);
            AddChild(messageBox);
        }


        private void CreateLeftSlider()
        {
            if (leftSlider != null)
            {
                leftSlider = new VerticalSliderElement(hudRenderInfo);
                leftSlider.Name = "leftSlider";
                leftSlider.X = 12;
                leftSlider.Y = 30;
                leftSlider.PositionChanged += OnZoomChanged;
            }

            var sliderLeftModel = Game.Content.Load<Model>("Models/sliderLeft");
            var sliderLeftElement = new ModelElement(hudRenderInfo, sliderLeftModel) 
            {
                BoundingBox = new Helpers.Aabb2(- 62.9958f / 1000, - 0.5f,  62.9958f / 1000,  0.5f),
                
            };
            sliderLeftElement.ScaleToWidthAspect(44);
            sliderLeftElement.DiffuseColor = HudColors.Blue.ToVector3();
            if (leftSlider != null)
            {
                leftSlider.Width = sliderLeftElement.Width;
                leftSlider.Height = sliderLeftElement.Height;
                leftSlider.AddChild(sliderLeftElement);
                leftSlider.Bar = sliderLeftElement;

                var sliderMarker = Game.Content.Load<Model>("Models/sliderMarker");
                var sliderMarkerElement = new ModelElement(hudRenderInfo, sliderMarker) 
                {
                    BoundingBox = new Helpers.Aabb2(-0.5f, -270.363f / 1000, 0.5f,  270.363f / 1000),
                };
                sliderMarkerElement.ScaleToWidthAspect(30);
                sliderMarkerElement.TouchAreaAddCoeff = 1.5f;
                sliderMarkerElement.X = (leftSlider.Width - sliderMarkerElement.Width) / 2;
                sliderMarkerElement.Y = 0;
                sliderMarkerElement.DiffuseColor = Color.White.ToVector3();
                leftSlider.AddChild(sliderMarkerElement);
                leftSlider.Marker = sliderMarkerElement;
                leftSlider.MarkerStartY = 55;
                leftSlider.MarkerFinishY = 281;
                leftSlider.Position = 0.5f;
            }
        }

        /// <summary>
        /// Subscribes the handler to both the top panel's exit tap and this view's ExitTap, so it
        /// fires for either exit control. It dereferences topPanel, so subscribe only after
        /// LoadContent.
        /// </summary>
        public event EventHandler TopPanelExitTap
        {
            add 
            { 
                topPanel.ExitTap += value;
                ExitTap += value;
            }
            remove
            {
                topPanel.ExitTap -= value;
                ExitTap -= value;
            }
        }
        /// <summary>
        /// Re-raises with this view as sender and empty args. Unlike the penalty and exit relays,
        /// it leaves e.IsProcessed unset.
        /// </summary>
        private void OnAutopilotTap(object sender, TapEventArgs e)
        {
            if (AutopilotTap != null)
                AutopilotTap(this, EventArgs.Empty);
        }

        private void OnPenaltyTap(object sender, TapEventArgs e)
        {
            // Sets IsProcessed on the tap before relaying it as PenaltyTap.
            e.IsProcessed = true;
            if(PenaltyTap != null)
                PenaltyTap(this, EventArgs.Empty);
        }
        private void OnExitTap(object sender, TapEventArgs e)
        {
            e.IsProcessed = true;
            if (ExitTap != null)
                ExitTap(this, EventArgs.Empty);
        }

        /// <summary>
        /// Explicit IHudView members are reachable only through an IHudView reference.
        /// </summary>
        string IHudView.TimeText
        {
            set 
            {
                topPanel.TimeElement.Text = value;
            }
        }

        Color IHudView.TimeColor
        {
            set 
            {
                topPanel.TimeElement.Color = value;
            }
        }


        /// <summary>
        /// Needs the countdown created by LoadContent, and hands the engine time and race start
        /// time to its animation.
        /// </summary>
        public void StartCountdown(GameTime engineTime, double engineRaceStartTime)
        {
            countdown.Animation.StartCountdown(engineTime, engineRaceStartTime);
        }

        public ISailSounds SailSounds
        {
            set
            {
                sailSounds = value;
            }
        }

        /// <summary>
        /// A positive count shows a red flag and the number. The number stays visible only for two
        /// or more penalties, so a count of 1 shows just the flag. Zero or less shows a gray flag
        /// and hides the number.
        /// </summary>
        int IHudView.PenaltyCount
        {
            set
            {
                if (value > 0)
			    {
				    // начисляем штраф
				    topPanel.TopPenaltyFlag.DiffuseColor = HudColors.Red.ToVector3();
                    topPanel.TopPenaltyFlag.Visible = true;
                    topPanel.PenaltyCountText.Visible = true;
				    topPanel.PenaltyCountText.Color = HudColors.Red;
				    topPanel.PenaltyCountText.Text = value.ToString();
                    topPanel.PenaltyCountText.Visible = value > 1;
			    }
			    else
			    {
				    topPanel.TopPenaltyFlag.Visible = true;
				    topPanel.TopPenaltyFlag.DiffuseColor = HudColors.Gray.ToVector3();
				    topPanel.PenaltyCountText.Visible = false;
			    }
            }
        }

        string IHudView.PenaltyRuleText
        {
            set
            {
            }
        }

        string IHudView.PenaltyElapsedTimeText
        {
            set
            {
                topPanel.PenaltyElapsedTimeText.Text = value;
            }
        }

        string IHudView.LapsText
        {
            set
            {
                topPanel.LapsInfoText.Text = value;
            }
        }

        string IHudView.WindSpeed
        {
            set
            {
                bottomPanel.WindSpeedText.Text = value;
            }
        }

        string IHudView.WindAngle
        {
            set
            {
                bottomPanel.WindAngleText.Text = value;
            }
        }

        string IHudView.VesselSpeed
        {
            set
            {
                bottomPanel.VesselSpeedText.Text = value;
            }
        }

        /// <summary>
        /// While leftSlider is null, the getter returns 0 and the setter does nothing.
        /// </summary>
        float IHudView.ZoomPos 
        {
            get 
            {
                if (leftSlider == null)
                {
                    return 0;
                }
                return leftSlider.Position;
            }
            set 
            {
                if (leftSlider != null)
                {
                    leftSlider.Position = value;
                }             
            } 
        }

        public void ShowMessage(string text)
        {
            // Passes a duration of 0 to messageBox.Show.
            messageBox.Show(text, 0);
        }

        public void ShowMessage(string text, double duration)
        {
            messageBox.Show(text, duration);
        }

        /// <summary>
        /// Reads the same SpinnakerControlState that SetRealSpinnakerState writes.
        /// </summary>
        OnOffState IHudView.SpinnakerButtonState
        {
            get 
            {
                return spinnakerButton.SpinnakerControlState;
            }
        }

        public IFinishPanelView FinishPanel
        {
            get { return finishPanel; }
        }
        void IHudView.SetRealSpinnakerState(OnOffState spinnakerState)
        {
            spinnakerButton.SpinnakerControlState = spinnakerState;
        }

        /// <summary>
        /// Reads ControlState, a different property from the RealVesselState that
        /// SetRealFreeSailsState writes.
        /// </summary>
        bool IHudView.FreeSailsButtonControlState
        {
            get
            {
                return freeSailsButton.ControlState;
            }
        }

        bool IHudView.HornButtonControlState
        {
            get
            {
                return hornButton.ControlState;
            }
        }

        void IHudView.SetRealFreeSailsState(OnOffState freeSailsState)
        {
            freeSailsButton.RealVesselState = freeSailsState;
        }

        /// <summary>
        /// Relays the slider's PositionChanged as ZoomChanged, with this view as sender.
        /// </summary>
        private void OnZoomChanged(object sender, EventArgs e)
        {
            if (ZoomChanged != null)
                ZoomChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Sail and horn buttons need a vessel, autopilot off and hideControls false. The autopilot
        /// button ignores the autopilot flag, so it stays shown while autopilot is on. The exit
        /// button depends only on hideControls, and the penalty button is left untouched.
        /// </summary>
        public void ControlsVisible(bool hasVessel, bool autopilot, bool hideControls)
        {
            spinnakerButton.Visible = hasVessel && !autopilot && !hideControls;
            freeSailsButton.Visible = hasVessel && !autopilot && !hideControls;
            hornButton.Visible = hasVessel && !autopilot && !hideControls;
            autopilotButton.Visible = hasVessel && !hideControls;
            exitBtn.Visible = !hideControls;

        }
    }
}
