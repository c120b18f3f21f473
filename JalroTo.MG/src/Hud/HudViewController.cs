/*
 * Connects game state to a HUD view. Each Update pushes race time, laps, wind and speed readings,
 * penalties, finish-panel state, the start countdown and sail/spinnaker feedback into the view.
 * GetControlState reads the HUD buttons back into a vessel control state. Attach and Detach
 * subscribe and unsubscribe the view's events and sync the zoom slider with the camera. Flags make
 * the finish-panel setup and the countdown start happen once per race phase. Camera must be set
 * before Attach, and GameMode before GetControlState.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using JalroTo.Client.Logic;
using JalroTo.MG.Hud.HudElements;
using JalroTo.MG.Navigation;
using JalroTo.MG.Sounds;

namespace JalroTo.MG.Hud
{
    public class HudViewController
    {
        private readonly IHudView hudView;
        IGameMode gameMode;

        /// <summary>
        /// Holds the last spinnaker state sent to the view, so SetRealSpinnakerState is called only
        /// when the state changes.
        /// </summary>
        private OnOffState prevSpinnakerState;
        /// <summary>
        /// Cleared on WaitingForRacers and in Activate, so the finish panel is set up again at the
        /// next Prestarted.
        /// </summary>
        private bool isFinishPanelInit;
        /// <summary>
        /// Set when the countdown animation starts and cleared once the race has started, so the
        /// countdown fires once per start.
        /// </summary>
        private bool isCountdownStarted;

        /// <summary>
        /// Режим игры. Получить актуальные данные из режима - HudViewController.GameMode.World
        /// </summary>
        public IGameMode GameMode
        {
            get { return gameMode; }
            set { gameMode = value; }
        }

        public HudViewController(IHudView hudView, SailSounds sailSounds)
        {
            // Only sailSounds is checked; hudView is used on the following lines without a check.
            if (sailSounds == null) throw new ArgumentNullException("sailSounds");

            this.hudView = hudView;
            hudView.SailSounds = sailSounds;
        }

        public Camera Camera { get; set; }

        public string RaceName { get; set; }

        /// <summary>
        /// Requires Camera to be set.
        /// </summary>
        private void OnZoomChanged(object sender, EventArgs e)
        {
            Camera.Zoom = ToCameraZoom(hudView.ZoomPos);
        }

        /// <summary>
        /// Maps the slider range 0..1 onto camera zoom 1000..10: 0 gives 1000, 0.5 gives 505 and 1
        /// gives 10.
        /// </summary>
        private float ToCameraZoom(float normalized)
        {
            return 10 + (1 - normalized)*990;
        }

        /// <summary>
        /// The inverse of ToCameraZoom: 505 gives 0.5. A camera zoom outside 10..1000 gives a value
        /// outside 0..1.
        /// </summary>
        private float FromCameraZoom(float cameraZoom)
        {
            return 1 - (cameraZoom - 10)/990;
        }

        /// <summary>
        /// Finds the vessel through GameMode, not through the arguments passed to Update.
        /// </summary>
        public VesselControlState GetControlState()
        {
            var vessel = GetPlayerVessel();
            
            if (vessel != null)
            {
                // Starts from the vessel's control state and overrides the free-sails, spinnaker
                // and horn fields with the HUD button states.
                var result = vessel.ControlState;
                result.FreeSails = hudView.FreeSailsButtonControlState;
                result.SetSpinnaker = GetSpinnakerControlState();
                result.Horn = hudView.HornButtonControlState;
                return result;
                
            }
            else return new VesselControlState();
        }

        /// <summary>
        /// world must not be null because it is used unconditionally. playerVessel may be null; the
        /// vessel-dependent parts then leave the view unchanged.
        /// </summary>
        public void Update(GameTime engineTime, World world, Vessel playerVessel)
        {
            UpdateFinishPanel(world);
            UpdateTopPanel(world, playerVessel);
            UpdateBottomPanel(playerVessel);
            UpdatePenalties(playerVessel, world.WorldTime);
            ProcessCountdown(engineTime, world);

            if (playerVessel != null)
            {
                if (prevSpinnakerState != playerVessel.SpinnakerState)
                {
                    hudView.SetRealSpinnakerState(playerVessel.SpinnakerState);
                    prevSpinnakerState = playerVessel.SpinnakerState;
                }

                // Sent every frame, unlike the spinnaker state.
                hudView.SetRealFreeSailsState(playerVessel.FreeSailsState);
            }
        }

        private void ProcessCountdown(GameTime engineTime, World world)
        {
            switch (world.RaceState)
            {
                case RaceState.Prestarted:
                    if (!isCountdownStarted)
                    {
                        // Converts the remaining world time onto the engine clock. For example,
                        // with start 100 and world time 96.5, the countdown ends 3.5 seconds after
                        // the current TotalGameTime.
                        double secondsBeforeStart = world.StartTime - world.WorldTime;
                        if (secondsBeforeStart < 5) // старт анимации стартового таймера. 
                        {
                            hudView.StartCountdown(engineTime, engineTime.TotalGameTime.TotalSeconds + secondsBeforeStart);
                            isCountdownStarted = true;
                        }
                    }
                    break;
                case RaceState.Started:
                    // Other race states leave the flag as it is.
                    isCountdownStarted = false;
                    break;
            }
        }

        private void UpdateTopPanel(World world, Vessel playerVessel)
        {
            UpdateRaceTime(world);

            if (playerVessel != null)
            {
                // A negative NextMark is shown as 0, so -1 with 5 marks displays "0/5".
                int displayMark = playerVessel.RaceState.NextMark;
                if (displayMark < 0)
                {
                    displayMark = 0;
                }

                hudView.LapsText = string.Format(CultureInfo.InvariantCulture, "{0}/{1}", displayMark, world.TotalMarksCount);
            }            
        }

        /// <summary>
        /// Hides the finish panel and forces it to be set up again at the next Prestarted.
        /// </summary>
        public void Activate()
        {
            IFinishPanelView finishPanel = hudView.FinishPanel;
            finishPanel.Visible = false;
            isFinishPanelInit = false;
        }
            
        private void UpdateFinishPanel(World world)
        {
            IFinishPanelView finishPanel = hudView.FinishPanel;

            switch (world.RaceState)
            {
                case RaceState.WaitingForRacers:
                    finishPanel.Visible = false;
                    isFinishPanelInit = false;
                    break;

                case RaceState.Prestarted:
                    if (!isFinishPanelInit)
                    {
                        // Sets up one row per vessel present when the pre-start phase begins.
                        hudView.FinishPanel.Init(world.GetVessels().Count);
                        hudView.FinishPanel.RaceName = RaceName;
                        isFinishPanelInit = true;
                    }
                    break;
            }
        }

        public void ShowResults(IDictionary<RacerResultPosition, string> raceResults, int myPosition)
        {
            IFinishPanelView finishPanel = hudView.FinishPanel;
            finishPanel.Visible = true;

            // Each result is marked as the player's row when its position equals myPosition.
            IEnumerable<RaceResultPositionUiDto> dtos = raceResults.Select(x => CreateRacePosUiDto(x.Key, x.Value, myPosition));
            finishPanel.RaceResultPositions = dtos.ToArray();
        }

        private RaceResultPositionUiDto CreateRacePosUiDto(RacerResultPosition srcPos, string name, int playerPos)
        {
            return new RaceResultPositionUiDto
            {
                IsPlayer = srcPos.position == playerPos,
                Name = name,
                Position = srcPos.position,
                RaceTime = TimeSpan.FromSeconds(srcPos.raceTime), 
                Reason = srcPos.reason
            };
        }

        private void UpdateBottomPanel(Vessel playerVessel)
        {
            if (playerVessel != null)
            {
                hudView.WindSpeed = string.Format(CultureInfo.InvariantCulture, "{0:N1} kts", playerVessel.DebugWindSpeed);
                // Converts the angle from radians to degrees and drops the sign, so -0.5236 rad
                // shows as "30°".
                hudView.WindAngle = string.Format(CultureInfo.InvariantCulture, "{0:N0}°", Math.Abs(MathHelper.ToDegrees((float)playerVessel.AngleToWind)));
                hudView.VesselSpeed = string.Format(CultureInfo.InvariantCulture, "{0:N1} kts", playerVessel.Velocity);
            }
        }
            
        private bool GetSpinnakerControlState()
        {
            // Transitional states report their target, so On2Off counts as off and Off2On counts
            // as on.
            switch (hudView.SpinnakerButtonState)
            {
                case OnOffState.Off:
                case OnOffState.On2Off:
                    return false;
 
                case OnOffState.On:
                case OnOffState.Off2On:
                    return true;
            }

            // Any other enum value throws.
            throw new InvalidOperationException();
        }

        private void UpdatePenalties(Vessel vessel, double worldTime)
        {
            if (vessel != null)
            {
                hudView.PenaltyCount = vessel.RaceState.Penalties.Count;
                if (vessel.RaceState.IsPenalted)
                {
                    // Only the most recent penalty is shown. Remaining time = its start + its
                    // duration - now; for example 40 + 15 - 47 = 8 shows "08sec".
                    var penalty = vessel.RaceState.Penalties.Last();

                    hudView.PenaltyRuleText = penalty.Rule.ToString();

                    hudView.PenaltyElapsedTimeText = string.Format("{0:00}sec", 
                        penalty.WorldTime + penalty.Duration - worldTime);
                }
                else
                {
                    // Both texts are cleared when there is no active penalty; PenaltyCount is
                    // still updated.
                    hudView.PenaltyRuleText = string.Empty;
                    hudView.PenaltyElapsedTimeText = string.Empty;
                }
            }
        }

        private void UpdateRaceTime(World world)
        {
            switch (world.RaceState)
            {
                case RaceState.Prestarted:
                    {
                        // Time left before the start, shown in red: start 120 with world time 110
                        // shows 10 seconds.
                        TimeSpan countdownTime = TimeSpan.FromSeconds(world.StartTime - world.WorldTime);
                        hudView.TimeColor = Color.Red;
                        hudView.TimeText = HudFormatHelper.FormatRaceTime(countdownTime);
                    }
                    break;

                case RaceState.Started:
                    // Time elapsed since the start, shown in white.
                    TimeSpan raceTime = TimeSpan.FromSeconds(world.WorldTime - world.StartTime);
                    hudView.TimeColor = Color.White;
                    hudView.TimeText = HudFormatHelper.FormatRaceTime(raceTime);
                    break;

                default:
                    hudView.TimeColor = Color.White;
                    hudView.TimeText = "--:--:--";
                    break;
            }
        }

        private Vessel GetPlayerVessel()
        {
            ClientVesselState vesselState = gameMode.World.GetVessel(gameMode.PlayerVesselId);
            // A missing vessel state gives a null vessel, which GetControlState turns into a
            // default control state.
            return vesselState == null ? null : vesselState.Vessel;
        }

        public void Attach()
        {
            // Syncs the slider to the camera before subscribing to ZoomChanged, so the initial
            // value is not pushed back to the camera.
            hudView.ZoomPos = FromCameraZoom(Camera.Zoom);

            hudView.WheelChanged += OnWheelChanged;
            hudView.ZoomChanged += OnZoomChanged;

            hudView.TopPanelExitTap += OnExitTap;
            hudView.FinishPanel.ExitTap += OnExitTap;
            hudView.FinishPanel.WatchTap += OnWatchTap;
        }

        /// <summary>
        /// Removes exactly the handlers that Attach added. Calling Attach twice without a Detach in
        /// between subscribes every handler twice.
        /// </summary>
        public void Detach()
        {
            hudView.WheelChanged -= OnWheelChanged;
            hudView.ZoomChanged -= OnZoomChanged;

            hudView.TopPanelExitTap -= OnExitTap;
            hudView.FinishPanel.ExitTap -= OnExitTap;
            hudView.FinishPanel.WatchTap -= OnWatchTap;
        }

        private void OnExitTap(object sender, EventArgs e)
        {
        }

        private void OnWatchTap(object sender, EventArgs e)
        {
        }

        private void OnWheelChanged(object sender, EventArgs e)
        {
        }
    }     
}
