/*
 * Runs the race view: it loads the graphics helpers and HUD, turns touch, keyboard and autopilot
 * input into vessel controls each frame, moves the camera, and draws the wind, marks, vessels,
 * rule hints and HUD. The screen manager calls Initialize, then LoadContent, then Activate, before
 * Update and Draw run each frame, and OnExit when leaving. Update and Draw share the game mode's
 * world, the camera, the followed vessel id, the stern-line list and the display toggles. Game
 * events such as penalties, rule changes and results come back through the IClientGameEvents
 * methods, which feed messages and short-lived stern lines into the next Draw calls.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using JalroTo.Client.Logic;
using JalroTo.Client.Sound;
using JalroTo.Logging;
using JalroTo.MG.Hud;
using JalroTo.MG.Hud.Elements;
using JalroTo.MG.Hud.Gestures;
using JalroTo.MG.Input;
using JalroTo.MG.Navigation;
using JalroTo.MG.Platform;
using JalroTo.MG.Render;
using Keyboard = JalroTo.MG.Input.Keyboard;

namespace JalroTo.MG.Screens
{
	public class GameScreen : IScreen, IClientGameEvents
	{
		/// <summary>
		/// The graphics helpers are created with the screen but get their content only in
		/// LoadContent, so none of them can draw before it has run.
		/// </summary>
		readonly VesselGraphics vesselGraphics = new VesselGraphics();
		private readonly WindGraphics windGraphics = new WindGraphics();
		private readonly MarkGraphics markGraphics = new MarkGraphics();
		private readonly AdGraphics adGraphics = new AdGraphics();
		private readonly TimeLostGraphics timeGraphics = new TimeLostGraphics();
		private readonly HUDGraphics hudGraphics = new HUDGraphics();
		private readonly IPlatformServices platformServices;
		private JalroToScreenManager game;
		private IGameMode gameMode;
		private GameTime lastGameTime;
		private SpriteBatch spriteBatch;

		/// <summary>
		/// Human, camera and player controls are child elements of hudComponent and are created in
		/// LoadContent, because their constructors need its RenderInfo.
		/// </summary>
		private Human human;
		private PlayerControlsPanel playerControls;
		private HudViewDrawableGameComponent hudComponent;
		private HudViewController hudController;
		/// <summary>
		/// Toggled by the Delete key; it adds rule diagnostics, safe-leeward areas, collision
		/// points and proper courses for every vessel.
		/// </summary>
		private bool FullInfoMode;
		/// <summary>
		/// Toggled by the H key and also writable by Controller.GetCamera; it hides the human,
		/// camera and player controls, the ad and the mark list.
		/// </summary>
		private bool HideControls;
		/// <summary>
		/// World point the camera centers on when no vessel is followed; it is kept equal to the
		/// followed vessel's position so a later pan starts from there.
		/// </summary>
		private Vector3 FreeCamera;
		private Vector3 FreeCameraStartDrag;
		/// <summary>
		/// Used as the rudder angle only when the human control reports exactly zero.
		/// </summary>
		private float TapRudder;
		private Camera camera;

		private bool bPause;
		/// <summary>
		/// Null means manual control; a non-null autopilot replaces the whole control state in
		/// Update until it reports IsOn false.
		/// </summary>
		private IAutopilot autoPilot;

		/// <summary>
		/// Depth and culling states are built once in Initialize and reused for every pass in Draw.
		/// </summary>
		private DepthStencilState dssDepthEnable;
		private DepthStencilState dssDepthDisable;
		private RasterizerState rsCullingNone;
		private RasterizerState rsCullingCCW;
		/// <summary>
		/// Set while the loading dialog is shown, so the dialog is hidden exactly once after
		/// loading succeeds.
		/// </summary>
		bool hideProgressDlgIfSuccess;

		public GameScreen(IPlatformServices platformServices)
		{
			this.platformServices = platformServices;
		}

		public IGameMode GameMode
		{
			get { return gameMode; }
			// If the HUD controller already exists the new mode is passed on at once; otherwise
			// LoadContent passes it on after creating the controller.
			set
			{
				gameMode = value;
				if (hudController != null)
					hudController.GameMode = value;
			}
		}

		/// <summary>
		/// Penalty text shown by the HUD; Update clears it once world time passes OtherMessageStop.
		/// </summary>
		private string OtherMessage = "";
		private double OtherMessageStop = 100000;
		/// <summary>
		/// Id of the vessel the camera follows when the player has none; -1 means no vessel, and
		/// the cast to ushort elsewhere turns it into 65535.
		/// </summary>
		private int ViewVessel = -1;
		private VibrationFeedback vibrationFeedback = new VibrationFeedback();
		private bool firstActivation = true;
		/// <summary>
		/// Cleared by the finish panel's Watch tap; Draw then hides the finish panel.
		/// </summary>
		private bool bViewFinishTable = true;
		/// <summary>
		/// Passed to hudComponent.Draw; it is restarted on Activate and on F1.
		/// </summary>
		private Stopwatch viewTipsStopwatch = new Stopwatch();

		/// <summary>
		/// When set, it can end the game and override the camera center, zoom, control visibility
		/// and followed vessel each frame.
		/// </summary>
		public ExpositionController Controller { get; set; }

		public void Initialize(JalroToScreenManager game)
		{
			this.game = game;
			vibrationFeedback.Initialize ();

			// Depth test and depth writes on, used for marks and vessel hulls.
			dssDepthEnable = new DepthStencilState();
			dssDepthEnable.DepthBufferEnable = true;
			dssDepthEnable.DepthBufferWriteEnable = true;

			// Depth test and writes off, used for flat overlays such as wind, waves, shadows and
			// lines.
			dssDepthDisable = new DepthStencilState();
			dssDepthDisable.DepthBufferEnable = false;
			dssDepthDisable.DepthBufferWriteEnable = false;

			rsCullingNone = new RasterizerState();
			rsCullingNone.CullMode = CullMode.None;

			rsCullingCCW = new RasterizerState();
			rsCullingCCW.CullMode = CullMode.CullCounterClockwiseFace;
		}

		public void LoadContent()
		{
			LogManager.GetLogger("Game screen").Debug("Star Load content");
			// The HUD component is created first and kept hidden until the first successful
			// Update; its RenderInfo is needed by the human, camera and player controls below.
			hudComponent = new HudViewDrawableGameComponent(game, platformServices);
			hudComponent.Visible = false;
			hudController = new HudViewController(hudComponent, game.SoundManager);
			// Covers a GameMode assigned before content was loaded, when the setter could not
			// forward it.
			if (gameMode != null)
				hudController.GameMode = gameMode;
			hudComponent.LoadContent();

			human = new Human(game, hudComponent.RenderInfo, platformServices);
			human.Name = "human";

			camera = new Camera(game, hudComponent.RenderInfo, platformServices);
			camera.Name = "camera";
			hudController.Camera = camera;
			hudComponent.AddChild(human);
			hudComponent.AddChild(camera);

			ContentManager Content = game.Content;
			GraphicsDevice device = game.GraphicsDevice;
			spriteBatch = new SpriteBatch(device);

			vesselGraphics.LoadContent(Content, device);
			windGraphics.LoadContent(Content, device);
			markGraphics.LoadContent(Content, device);
			adGraphics.LoadContent(Content, hudComponent, device);
			timeGraphics.LoadContent(Content, device);

			camera.LoadContent(Content);
			human.LoadContent(Content);

			hudGraphics.LoadContent(Content, platformServices.DeviceInfoService.ScreenDensity);
			hudController.Attach();
			vibrationFeedback.LoadContent(Content);

			playerControls = new PlayerControlsPanel(game, hudComponent.RenderInfo);
			playerControls.Name = "playerControls";
			hudComponent.AddChild(playerControls);

			camera.Center = Vector3.Zero;
			// One camera update at the origin before any frame, so the camera has computed state
			// before the first Update.
			camera.Update(new GameTime());

			// HUD taps are wired last, after every element they use exists.
			hudComponent.TopPanelExitTap += OnExitTap;
			hudComponent.FinishPanel.ExitTap += OnExitFinishTableTap;
			hudComponent.FinishPanel.WatchTap += OnWatchTap;
			hudComponent.PenaltyTap += OnPenaltyTap;
			hudComponent.AutopilotTap += OnAutopilotTap;
			hudComponent.RootElement.Tap += OnTapMap;
			hudComponent.RootElement.CanStartDrag += OnCanStartDragMap;
			hudComponent.RootElement.Drag += OnDragMap;
			LogManager.GetLogger("Game screen").Debug("Stop Load content");
		}

		private void OnExitTap(object sender, EventArgs e)
		{
			game.DoExit();
		}

		/// <summary>
		/// Leaves the race from the finish table, first asking for an app rating when there is no
		/// join-race response, the world exists and the player finished first, or second in a race
		/// with more than three vessels.
		/// </summary>
		private void OnExitFinishTableTap(object sender, EventArgs e)
		{
			if (game.GameServerConnection.State.JoinRaceResponse == null && gameMode.World != null)
			{
				var playerState = gameMode.World.GetVessel (gameMode.PlayerVesselId);
				if (playerState != null && playerState.Vessel != null)
				{
					var playerVessel = playerState.Vessel;
					if (playerVessel.RaceState.EndRacePosition == 1 ||
					    (playerVessel.RaceState.EndRacePosition == 2 && gameMode.World.VesselCount > 3))
					{
						platformServices.RateThisAppForm();
					}
				}
			}
			// Exit happens whether or not the rating form was shown.
			game.DoExit();
		}

		private void OnWatchTap(object sender, EventArgs e)
		{
			bViewFinishTable = false;
		}

		/// <summary>
		/// Starts a recovery autopilot for a penalty, but only when no autopilot is active, so it
		/// never replaces a running one.
		/// </summary>
		private void OnPenaltyTap(object sender, EventArgs e)
		{
			if (autoPilot == null)
				autoPilot = new AutopilotRecover(true);
		}

		/// <summary>
		/// Toggles the normal autopilot; a tap while any autopilot, including a recovery one, is
		/// active turns it off.
		/// </summary>
		private void OnAutopilotTap(object sender, EventArgs e)
		{
			if (autoPilot == null)
				autoPilot = new Autopilot();
			else autoPilot = null;
		}
		/// <summary>
		/// Selects the in-race vessel nearest the tap for the camera to follow, or clears the
		/// selection when none is hit.
		/// </summary>
		private void OnTapMap(object sender, TapEventArgs e)
		{
			Matrix projection = this.camera.ProjectionMatrix;
			Matrix view = this.camera.ViewMatrix;
			GraphicsDevice device = game.GraphicsDevice;
			foreach (ClientVesselState vesselState in gameMode.World)
			{
				Vessel vessel = vesselState.Vessel;
				if (vessel.IsInRace)
				{
					Vector3 worldCoord = vessel.Position.Translation;
					// Hit radius in pixels grows with screen width and shrinks with zoom: a
					// 1280-pixel back buffer at zoom 160 gives 5 * 1280 / 160 = 40 pixels.
					float radius = 5 * device.PresentationParameters.BackBufferWidth / camera.Zoom;
					Vector2 screenCoord = Math3DHelper.GetScreenCoord(worldCoord, view, projection, device);

                    // The first vessel in world order inside the radius wins, even if a later one
                    // is closer.
                    if ((screenCoord - e.TapPoint).Length() < radius)
					{
						e.IsProcessed = true;
						ViewVessel = vessel.Id;
						return;
					}
				}
			}
			// A tap that hits no vessel stops following, and the camera falls back to FreeCamera.
			ViewVessel = -1;
		}

		/// <summary>
		/// Every drag on the root element is accepted, so map drags always reach OnDragMap.
		/// </summary>
		private void OnCanStartDragMap(object sender, DragEventArgs dragArgs)
		{
			dragArgs.CurDraggingElement = (BaseElement)sender;
			dragArgs.IsProcessed = true;
		}

		/// <summary>
		/// With a player vessel, drags steer it through the human control; without one, they pan
		/// the free camera.
		/// </summary>
		private void OnDragMap(object sender, DragEventArgs e)
		{
			if (gameMode.PlayerHasVessel)
			{
				var playerVessel = gameMode.World.GetVessel(gameMode.PlayerVesselId).Vessel;
				if (playerVessel != null)
				{
					human.OnRotationDrag(playerVessel, e);
					e.IsProcessed = true;
					return;
				}
			}

			switch (e.State)
			{
				case TouchState.Start:
					FreeCameraStartDrag = FreeCamera;
					break;
				case TouchState.InProgress:
					// Converts pixels to world units: zoom 160 on a 1280-pixel-wide view gives
					// 0.125, so an 80-pixel drag to the right moves the camera 10 units in
					// negative X.
					float scale = camera.Zoom / hudComponent.RenderInfo.WidthPixels;
					// The offset is measured from the drag start and added to the camera position
					// saved at Start, so it does not build up from frame to frame.
					var mapDragVector = new Vector3(e.CurPosition - e.StartPosition, 0) * scale;
					mapDragVector.X = -mapDragVector.X;
					FreeCamera = FreeCameraStartDrag + mapDragVector;
					break;
				case TouchState.Finished:
					break;
			}

			e.IsProcessed = true;
		}

		public void UnloadContent()
		{
			hudComponent.UnloadContent();
		}

		/// <summary>
		/// Prepares a new race; returns false and changes nothing else when the game mode fails to
		/// initialize.
		/// </summary>
		public bool Activate()
		{
			if (GameMode != null && !GameMode.Init(game.SailSounds, this, game.Polars))
			{
				return false;
			}

			HideControls = false;
			hudComponent.Activate();
			ViewVessel = -1;
			FreeCamera = Vector3.Zero;
			FreeCameraStartDrag = Vector3.Zero;
			autoPilot = null;
			hudComponent.Autopilot = false;
			hudComponent.Penalted = false;
			viewTipsStopwatch.Restart();
			bViewFinishTable = true;

			game.SoundManager.PlayBackgroundSound();

			// Every race starts at the same zoom, whatever the previous race ended with.
			camera.Zoom = 160;

			platformServices.OnActivateWanted();

			// Shows the reason text from the wind-helper settings for 5 units when it is
			// non-empty.
			if (gameMode.WindHelpersMode.Reason != null && gameMode.WindHelpersMode.Reason != "")
				game.ShowMessageBox(gameMode.WindHelpersMode.Reason, 5);

			hudController.Activate();
			hudComponent.Activate();
			timeGraphics.Activate();
			firstActivation = false;
			hudController.RaceName = "Race";
			return true;
		}

		/// <summary>
		/// Runs one frame of game logic: loading, exit checks, input and autopilot, world update,
		/// horn volume, camera placement and penalty text, in that order.
		/// </summary>
		public void Update(GameTime gameTime, TouchCollection touches)
		{
            // While loading, only the progress dialog is updated; if it no longer exists the
            // screen exits, and the rest of the frame is skipped.
            if (!gameMode.GameLoadingState.Successed)
            {
                bool dlgExists = game.ShowProgressDlg(gameMode.GameLoadingState.Stage,
                        gameMode.GameLoadingState.Progress);
                hideProgressDlgIfSuccess = true;
                if (!dlgExists)
                    game.DoExit();
                return;
            }

			if (hideProgressDlgIfSuccess && gameMode.GameLoadingState.Successed)
			{
                game.HideProgressDlg();
                hideProgressDlgIfSuccess = false;
			}
			// The controller can end the game from the world state before any input is handled.
			if (Controller != null && Controller.IsNeedGameExit(gameMode.World))
			{
				game.DoExit();
				return;
			}
			hudComponent.Update(gameTime, touches);
			lastGameTime = gameTime;

			// The HUD becomes visible only here, after loading has succeeded.
			hudComponent.Visible = true;
			// The steering element shows only for manual control of an own vessel with controls
			// shown.
			bool humanVisible = (autoPilot == null);
			humanVisible &= gameMode.PlayerHasVessel;
			humanVisible &= !HideControls;
			human.Visible = humanVisible;
			camera.Visible = !HideControls;
			playerControls.Visible = !HideControls;
			hudComponent.ControlsVisible(gameMode.PlayerHasVessel, !(autoPilot == null), HideControls);
			hudComponent.Autopilot = !(autoPilot == null);
			hudComponent.PenaltyBlink = (autoPilot == null);

			GraphicsDevice device = game.GraphicsDevice;
			SoundEffect.MasterVolume = platformServices.PreferenceService.MasterVolume;

			double elapsedSeconds = gameTime.ElapsedGameTime.TotalSeconds;

			// The HUD control state is applied first so the game mode has controls even when the
			// player has no vessel; the block below replaces it when one exists.
			gameMode.SetControls(hudController.GetControlState());
			ClientVesselState vstate = gameMode.World.GetVessel(gameMode.PlayerVesselId);
			Vessel focusVessel = null;
			if (vstate != null)
				focusVessel = vstate.Vessel;

			if (vstate != null)
			{
				VesselControlState controlState = hudController.GetControlState();
				// The human drag control sets the rudder, with TapRudder used only when that
				// rudder is exactly zero.
				controlState.RudderAngle = (float)human.RudderAngle;
				if (controlState.RudderAngle == 0)
					controlState.RudderAngle = TapRudder;

				if (autoPilot != null)
				{
					autoPilot.Vessel = vstate.Vessel;
					// The autopilot returns a full control state that replaces the manual one;
					// once it reports off it is dropped, so manual control comes back next frame.
					controlState = autoPilot.Update(elapsedSeconds, gameMode.World.World);
					if (!autoPilot.IsOn())
						autoPilot = null;

				}
				gameMode.SetControls(controlState);
                // Records how far the requested rudder differs from the vessel's current rudder.
                timeGraphics.AddRudderMismatch(controlState.RudderAngle, vstate.Vessel.ControlState.RudderAngle);
			}
			if (Keyboard.IsPressKey(Microsoft.Xna.Framework.Input.Keys.Delete))
				FullInfoMode = !FullInfoMode;
			if (Keyboard.IsPressKey(Microsoft.Xna.Framework.Input.Keys.H))
				HideControls = !HideControls;
			// In timeline playback the step comes from the fixed target frame time and is then
			// adjusted by the player controls.
			if (!gameMode.PlayerHasVessel && gameMode.IsTimeLine)
			{
				elapsedSeconds = game.TargetElapsedTime.TotalSeconds;
				elapsedSeconds = playerControls.DeltaTime(elapsedSeconds);
				// A negative step is a backward move in the timeline; stern lines tied to later
				// world times are cleared.
				if (elapsedSeconds < 0)
				{
					ViewSternLines.Clear();
				}
			}
			else playerControls.Visible = false;
			// Advances the world by the step chosen above, which in timeline mode may be zero or
			// negative.
			gameMode.Update(elapsedSeconds);

			// Horn volume is the loudest horn of any vessel inside the camera view, fading with
			// distance from the camera center.
			float hornVolume = 0;
			foreach (ClientVesselState vesselState in gameMode.World)
			{
				if (vesselState.Vessel.IsHorn)
				{
					if (camera.IsPointInCamera(vesselState.Vessel.Position.Translation))
					{
						float distFromCenter = (vesselState.Vessel.Position.Translation - camera.Center).Length();
						// At distance 30 this gives 0.7; at 150 the lerp gives -0.5, which the
						// clamp raises to 0.1, so a visible horn is never silent.
						float horVol = MathHelper.Lerp(1, 0, distFromCenter / 100);
						horVol = MathHelper.Clamp(horVol, 0.1f, 1);
						hornVolume = Math.Max(hornVolume, horVol);
					}
				}
			}
			// A volume of zero means no horn is visible, which turns the horn sound off.
			game.SoundManager.OnHornStateChanged(hornVolume != 0, hornVolume);

			// Without an own vessel, the HUD shows the vessel chosen by tapping.
			if (focusVessel == null || !gameMode.PlayerHasVessel)
			{
				vstate = gameMode.World.GetVessel((ushort)ViewVessel);
				if (vstate != null)
					focusVessel = vstate.Vessel;
			}
			hudController.RaceName = gameMode.RaceName;
			hudController.Update(gameTime, gameMode.World.World, focusVessel);
			Vector3 centerWorld = Vector3.Zero;
			// Camera center priority: own vessel, then the followed vessel, then the free camera;
			// following copies the position into FreeCamera.
			if (focusVessel != null && gameMode.PlayerHasVessel)
			{
				centerWorld = focusVessel.Position.Translation;
				FreeCamera = centerWorld;
			}
			else if (gameMode.World.GetVessel((ushort)ViewVessel) != null)
			{
				centerWorld = gameMode.World.GetVessel((ushort)ViewVessel).Vessel.Position.Translation;
				FreeCamera = centerWorld;
			}
			else
				centerWorld = FreeCamera;
			camera.Center = centerWorld;
			camera.Update(gameTime);
			// The controller may move the camera after the normal placement, so the camera is
			// updated a second time with its values.
			if (Controller != null)
			{
				float zoom = camera.Zoom;
				Controller.GetCamera(GameMode.World, ref centerWorld, ref zoom, ref HideControls, ref ViewVessel);
				camera.Center = centerWorld;
				camera.Zoom = zoom;
				camera.Update(gameTime);
			}
			if (focusVessel != null && focusVessel.RaceState.IsPenalted)
			{
				// Shows the rule of the most recent penalty, the last entry in the list.
				Penalty penalty = focusVessel.RaceState.Penalties[focusVessel.RaceState.Penalties.Count - 1];
				hudComponent.PenaltyText = string.Format(System.Globalization.CultureInfo.InvariantCulture, "Rule {0}", penalty.Rule);
			}
			vibrationFeedback.Update (gameTime, focusVessel, device);
			Keyboard.GetState ();
			if (Keyboard.IsPressKey (Microsoft.Xna.Framework.Input.Keys.F1)) {
				viewTipsStopwatch.Restart ();
			}

			// Clears the penalty message once its stop time has passed.
			if (gameMode.World.World.WorldTime > OtherMessageStop)
				OtherMessage = "";
			vesselGraphics.Update ();
		}

		/// <summary>
		/// Returns false and keeps the screen when the game mode refuses to leave the race;
		/// otherwise it hides dialogs, stops sounds and exits the mode.
		/// </summary>
		public bool OnExit()
		{
			if (!gameMode.LeaveRace())
			{
				return false;
			}
			game.HideProgressDlg();
			game.HideMessageBox();
			game.SoundManager.StopAll();
			hudComponent.Visible = false;
			gameMode.Exit();
			return true;
		}


		/// <summary>
		/// Draws the frame in layers: wind, ad, marks and mark aids, waves, shadows, wind-shadow
		/// areas, stern lines, rule courses, hulls, horns, collision points, then sprite text and
		/// the HUD on top.
		/// </summary>
		public void Draw(GameTime gameTime)
		{
			GraphicsDevice device = game.GraphicsDevice;


			// The &= means the finish panel only ever gets hidden here, never shown; showing it is
			// left to the HUD.
			this.hudComponent.FinishPanel.Visible &= this.bViewFinishTable && Controller == null;
			// The background is cleared on every frame, including while loading, when nothing else
			// is drawn.
			device.Clear(HudColors.GameBackground);
            if (!gameMode.GameLoadingState.Successed)
            {
                return;
            }

			// The focus vessel is the player's, or in timeline mode the tapped one; a null vstate
			// means no vessel is in focus.
			ClientVesselState vstate = gameMode.World.GetVessel(gameMode.PlayerVesselId);
			if (vstate == null)
				vstate = gameMode.World.GetVessel((ushort)ViewVessel);
			human.Vessel = (vstate != null) ? vstate.Vessel : null;
			if (vstate != null)
				human.IsExeededCourseChangingLimit = Race.IsExeededCourseChangingLimit(human.Vessel, gameMode.World.World);
			Matrix projection = this.camera.ProjectionMatrix;
			Matrix view = this.camera.ViewMatrix;

			// Every pass sets depth and culling state first, because each helper may leave the
			// device in any state.
			device.DepthStencilState = dssDepthDisable;
			device.RasterizerState = rsCullingNone;
			// Caps the number of wind squares drawn per frame at 200.
			int maxWindSquares = 200;
			windGraphics.Draw(gameMode.Wind, maxWindSquares, view, projection, device);

			device.DepthStencilState = dssDepthDisable;
			device.RasterizerState = rsCullingNone;
			if (!HideControls)
				adGraphics.Draw(device, hudComponent.HudRenderInfo);

			Mark selectedMark = null;
			Dictionary<uint, Mark> marks = null;
			if (vstate != null)
			{
				// With a focus vessel, only the marks visible from its next mark are drawn.
				marks = gameMode.World.World.GetVisibleMarks(vstate.Vessel.RaceState.NextMark);
			}
			else // Time line
			{
				// Without a focus vessel, the marks visible from every in-race vessel's next mark
				// are merged, keeping the first entry for each mark id.
				marks = new Dictionary<uint, Mark>();
				foreach(ClientVesselState otherState in gameMode.World)
				{
					Vessel vessel = otherState.Vessel;
					if (vessel.IsInRace) 
					{
						Dictionary<uint, Mark> theseMarks = gameMode.World.World.GetVisibleMarks(vessel.RaceState.NextMark);
						foreach(KeyValuePair<uint, Mark> pair in theseMarks)
						{
							if(!marks.ContainsKey(pair.Key)) {
								marks.Add(pair.Key, pair.Value);
							}
						}
					}
				}
			}
			if (marks != null)
			{
				device.DepthStencilState = dssDepthEnable;
				device.RasterizerState = rsCullingNone;
				if (marks != null)
				{
					short nextMarkId = -1;
					if (vstate != null)
						nextMarkId = vstate.Vessel.RaceState.NextMark;
					foreach (var keyValuePair in marks)
					{
						Mark mark = keyValuePair.Value;
						// Mark color: light green by default, yellow for the focus vessel's next
						// mark, gray while waiting for racers; after the start every mark is
						// yellow.
						Color color = Color.LightGreen;
						if (keyValuePair.Key == nextMarkId)
						{
							color = Color.Yellow;
							selectedMark = mark;
						}
						if (gameMode.World.World.RaceState == RaceState.WaitingForRacers)
							color = Color.Gray;
						if (gameMode.World.World.RaceState == RaceState.Started)
							color = Color.Yellow;

						markGraphics.Draw(mark, color, gameTime, view, projection, device, spriteBatch);
					}
				}
				else if (gameMode.World.World.RaceState == RaceState.Started || gameMode.World.World.RaceState == RaceState.WaitingForRacers)
				{
					Mark startGate = gameMode.World.World.GetStartGate();
					if (startGate != null)
						markGraphics.Draw(startGate, Color.Yellow, gameTime, view, projection, device, spriteBatch);
				}
				else
				{
					Mark finishGate = gameMode.World.World.GetFinishGate();
					if (finishGate != null)
						markGraphics.Draw(finishGate, Color.Yellow, gameTime, view, projection, device, spriteBatch);
				}
				// The focus vessel's next mark also gets its zone pass, course guide and laylines
				// drawn.
				if (selectedMark != null)
				{
					device.DepthStencilState = dssDepthDisable;
					device.RasterizerState = rsCullingNone;
					int insideMarkZone = 0;
					if (vstate != null)
						insideMarkZone = vstate.Vessel.RaceState.InsideMarkZone;

					markGraphics.DrawPass(selectedMark, selectedMark.ZoneRadius, Color.Yellow, insideMarkZone, gameTime, view, projection, device);
					// The course guide uses 0.65 of the zoom in X and that divided by the aspect
					// ratio in Y: at 1280x720 and zoom 160 that is 104 and about 58.5.
					float gameScreenRatio = 1.0f * device.PresentationParameters.BackBufferWidth / device.PresentationParameters.BackBufferHeight;
					float zoom_X_coef = 0.65f;
					float zoom_Y_coef = 0.65f;

					markGraphics.DrawMarkCourse(selectedMark, (vstate != null) ? vstate.Vessel : null, Color.Yellow, gameTime, camera.Zoom * zoom_X_coef, camera.Zoom * zoom_Y_coef / gameScreenRatio, view, projection);
					markGraphics.DrawLayline(selectedMark, gameMode.Wind, gameTime, view, projection, device);
				}
				device.DepthStencilState = dssDepthDisable;
				device.RasterizerState = rsCullingNone;
				foreach (ClientVesselState vesselState in gameMode.World)
				{
					Vessel vessel = vesselState.Vessel;
					if (vessel.IsInRace)
						vesselGraphics.DrawBoatWaves(vessel, gameMode.World.World.WorldTime, view, projection, device);
				}
				if (gameMode.WindHelpersMode.Shadows)
				{
					foreach (ClientVesselState vesselState in gameMode.World)
					{
						Vessel vessel = vesselState.Vessel;
						if (vessel.IsInRace)
						{
							// A wind shadow is skipped when the vessel ignores non-ANM vessels and
							// the world marks it as non-ANM relative to the focus vessel, or when
							// it ignores penalized vessels and is penalized.
							if (!vessel.Settings.WindShadowIgnoreNonANM ||
								vstate == null ||
								vstate.Vessel == null ||
								!gameMode.World.World.IsNonANMVessel(vstate.Vessel, vessel))
							{
								if (!vessel.Settings.WindShadowIgnorePenalted || !vessel.RaceState.IsPenalted)
								{
									vesselGraphics.DrawWindShadow(vessel, gameTime, view, projection, device);
								}

							}
						}
					}
				}
				foreach (ClientVesselState vesselState in gameMode.World)
				{
					Vessel vessel = vesselState.Vessel;
					if (vessel.IsInRace)
						vesselGraphics.DrawAO(vessel, gameTime, view, projection, device);
				}
				// Stern lines expire by world time or when their vessel is gone; removing one
				// steps the index back so the next entry is not skipped.
				for (int i = 0; i < ViewSternLines.Count; i++)
				{
					ViewSternLine sternLine = ViewSternLines[i];
					ClientVesselState vesselState = gameMode.World.GetVessel(sternLine.VesselId);
					if (gameMode.World.World.WorldTime > sternLine.StopTime || vesselState == null)
					{
						ViewSternLines.RemoveAt(i);
						i--;
					}
					else
					{
						vesselGraphics.DrawSternLine(vesselState.Vessel, sternLine.Length, sternLine.Color, gameTime, view, projection, device);
					}
				}

				if (FullInfoMode)
				{
					foreach(ClientVesselState vesselState in gameMode.World)
					{
						Vessel vessel = vesselState.Vessel;
						vesselGraphics.DrawSafeLeeward(vessel, view, projection, device);
					}
				}

				if (gameMode.World.World.RaceState == RaceState.Started)
				{
					// After the start, the focus vessel's proper course shows if rule 17 applies
					// to it against any vessel, and another vessel's shows if its rule 17 applies
					// against the focus vessel.
					bool rule17MyVesselCase = false;
					if (vstate != null && !vstate.Vessel.RaceState.IsPenalted)
					{
						foreach (ClientVesselState vesselState in gameMode.World)
						{
							rule17MyVesselCase |= vstate.Vessel.RaceState.IsRule17apply(vesselState.Vessel.Id);
						}
					}
					foreach (ClientVesselState vesselState in gameMode.World)
					{
						Vessel vessel = vesselState.Vessel;
						if (!vessel.RaceState.IsPenalted)
						{
							bool isRule17On = false;
							if (vstate != null)
							{
								if (vessel == vstate.Vessel) isRule17On = rule17MyVesselCase;
								else isRule17On = vessel.RaceState.IsRule17apply(vstate.Vessel.Id);
							}
							// Full-info mode shows every unpenalized in-race vessel's proper
							// course.
							if (isRule17On || FullInfoMode)
								if (vessel.IsInRace)
									vesselGraphics.DrawProperCourse(vessel, view, projection, camera.Zoom, device);
						}
					}
				}
				device.DepthStencilState = dssDepthEnable;
				device.RasterizerState = rsCullingNone;
				foreach (ClientVesselState vesselState in gameMode.World)
				{
					// Vessel colors arrive as packed values and are turned into RGB vectors with
					// components from 0 to 1 for the vessel shader.
					Color hullPacked = new Color ();
					hullPacked.PackedValue = vesselState.HullColor;
					Vector3 hullColor = hullPacked.ToVector3();

					Color mainSailPacked = new Color ();
					mainSailPacked.PackedValue = vesselState.MainColor;
					Vector3 mainSailColor = mainSailPacked.ToVector3();

					Color spinnakerPacked = new Color ();
					spinnakerPacked.PackedValue = vesselState.SpinnakerColor;
					Vector3 spinSailColor = spinnakerPacked.ToVector3();

					Vessel vessel = vesselState.Vessel;
					if (!vessel.IsInRace)
						continue;
					bool falseStart = Race.IsFalseStart(vessel, gameMode.World.World);

					Race.enMatchResult matchResult = Race.enMatchResult.UNDEFINED;
					// The rule match against the focus vessel is worked out only within 40 units,
					// compared as squared distance against 1600, only after the start and only
					// when the focus vessel is not penalized.
					if (vstate != null && vessel != vstate.Vessel && gameMode.World.World.RaceState != RaceState.WaitingForRacers)
						if (!vstate.Vessel.RaceState.IsPenalted)
						{
							float dist = (vessel.Position.Translation - vstate.Vessel.Position.Translation).LengthSquared();
							if (dist < 40 * 40)
							{
								string rule = "";
								matchResult = Race.MatchVessels(vessel, vstate.Vessel, gameMode.World.World, ref rule);
							}
						}
					vesselGraphics.Draw(vessel, matchResult, falseStart, gameMode.World.World.WorldTime, hullColor, mainSailColor, spinSailColor, view, projection, device);
				}

				device.DepthStencilState = dssDepthDisable;
				device.RasterizerState = rsCullingNone;
				foreach (ClientVesselState vesselState in gameMode.World)
				{
					Vessel vessel = vesselState.Vessel;
					vesselGraphics.DrawHorn(vessel, gameTime, view, projection, device);
				}

				device.DepthStencilState = dssDepthDisable;
				device.RasterizerState = rsCullingCCW;
				if (FullInfoMode)
				{
					foreach (ClientVesselState vesselState in gameMode.World)
					{
						Vessel vessel = vesselState.Vessel;
						vesselGraphics.DrawCollisionPoints(vessel, view, projection, device);
					}
				}
				// The focus vessel's collision points are drawn even outside full-info mode.
				if (vstate != null)
				{
					vesselGraphics.DrawCollisionPoints(vstate.Vessel, view, projection, device);
				}

				// All text below is batched into one sprite batch, ended before the HUD component
				// draws.
				spriteBatch.Begin();

				{
					List<ClientVesselState> vesselsSorted = new List<ClientVesselState>();
					foreach (ClientVesselState otherState in gameMode.World)
					{
						vesselsSorted.Add(otherState);
					}
					// Orders vessels by ascending points, or after the race ends by the reverse of
					// the distance-to-finish comparison; places count down from the list size, so
					// the last vessel in the list gets place 1.
					vesselsSorted.Sort((state1, state2) =>
						{
							if (gameMode.World.World.RaceState == RaceState.Ended)
							{
								var dist1 = gameMode.World.World.GetVesselDistanceToFinish(state1.Vessel);
								var dist2 = gameMode.World.World.GetVesselDistanceToFinish(state2.Vessel);
								return -DistanceToFinish.Compare(dist1, dist2);
							}
							return Math.Sign(state1.Points - state2.Points);
						}
					);
					int infoLine = 0;
					int place = vesselsSorted.Count + 1;
					foreach (ClientVesselState otherState in vesselsSorted)
					{
						string vesselName = otherState.ShortName(10);
						// The place drops for every vessel, including ones not in race, while
						// infoLine rises only for vessels actually listed.
						place--;

						string text = "";
						Vessel vessel = otherState.Vessel;
						if (vessel.IsInRace)
						{
							// Full-info mode appends the rule relation between this vessel and the
							// focus vessel: rule match, zone, 18.2 priority, rule 15, clear ahead
							// or astern, overlap side and rule 17.
							if (vstate != null && FullInfoMode)
							{
								if (vstate != null && vessel != vstate.Vessel && gameMode.World.World.RaceState != RaceState.WaitingForRacers)
								{
									string rule = "";
									Race.enMatchResult matchResult = Race.MatchVessels(vessel, vstate.Vessel, gameMode.World.World, ref rule);
									if (matchResult != Race.enMatchResult.UNDEFINED)
									{
										text += " (rule " + rule + ")";
									}
									if (vessel.RaceState.InsideMarkZone != 0)
									{
										text += string.Format (" (zone{0})", vessel.RaceState.InsideMarkZone);
									}
									bool myRule18Priority = vstate.Vessel.RaceState.IsRule18priority(vessel.Id);
									if (myRule18Priority)
									{
										text += " (You have 18.2 prior)";
									}
									bool theirRule18Priority = vessel.RaceState.IsRule18priority(vstate.Vessel.Id);
									if (theirRule18Priority)
									{
										text += " (This have 18.2 prior)";
									}
									var r15 = Race.Rule15(vessel, vstate.Vessel, gameMode.World.World);
									if (r15 == Race.enMatchResult.MASTER)
									{
										text += " (master by 15)";
									}
									if (r15 == Race.enMatchResult.SLAVE)
									{
										text += " (slave by 15)";
									}
									if (Race.IsClearAstern(vessel, vstate.Vessel))
									{
										text += " (clear ashtern)";
									}
									if (Race.IsClearAstern(vstate.Vessel, vessel))
									{
										text += " (clear ahead)";
									}
									if (Race.IsOverlapped(vstate.Vessel, vessel))
									{
										// Overlapped vessels in the same zone of the same next
										// mark are labeled inside or outside; otherwise same-tack
										// overlaps are labeled windward or leeward.
										if (vstate.Vessel.RaceState.InsideMarkZone != 0 && 
										    vstate.Vessel.RaceState.InsideMarkZone == vessel.RaceState.InsideMarkZone && 
											vstate.Vessel.RaceState.NextMark == vessel.RaceState.NextMark)
										{
											Mark nextMark = gameMode.World.World.GetMark(vessel.RaceState.NextMark);
											if (Race.IsInside(vessel, vstate.Vessel, nextMark, vstate.Vessel.RaceState.InsideMarkZone))
											{
												text += " (inside)";
											}
											else
											{
												text += " (outside)";
											}
										}
										else
										if (vstate.Vessel.Tack == vessel.Tack)
										{
											if (Race.IsLeeward(vstate.Vessel, vessel))
											{
												text += " (windward)";
											}
											else
											{
												text += " (leeward)";
											}
										}
										else text += " (overlap:diff.tacks)";
									}
									if (vstate.Vessel.RaceState.IsRule17apply(vessel.Id))
									{
										text += " (r17apply)";
									}
								}
							}
							if (FullInfoMode)
							{
								if (!vessel.IsApproachingToNextMark(gameMode.World.World))
								{
									text += " (!ANM)";
								}
								if (!vessel.IsMoveAroundMark(gameMode.World.World.GetMark(vessel.RaceState.NextMark), vessel.RaceState.InsideMarkZone))
								{
									text += " (!MAM)";
								}
								if (!vessel.IsRotateAroundMark(gameMode.World.World.GetMark(vessel.RaceState.NextMark), vessel.RaceState.InsideMarkZone))
								{
									text += " (!RAM)";
								}
								if (gameMode.World.World.RaceState != RaceState.WaitingForRacers && Race.IsAboveProperCourse(vessel, gameMode.World.World))
								{
									text += " (above p.c.)";
								}
								if (Race.IsExeededCourseChangingLimit(vessel, gameMode.World.World))
								{
									text += " (exeeded course changing limit)";
								}
								if (Race.IsRule15(vessel, gameMode.World.World))
								{
									text += " (rule 15 is on)";
								}
								text = "id=" + vessel.Id + " " + text;
							}
							Color textColor = Color.Aqua;
							if (vstate != null && vessel == vstate.Vessel)
							{
								textColor = Color.Yellow;
							}
							hudGraphics.DrawVesselName(vesselName,
													otherState.Vessel.Position,
													textColor.ToVector3(),
													view, projection, device, spriteBatch);
							// During the race the short name is listed; after it ends the full
							// name is used.
							string vesselInfo = string.Format("{0}. {1}", place, vesselName);
							if (gameMode.World.World.RaceState == RaceState.Ended)
								vesselInfo = string.Format("{0}. {1}", place, otherState.FullName(10));
							// The list is placed just right of the camera element, scaled by
							// screen density and flipped against the back-buffer height; with
							// controls hidden it starts at x 10.
							float x = 2 * camera.X + camera.Width;
							x *= hudComponent.RenderInfo.ScreenDensity.Density;
							if (HideControls)
								x = 10;
							float y = camera.Y + camera.Height / 2;
                            y *= hudComponent.RenderInfo.ScreenDensity.Density;
							y = device.PresentationParameters.BackBufferHeight - y;
							// Subtracting half the world's vessel count centers the list lines
							// around the chosen y.
							hudGraphics.DrawVesselInfo(x, y, infoLine - gameMode.World.World.Vessels.Count / 2, vesselInfo, text, textColor.ToVector3(), view, projection, device, spriteBatch);
							infoLine++;
						}
					}
				}


				if (gameMode.World.World.RaceState != RaceState.Ended && !HideControls)
				{
					// Lists every mark's description left of the human control, colored by role;
					// upper marks are yellow-green and marks with a special rule role are yellow.
					for (int i = 0; i < gameMode.World.World.TotalMarksCount; i++)
					{
						Mark mark = gameMode.World.World.GetMark(i);
						string text = mark.Description;
						Color color = Color.Aqua;
						if (mark.IsUpperMark)
							color = Color.YellowGreen;
						if (mark.RuleRole != Mark.enRuleRole.NORMAL)
							color = Color.Yellow;
						float textWidth = hudComponent.RenderInfo.WidthDip - human.X - human.Width;
						float x = (human.X - textWidth) * hudComponent.RenderInfo.ScreenDensity.Density;
						float y = (human.Y + human.Height / 2) * hudComponent.RenderInfo.ScreenDensity.Density;
						y = device.PresentationParameters.BackBufferHeight - y;
						// The line offset TotalMarksCount / 2 - i - 1 centers the list vertically:
						// with 4 marks the offsets run 1, 0, -1, -2.
						hudGraphics.DrawMarkInfo(x, y, gameMode.World.World.TotalMarksCount / 2 - i - 1, text, color.ToVector3(),
												view, projection, device, spriteBatch);
					}
				}
				if (vstate != null && gameMode.WindHelpersMode.Polar && vstate.Vessel.IsInRace)
				{
					device.DepthStencilState = dssDepthDisable;
					device.RasterizerState = rsCullingNone;
					vesselGraphics.DrawPolar(vstate.Vessel, gameMode.Wind, gameTime, view, projection, device);
				}
				hudGraphics.Draw(gameMode.World.World, gameTime, (vstate == null) ? null : vstate.Vessel, OtherMessage, FullInfoMode, view,projection, device, spriteBatch);
				hudGraphics.DrawRaceName (gameMode.RaceName, device, spriteBatch);
				// The HUD penalty state follows the focus vessel, with the remaining time given as
				// recover time minus current world time.
				if (vstate != null)
				{
					hudComponent.Penalted = vstate.Vessel.RaceState.IsPenalted;
					if (hudComponent.Penalted)
						hudComponent.TimeToRecover = vstate.Vessel.RaceState.TimeToRecover - gameMode.World.World.WorldTime;
				} else
					hudComponent.Penalted = false;
				vibrationFeedback.Draw (device);

				// The sprite batch is ended before the HUD, course and time-lost drawing, which
				// draw after and over it.
				spriteBatch.End();
				hudComponent.Draw(gameTime, viewTipsStopwatch);
				human.DrawCourse(view, projection, camera.Zoom, device);

				timeGraphics.Draw(this.game.GameServerConnection, hudComponent.HudRenderInfo, device);
			}
		}

		public void ShowConnecting()
		{

		}

		public void ShowRace()
		{

		}

		/// <summary>
		/// Non-empty server messages are shown for 10 units; null or empty text is ignored.
		/// </summary>
		public void ShowServerMessage(string text)
		{
			if (text != null && text != "")
				game.ShowMessageBox(text, 10);
		}

		public void ShowResults(IDictionary<RacerResultPosition, string> raceResults, int myPosition)
		{
            this.hudController.ShowResults(raceResults, myPosition);           
		}

		/// <summary>
		/// A short-lived line drawn from a vessel's stern when a rule state changes; it is removed
		/// once world time passes StopTime.
		/// </summary>
		private class ViewSternLine
		{
			public double StopTime;
			public ushort VesselId;
			public double Length;
			public Color Color;
		}
		private List<ViewSternLine> ViewSternLines = new List<ViewSternLine>();

		/// <summary>
		/// Shows which vessel got a penalty and for which rule for the next 10 units of world time.
		/// </summary>
		public void ShowPenalty(ushort vesselId, string ruleId)
		{
			OtherMessageStop = gameMode.World.World.WorldTime + 10;
			OtherMessage = string.Format("{0} -> Rule {1}", gameMode.World.GetVesselName(vesselId), ruleId);
		}

		/// <summary>
		/// Adds a stern line only when the focus vessel, the player's or in timeline mode the
		/// followed one, is one of the two vessels involved.
		/// </summary>
		public void ShowRuleStateChanged(ushort vesselId, ushort oponentId, string ruleId, int state)
		{
			ClientVesselState focusState = gameMode.World.GetVessel(gameMode.PlayerVesselId);
			if (focusState == null && gameMode.IsTimeLine)
				focusState = gameMode.World.GetVessel((ushort)ViewVessel);
			ClientVesselState vesselState = gameMode.World.GetVessel(vesselId);
			ClientVesselState opponentState = gameMode.World.GetVessel(oponentId);
			if (vesselState == null || opponentState == null)
				return;
			if (focusState == null)
				return;
			if (focusState.Vessel.Id == vesselId || focusState.Vessel.Id == oponentId)
			{
				Color color = Color.White;
				// For rule 17 the line is attached to the opponent and drawn light blue; rule 18.2
				// lines are yellow and all others white.
				if (ruleId == "17")
				{
					color = Color.LightBlue;
					vesselId = oponentId;
				}
				if (ruleId == "18.2")
				{
					color = Color.Yellow;
				}
				ViewSternLine sternLine = new ViewSternLine();
				// The line lasts one unit of world time and is as long as the current distance
				// between the two vessels.
				sternLine.StopTime = gameMode.World.World.WorldTime + 1;
				sternLine.VesselId = vesselId;
				sternLine.Length = (vesselState.Vessel.Position.Translation - opponentState.Vessel.Position.Translation).Length();
				sternLine.Color = color;
				ViewSternLines.Add(sternLine);
			}
		}

		/// <summary>
		/// Shows the keyboard control summary in a message box for 1.0 units.
		/// </summary>
		public void ShowHelp()
		{
			game.ShowMessageBox("Controls:\n" +
                                "Left/Right - turn\n" +
                                "Up/Down - zoom\n" +
                                "Tab - gennaker\n" +
                                "Space - free sails\n" + "Enter - horn", 1.0f);
		}
	}
}
