/*
 * Runs the MonoGame game loop and keeps a stack of screens; only the top screen is updated and
 * drawn each frame. The constructor builds every screen and pushes the lobby. Initialize and
 * LoadContent then set up each screen, the HUD overlays, the polar data and the server connection
 * before the first activation. Events from the server connection (auth, join, race, listening)
 * drive a few flags that decide whether to save a login token, join after sign-in, or switch to
 * the game screen once listening starts. Screens are left through DoExit, which lets the top
 * screen refuse and ends the game when the stack empties.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;
using JalroTo.Logging;
using JalroTo.MG.Helpers;
using JalroTo.MG.Platform;
using JalroTo.MG.Sounds;

using System.Diagnostics;
#endregion

namespace JalroTo.MG
{
    /// <summary>
    /// Owns every screen instance, the one server connection and the HUD widgets drawn over all
    /// screens, and passes itself to each screen in Initialize.
    /// </summary>
    public class JalroToScreenManager : Game
    {
        readonly JalroTo.MG.Platform.IPlatformServices platformServices;

        public GraphicsDeviceManager graphics;

        /// <summary>
        /// Kept with its own type because Update calls its Update method while no splash is active;
        /// the same object also replaces the base Content property, so every Content.Load goes
        /// through it.
        /// </summary>
        readonly ContentManagerWithCache contentManager;

        JalroTo.MG.Sounds.SailSounds  sailSounds;

        /// <summary>
        /// Every screen built in the constructor, in creation order. Initialize, LoadContent and
        /// UnloadContent walk this list, while screenStack holds only the screens navigated to.
        /// </summary>
        private List<IScreen> allScreens = new List<IScreen>();

        readonly JalroTo.MG.Screens.GameScreen gameScreen;

        readonly JalroTo.MG.Screens.LobbyScreen lobbyScreen;

        readonly JalroTo.MG.Screens.LoginScreen loginScreen;

        readonly SplashScreen splashScreen;
        
        /// <summary>
        /// Navigation history whose top is the active screen. It starts with the lobby.
        /// StartTraining and StartGameScreen push the game screen, LoadContent may push the splash,
        /// and DoExit pops.
        /// </summary>
        private Stack<IScreen> screenStack = new Stack<IScreen>();

        /// <summary>
        /// Null when the stack is empty, which happens only just before Exit after DoExit pops the
        /// last screen.
        /// </summary>
        public IScreen ActiveScreen
        {
            get
            {
                if (screenStack.Count == 0)
                    return null;

                return screenStack.Peek();
            }
        }

        IPolars polars;

        /// <summary>
        /// The same SailSounds object as SoundManager, exposed through the client logic interface
        /// instead of the concrete type.
        /// </summary>
        public JalroTo.Client.Logic.ISailSounds SailSounds
        {
            get
            {
               return sailSounds;
            }
        }

        public IPolars Polars
        {
            get { return polars; }
        }

        public JalroTo.Client.Transport.IGameServerConnection GameServerConnection
        {
            get { return gameServerConnection; }
        }

        public JalroTo.MG.Sounds.SailSounds SoundManager
        {
            get { return sailSounds; }
        }
        
        public JalroToScreenManager(JalroTo.MG.Platform.IPlatformServices platformServices)
        {            
            // Read first and kept for StartTraining's single-player mode and for the settings form
            // opened with the S key.
            settings = platformServices.ReadLaunchSettings();

            this.platformServices = platformServices;
            contentManager = new ContentManagerWithCache(Services, platformServices);

            // Replaced before anything is loaded, so no asset bypasses the cache.
            Content = contentManager;

            sailSounds = new JalroTo.MG.Sounds.SailSounds(platformServices.SoundProvider);
                
            splashScreen = new SplashScreen(platformServices.DeviceInfoService);

            allScreens.Add(splashScreen);

            gameScreen = new JalroTo.MG.Screens.GameScreen(platformServices);
            allScreens.Add(gameScreen);

            lobbyScreen = new JalroTo.MG.Screens.LobbyScreen(platformServices);
            allScreens.Add(lobbyScreen);

            loginScreen = new JalroTo.MG.Screens.LoginScreen(platformServices);
            allScreens.Add(loginScreen);

            // The lobby is the first screen shown, unless the in-game splash branch of LoadContent
            // pushes the splash on top of it.
            screenStack.Push(lobbyScreen);

            graphics = new GraphicsDeviceManager(this);

            // Fixed step of 1/30 s, so Update is targeted about every 33.3 ms;
            // LoadAllScreensExceptSplash turns this off and back on around loading.
            TargetElapsedTime = TimeSpan.FromSeconds(1.0 / 30.0);
            IsFixedTimeStep = true;
                
            Content.RootDirectory = "Content";

            graphics.PreferMultiSampling = true;
            // A phone's GL surface settles on the samples the device offers; DesktopGL asks for 32
            // and gets no device where fewer are offered, so the request is capped at 4.
            graphics.PreparingDeviceSettings += (sender, e) =>
                e.GraphicsDeviceInformation.PresentationParameters.MultiSampleCount =
                    Math.Min(e.GraphicsDeviceInformation.PresentationParameters.MultiSampleCount, 4);

            IsMouseVisible = platformServices.DeviceInfoService.IsMouseVisible;
            graphics.SupportedOrientations = DisplayOrientation.LandscapeLeft | DisplayOrientation.LandscapeRight;
            graphics.IsFullScreen = true;
            // The back buffer is forced to landscape: the smaller window side becomes the height
            // and the larger the width. For example, a 720×1280 client area gives a 1280×720
            // buffer.
            graphics.PreferredBackBufferHeight = Math.Min(Window.ClientBounds.Width, Window.ClientBounds.Height);

            graphics.PreferredBackBufferWidth = Math.Max(Window.ClientBounds.Width, Window.ClientBounds.Height);

            // Built here, but their content is loaded in LoadContent, and Draw uses them every
            // frame.
            perfCounter = new JalroTo.MG.Helpers.PerfCounter();
            networkStatistic = new JalroTo.MG.Helpers.NetworkStatistic();
        }


        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            LogManager.GetDefault().Debug("JalroToScreenManager.Initialize started");

            // Every screen gets this instance before base.Initialize, which in MonoGame runs
            // LoadContent, so no screen loads content before it is initialized.
            foreach (var screen in allScreens)
            {
                screen.Initialize(this);
            }

            // Must exist before base.Initialize, because LoadContent calls its LoadContent and
            // reads its HudRenderInfo and RootElement.
            uiComponent = new UIDrawableComponent(this, platformServices);

            base.Initialize();

            // The constructor always asks for fullscreen, so a toggle is needed only when the
            // saved preference is windowed.
            if (platformServices.PreferenceService.IsFullscreen != graphics.IsFullScreen)
                graphics.ToggleFullScreen();

            spriteBatch = new SpriteBatch(GraphicsDevice);
            // Runs after spriteBatch is created, because the resumer is given that batch.
            SetupSplashOnResume();

            LogManager.GetDefault().Debug("JalroToScreenManager.Initialize finished");            

            // Clears the login and join flags that OnAuthStatusChanged and
            // OnListeningStatusChanged read.
            joinAfterLogin = false;
            userAskedToLogin = false;
            storeAuthTokenWhenSignedIn = false;
            viewIfListening = false;
        }

        private void SetupSplashOnResume()
        {

            Window.SetResumer(new ResumeManager(Services, spriteBatch, "Textures\\splash", 1, 0));
        }


        JalroTo.Client.Transport.IGameServerConnection gameServerConnection;
        JalroTo.Client.Logic.MultiplayerMode multiplayerMode;

        /// <summary>
        /// Null while exposition mode is off. ToggleExposition creates or clears it; Update, Draw
        /// and StartGameScreen read it.
        /// </summary>
        ExpositionController controller;

        /// <summary>
        /// Pushes the game screen and activates it directly, without StartGameScreen, so there is
        /// no splash deferral and the login flags are left untouched.
        /// </summary>
        public void StartTraining()
        {
            JalroTo.Client.Logic.IGameMode gameMode = new JalroTo.Client.Logic.SinglePlayerMode(this.settings);

            gameScreen.GameMode = gameMode;

            screenStack.Push(gameScreen);

            ActiveScreen.Activate();
        }

        public void Connect()
        {
            // The connection and its five event subscriptions are created once. Later calls reuse
            // the same object and only start a new session on it.
            if (gameServerConnection == null)
            {
                gameServerConnection = new JalroTo.Client.Transport.GameServerConnection(contentManager, platformServices.PreferenceService.ServerAddress);
                gameServerConnection.State.NetworkStatusChanged += OnNetworkStatusChanged;
                gameServerConnection.State.AuthStatusChanged += OnAuthStatusChanged;
                gameServerConnection.State.JoinStatusChanged += OnJoinStatusChanged;
                gameServerConnection.State.ListeningStatusChanged += OnListeningStatusChanged;
                gameServerConnection.State.RaceStatusChanged += OnRaceStatusChanged;
            }


            // A missing or whitespace-only saved token starts an anonymous session; otherwise the
            // saved token is offered to the server.
            if (string.IsNullOrWhiteSpace(platformServices.PreferenceService.AuthToken))
            {
                gameServerConnection.AnonimousBegin(platformServices.ClientInfo);
            }
            else
            {
                gameServerConnection.Begin(platformServices.PreferenceService.AuthToken, platformServices.ClientInfo);
            }
        }

        public void Disconnect()
        {
            if (gameServerConnection != null)
            {
                gameServerConnection.End();
                // Dropping the reference makes every handler and public method here return early
                // until Connect builds a new connection.
                gameServerConnection = null;
            }
        }

        /// <summary>
        /// Copies the element's computed screen rectangle field by field into a System.Drawing
        /// rectangle.
        /// </summary>
        System.Drawing.RectangleF GetTouchRectFromTouchEvent(JalroTo.MG.Hud.Elements.BaseElement element)
        {
            var screenRect = element.CalculateScreenRect();

            return new System.Drawing.RectangleF(screenRect.X, screenRect.Y, screenRect.Width, screenRect.Height);
        }
        
        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            base.LoadContent();

            uiComponent.LoadContent();

            JalroTo.MG.Hud.HudRenderInfo hudRenderInfo = uiComponent.HudRenderInfo;

            progressPanel = new JalroTo.MG.Hud.HudElements.ProgressPanelElement(hudRenderInfo, Content);
            // Starts hidden; ShowProgressDlg makes it visible, and its Cancel event sets
            // progressPanelCanceled.
            progressPanel.Visible = false;
            progressPanel.Cancel += OnProgressPanelCancel;

            uiComponent.RootElement.AddChild(progressPanel);

            messageBox = JalroTo.MG.Hud.MessageBoxBuilder.Build(hudRenderInfo, this.Content);
            messageBox.Color = Color.Yellow;

            uiComponent.RootElement.AddChild(messageBox);

            perfCounter.LoadContent(Content, GraphicsDevice);
            networkStatistic.LoadContent(Content, GraphicsDevice); 
            // Loaded before any screen loads, so Polars is already set when the screens load their
            // content.
            LoadPolars();

            mainFont = JalroTo.MG.Hud.HudFonts.RobotoNormal.GetSpriteFont(Content, platformServices.DeviceInfoService.ScreenDensity);

            // IsLoadContentInGameSplash returns false here, so the else branch runs and all
            // screens load synchronously before the first frame.
            if (IsLoadContentInGameSplash)
            {
                // in game splash
                if (splashScreen != null)
                {
                    splashScreen.LoadContentAction = LoadAllScreensExceptSplash;
                }

                splashScreen.LoadContent();

                // On the in-game path, the splash sits above the lobby and StartGameScreen defers
                // requests until it is gone.
                screenStack.Push(splashScreen);    
            }
            else
            {
                splashScreen.LoadContent(); // splashScreen on its own

                LoadAllScreensExceptSplash();
            }            

            // Set before activation, so StartGameScreen calls from now on activate the game screen
            // at once instead of leaving that to this method.
            inited = true;

            if (ActiveScreen != null)
                ActiveScreen.Activate();
        }

        /// <summary>
        /// Opens the server connection and loads sounds and every screen but the splash, with the
        /// fixed time step switched off for the duration and restored afterwards.
        /// </summary>
        private void LoadAllScreensExceptSplash()
        {
            this.IsFixedTimeStep = false;

            Connect();
            sailSounds.LoadContent(Content);

            foreach (var screen in allScreens)
            {
                // The splash is skipped because LoadContent has already loaded it.
                if (screen != splashScreen)
                    screen.LoadContent();
            }

            this.IsFixedTimeStep = true;
        }

        private void LoadPolars()
        {
            // The texture is read once and disposed at the end of the using block.
            using (var polarTex = Content.Load<Texture2D>("Polars/j80polar"))
            {
                // One Color per pixel, filled in row-major order by GetData. For example, a
                // 256×128 texture gives 32768 entries, which FromTexture reads with the same width
                // and height.
                Microsoft.Xna.Framework.Color[] data = new Microsoft.Xna.Framework.Color[polarTex.Width * polarTex.Height];
                polarTex.GetData(data);
                polars = JalroTo.Polars.Polars.FromTexture(data, polarTex.Width, polarTex.Height);
            }
        }

        protected override void UnloadContent()
        {
            foreach (var screen in allScreens)
            {
                screen.UnloadContent();
            }

            sailSounds.UnloadContent();

            base.UnloadContent();
        }

        /// <summary>
        /// Leaves the top screen. For example, with the stack [lobby, game], Escape asks the game
        /// screen's OnExit; if it returns true, the game screen is popped and the lobby is
        /// activated. A second Escape pops the lobby and exits. A false from OnExit leaves the
        /// stack as it is.
        /// </summary>
        public void DoExit()
        {
            if (screenStack.Count == 0)
            {
                this.Exit();
                return;
            }

            IScreen screen = screenStack.Peek();

            if (!screen.OnExit())
                return;

            this.screenStack.Pop();

            if (screenStack.Count == 0)
            {
                this.Exit();
                return;
            }
                    
            ActiveScreen.Activate();
        }
        
        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            // Dispatched first each frame, before any screen or HUD update.
            if (gameServerConnection != null)
                gameServerConnection.State.Dispatch();

            if (ActiveScreen != splashScreen)
            {
                contentManager.Update();

                // A mode that StartGameScreen stored while the splash was active is started on the
                // first frame without the splash. The field is cleared before the call, so the
                // mode starts only once.
                if (gameMode != null)
                {
                    var localGameMode = gameMode;

                    gameMode = null;

                    StartGameScreen(localGameMode);
                }
            }
            
            if (controller != null)
                controller.Update(gameTime.ElapsedGameTime.TotalSeconds, this);

            if (JalroTo.MG.Input.Keyboard.IsPressKey(Keys.X))
                ToggleExposition();

            // Read once and passed to both the HUD and the active screen, so both see the same
            // touches this frame.
            TouchCollection touchCollection = TouchPanel.GetState();

            JalroTo.MG.Input.Keyboard.Active = IsActive;
            JalroTo.MG.Input.Mouse.Active = IsActive;

            if (JalroTo.MG.Input.Keyboard.IsPressKey(Keys.T))
            {
                platformServices.OpenFolder("Textures");
            }

            if (JalroTo.MG.Input.Keyboard.IsPressKey(Keys.Escape))
            {
                DoExit();
            }


            if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed)
            {
                DoExit();
            }

            // The HUD is updated before the active screen.
            uiComponent.Update(gameTime, touchCollection);
                        
            // The stack is checked again because DoExit above may have popped its last screen.
            if (screenStack.Count != 0)
            {
                var activeScreen = screenStack.Peek();
                // Exceptions from the active screen are logged and swallowed so one bad frame does
                // not stop the loop; input state below is still updated.
                try
                {
                    activeScreen.Update(gameTime, touchCollection);
                }
                catch (Exception ex)
                {
                    LogManager.GetDefault().ErrorException("Active screen update failed", ex);
                }
            }

            base.Update(gameTime);

            // In rudder wheel mode, Space ends exposition and, if the game screen is active,
            // leaves it through DoExit.
            if (controller != null && platformServices.PreferenceService.MouseWheelMode == enMouseWheelMode.MWM_RUDDER)
            {
                 if (JalroTo.MG.Input.Keyboard.IsPressKey(Keys.Space))
                    ToggleExposition(true);
            }

            if (JalroTo.MG.Input.Keyboard.IsPressKey(Keys.S))
            {
                platformServices.ShowSettingForm(settings, GameServerConnection);
            }

            // Recorded after every key check of this frame, so the next frame's presses are judged
            // against this state.
            JalroTo.MG.Input.Keyboard.UpdateLastState();
            JalroTo.MG.Input.Mouse.UpdateLastState();
        }


        /// <summary>
        /// Draws in layers, each over the previous one: the active screen or a plain background,
        /// the HUD, the perf and network overlays, the splash when exposition asks for it, then the
        /// LIVE tag.
        /// </summary>
        protected override void Draw(GameTime gameTime)
        {
            if (perfCounter != null)
                perfCounter.Update();

            if (networkStatistic != null)
                networkStatistic.Update(gameServerConnection);

            if (screenStack.Count != 0)
            {
                IScreen activeScreen = screenStack.Peek();

                activeScreen.Draw(gameTime);
            }
            else
            {
                GraphicsDevice.Clear(JalroTo.MG.Hud.HudColors.GameBackground);
            }


            uiComponent.Draw(gameTime, null);
            
            perfCounter.Draw(spriteBatch, mainFont, uiComponent.HudRenderInfo, GraphicsDevice);
            networkStatistic.Draw(spriteBatch, mainFont, uiComponent.HudRenderInfo, GraphicsDevice);

            if (controller != null && controller.IsViewSplashScreen())
                splashScreen.Draw(gameTime);

            if (controller != null)
            {
                if (controller.IsViewLIVE(gameTime.TotalGameTime.TotalSeconds))
                {
                    spriteBatch.Begin();

                    var liveText = String.Format(System.Globalization.CultureInfo.InvariantCulture, "[LIVE]");

                    // Right-aligns the tag with a 10 px margin. For example, with a 1280 px back
                    // buffer and a text 60 px wide, x = 1280 − 70 = 1210, drawn at y = 6.
                    int liveTextX = (int)mainFont.MeasureString(liveText).X + 10;


                    liveTextX = GraphicsDevice.PresentationParameters.BackBufferWidth - liveTextX;

                    Color c = Color.Yellow;

                    spriteBatch.DrawString(mainFont, liveText, new Vector2(liveTextX, 6), c);

                    spriteBatch.End();
                }
            }


            base.Draw(gameTime);
        }

        JalroTo.Client.Logic.WorldSettings settings;

        /// <summary>
        /// Fixed to false here, so LoadContent takes the synchronous path.
        /// </summary>
        protected bool IsLoadContentInGameSplash
        {
            get
            {
                return false;
            }
        }

        UIDrawableComponent uiComponent;

        JalroTo.MG.Hud.HudElements.MessageBoxElement messageBox;

        JalroTo.MG.Hud.HudElements.ProgressPanelElement progressPanel;

        /// <summary>
        /// Shows the text for the given duration; OnJoinStatusChanged uses 10 for rejection
        /// reasons.
        /// </summary>
        public void ShowMessageBox(string text, double duration)
        {
            this.messageBox.Show(text, duration);
        }

        public void HideMessageBox()
        {
            this.messageBox.Visible = false;
        }

        bool progressPanelCanceled;
        /// <summary>
        /// return false if canceled by user
        /// </summary>
        public bool ShowProgressDlg(string text, float progress)
        {
            this.progressPanel.Progress = progress;
            this.progressPanel.MessageText = text;
            this.progressPanel.Visible = true;
            return !this.progressPanelCanceled;
        }

        public void HideProgressDlg()
        {
            this.progressPanel.Visible = false;
            this.progressPanelCanceled = false;
        }

        private void OnProgressPanelCancel(object sender, EventArgs e)
        {
            this.progressPanelCanceled = true;
        }

        SpriteBatch spriteBatch;

        SpriteFont mainFont;

        JalroTo.MG.Helpers.PerfCounter perfCounter;
        JalroTo.MG.Helpers.NetworkStatistic networkStatistic;

        JalroTo.Client.Logic.IGameMode gameMode;

        /// <summary>
        /// Ends any server session when the game loop stops.
        /// </summary>
        protected override void EndRun()
        {
            Disconnect();
        }        

        /// <summary>
        /// False until LoadContent finishes; StartGameScreen only activates the game screen once
        /// this is true.
        /// </summary>
        bool inited;

        void OnNetworkStatusChanged(object sender, EventArgs e)
        {
            var connection = this.gameServerConnection;
            if (connection == null)
                return;
        }


        /// <summary>
        /// Completes requests made by Login and JoinRace. For example, JoinRace while anonymous
        /// sets joinAfterLogin, and Login sets the other two flags; a later SignedIn saves the
        /// token and login, sends JoinRace and clears all three flags.
        /// </summary>
        void OnAuthStatusChanged(object sender, EventArgs e)
        {
            if (this.gameServerConnection == null)
                return;

            switch (this.gameServerConnection.State.AuthStatus)
            {
                case JalroTo.Client.Transport.AuthStatus.SignedIn:

                    if (storeAuthTokenWhenSignedIn)
                    {
                        platformServices.PreferenceService.AuthToken = this.gameServerConnection.State.AuthToken;
                        platformServices.PreferenceService.PlayerName = this.gameServerConnection.State.Login;
                        platformServices.PreferenceService.Save();
                    }

                    if (joinAfterLogin)
                    {
                        this.gameServerConnection.JoinRace();
                    }

                    break;

                case JalroTo.Client.Transport.AuthStatus.NotSignedIn:
                    // A failed sign-in the user asked for reopens the login form and returns
                    // before the flags are cleared, so a retry still saves the token and joins.
                    if (userAskedToLogin)
                    {
                        platformServices.ShowLoginForm(GameServerConnection, true);
                        return;
                    }
                    break;

                // A sign-in still under way leaves the flags set, so its successful end still
                // stores the token and joins.
                case JalroTo.Client.Transport.AuthStatus.SigninigIn:
                case JalroTo.Client.Transport.AuthStatus.SigninigInThirdParty:
                    return;
            }

            // Only SignedIn, plain NotSignedIn and SigningOut reach here; after them the pending
            // requests are dropped.
            if (this.gameServerConnection.State.AuthStatus != JalroTo.Client.Transport.AuthStatus.SigninigIn)
            {
                //в любом случае не сохраняем токен, так как или это новый пвстой токен, или мы не смогли зайти
                //с ранее сохраненным токеном
                storeAuthTokenWhenSignedIn = false;
                userAskedToLogin = false;
                joinAfterLogin = false;
            }
        }

        /// <summary>
        /// When a join ends in a rejection, a non-empty reason is shown for 10 seconds; an empty
        /// reason shows nothing.
        /// </summary>
        void OnJoinStatusChanged(object sender, EventArgs e)
        {
            if (this.gameServerConnection == null)
                return;

            if (this.gameServerConnection.State.JoinStatus == JalroTo.Client.Transport.JoinStatus.NotJoined)
            {
                if (this.gameServerConnection.State.JoinRaceResponse != null && this.gameServerConnection.State.JoinRaceResponse.IsRejected)
                {
                    if (this.gameServerConnection.State.JoinRaceResponse.RejectReason != "")
                        ShowMessageBox(this.gameServerConnection.State.JoinRaceResponse.RejectReason, 10);
                }
            }
        }

        /// <summary>
        /// A race going InRace or Ready starts listening only when not yet listening, so repeated
        /// status events do not create a second MultiplayerMode.
        /// </summary>
        void OnRaceStatusChanged(object sender, EventArgs e)
        {
            if (this.gameServerConnection == null)
                return;

            if (GameServerConnection.State.RaceStatus == JalroTo.Client.Transport.RaceStatus.InRace ||
                GameServerConnection.State.RaceStatus == JalroTo.Client.Transport.RaceStatus.Ready)
            {
                if (GameServerConnection.State.ListeningStatus == JalroTo.Client.Transport.ListeningStatus.NotListening)
                {
                    viewIfListening = true;

                    // The new mode is given the race id from the join response; when the
                    // connection reports Listening, OnListeningStatusChanged opens it on the game
                    // screen.
                    multiplayerMode = new JalroTo.Client.Logic.MultiplayerMode(gameServerConnection);

                    gameServerConnection.StartListen(gameServerConnection.State.JoinRaceResponse.State.RaceId, multiplayerMode);
                }
            }
        }

        void OnListeningStatusChanged(object sender, EventArgs e)
        {
            if (this.gameServerConnection == null)
                return;

            // viewIfListening limits switching to the game screen to subscriptions this class
            // asked for; it is cleared first so a repeated Listening event does nothing.
            if (viewIfListening && GameServerConnection.State.ListeningStatus == JalroTo.Client.Transport.ListeningStatus.Listening)
            {
                viewIfListening = false;

                // The mode is told its content is loaded before the game screen is given it.
                multiplayerMode.ContentLoaded();

                StartGameScreen(multiplayerMode);
            }
        }
        

        /// <summary>
        /// Acts only while not signed in. On a local server only a name form is shown and no flags
        /// are set. Otherwise the flags make a successful sign-in save the token, and a failed one
        /// reopen the form.
        /// </summary>
        public void Login()
        {
            if (GameServerConnection == null)
                return;

            if (GameServerConnection.State.AuthStatus == JalroTo.Client.Transport.AuthStatus.NotSignedIn)
            {
                if (GameServerConnection.State.IsLocal)
                {
                    platformServices.ShowNameForm(GameServerConnection);
                    return;
                }

                userAskedToLogin = true;
                storeAuthTokenWhenSignedIn = true;

                platformServices.ShowLoginForm(GameServerConnection, false);
            }
        }

        public void Login(string provider)
        {
            if (GameServerConnection == null)
                return;

            if (GameServerConnection.State.AuthStatus == JalroTo.Client.Transport.AuthStatus.NotSignedIn)
            {
                // userAskedToLogin stays false, so a failed provider sign-in does not reopen the
                // login form.
                storeAuthTokenWhenSignedIn = true;

                platformServices.LoginViaProvider(GameServerConnection, provider);
            }
        }

        public void Logout()
        {
            if (this.gameServerConnection == null)
                return;

            this.gameServerConnection.SignOut();
        }

        /// <summary>
        /// Ignored unless the lobby is the active screen.
        /// </summary>
        public void ViewLobby(int tab)
        {
            if (ActiveScreen != lobbyScreen)
                return;

            lobbyScreen.ChangeCurrentTab(tab);
        }

        bool joinAfterLogin;

        bool userAskedToLogin;

        bool storeAuthTokenWhenSignedIn;

        public void JoinRace()
        {
            // Cleared first, so a pending view from ViewRace or a race-status change no longer
            // opens the game screen.
            viewIfListening = false;
            if (GameServerConnection == null)
                return;

            // An anonymous player is sent to log in first; OnAuthStatusChanged joins once
            // SignedIn.
            if (GameServerConnection.State.AuthStatus == JalroTo.Client.Transport.AuthStatus.NotSignedIn)
            {
                this.joinAfterLogin = true;
                Login(); //сначала авторизуеся, а потом в случае успеха сделаем джойн
            }
            else
            {
                this.gameServerConnection.JoinRace();
            }
        }

        public void LeaveRace()
        {
            if (GameServerConnection == null)
                return;

            // Listening is stopped before leaving the race.
            GameServerConnection.StopListen();
            GameServerConnection.LeaveRace();
        }

        bool viewIfListening;

        /// <summary>
        /// Spectates a race by id, but only while connected. The game screen opens when
        /// OnListeningStatusChanged sees Listening.
        /// </summary>
        internal void ViewRace(int raceId)
        {
            if (GameServerConnection == null)
                return;

            if (GameServerConnection.State.NetworkStatus == JalroTo.Client.Transport.NetworkStatus.Connected)
            {
                viewIfListening = true;

                multiplayerMode = new JalroTo.Client.Logic.MultiplayerMode(gameServerConnection);

                gameServerConnection.StartListen(raceId, multiplayerMode);
            }
        }

        /// <summary>
        /// Plays a track from an address through StartGameScreen, without the server connection.
        /// </summary>
        internal void ViewRace(string address)
        {
            this.StartGameScreen(new JalroTo.Client.Logic.TrackPlayer(address));
        }

        /// <summary>
        /// While the splash is active the mode is only stored, and Update starts it later. An
        /// already active game screen gets OnExit and is reused, so the stack never holds it twice.
        /// A failed activation is undone through DoExit. All pending login and view flags are
        /// cleared at the end.
        /// </summary>
        public void StartGameScreen(JalroTo.Client.Logic.IGameMode gameMode)
        {
            if (ActiveScreen == splashScreen)
            {
                this.gameMode = gameMode;
                return; //starting game after end of load content
            }

            if (ActiveScreen == gameScreen)
                gameScreen.OnExit();
            else
                screenStack.Push(gameScreen);

            gameScreen.GameMode = gameMode;
            gameScreen.Controller = controller;

            if (inited)
            {
                if (ActiveScreen.Activate() == false)
                    DoExit();
            }

            joinAfterLogin = false;
            userAskedToLogin = false;
            storeAuthTokenWhenSignedIn = false;
            viewIfListening = false;
        }

        /// <summary>
        /// Switches exposition mode. Turning it on starts in the sailor list, or in race replay
        /// when the game screen shows a timeline with no player vessel. Turning it off with
        /// forceToLobby leaves the game screen through DoExit.
        /// </summary>
        public void ToggleExposition(bool forceToLobby = false)
        {
            if (controller == null)
            {
                ExpositionController.State state = ExpositionController.State.VIEW_LIST_SAILORS;

                if (ActiveScreen == gameScreen)
                {
                     var activeMode  = gameScreen.GameMode;
                     if (!activeMode.PlayerHasVessel)
                     {
                        if (activeMode.IsTimeLine)
                            state = ExpositionController.State.REPLAY_RACE;
                     }
                }

                controller = new ExpositionController(state);
            }
            else
            {
                controller = null;

                if (forceToLobby && ActiveScreen == gameScreen)
                {
                    DoExit();
                }
            }

            // Passed to the game screen in both branches, so it never keeps a cleared controller.
            gameScreen.Controller = controller;
        }
    }
}
