/*
 * Builds and runs the lobby screen. LoadContent lays out a right-hand button column, two tab
 * buttons, a title line and a LobbyTable, and wires their click and tap events to handlers that
 * call into the screen manager, the platform services or the server connection. Each Update
 * rebuilds button visibility and texts from the connection state, shrinks the title font until it
 * fits, and refreshes the table for the selected tab. UpdatePlayers and UpdateRaces sort copies of
 * the connection's arrays using the per-tab sort column and direction kept in tableViews. Draw
 * paints a textured background quad, then the HUD, then a line outline around the table that rises
 * around the active tab; Initialize must run before LoadContent, and LoadContent before Activate,
 * Update or Draw.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using JalroTo.Transport;
using JalroTo.Client.Transport;
using JalroTo.Dto;
using JalroTo.MG.Hud;
using JalroTo.MG.Hud.Elements;
using JalroTo.MG.Hud.Gestures;
using JalroTo.MG.Hud.HudElements;
using JalroTo.MG.Input;
using JalroTo.MG.Platform;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Content;
using System.Collections.Concurrent;
using JalroTo.MG.Helpers;

namespace JalroTo.MG.Screens
{
	using Client.Logic;
	
	class LobbyScreen : IScreen
	{
		private readonly IPlatformServices platformServices;
		private JalroToScreenManager game;

		private UIDrawableComponent uiComponent;

		// Элементы пользовательского интерфейса
		private TextElement textRegatta;

		private SpriteButtonElement buttonLogo;
		private SpriteButtonElement buttonTraining;
		private SpriteButtonElement buttonJoin;
		private SpriteButtonElement buttonDonate;
		private SpriteButtonElement buttonLeave;

		private Texture2D logoTexture;

		private SpriteButtonElement buttonLogin;
		private SpriteButtonElement buttonLoginFacebook;
		private SpriteButtonElement buttonLogout;
		private SpriteButtonElement buttonEditProfile;

		private SpriteButtonElement buttonNewMessage;

		private TextElement textLogin;

		private LobbyTable table;

		/// <summary>
		/// Per-tab view state. Sort is the header column index the comparers switch on, Invert
		/// negates their result, and Scroll holds the table scroll saved when the tab is left and
		/// restored when it is shown again.
		/// </summary>
		private class TableView
		{
			public int Sort;
			public bool Invert;
			public float Scroll;
		};
		
		/// <summary>
		/// Indexed by selectedTab. Both entries are created in LoadContent's tab loop, which runs
		/// before the first ChangeCurrentTab call reads them.
		/// </summary>
		private TableView [] tableViews = new TableView [2];

		private TextButtonElement[] buttonTabs = new TextButtonElement[2];

		private TextElement textJoin;
		private TextElement textServer;

		private Texture2D osTexture;
		
		/// <summary>
		/// Platform icons shown in the sailors table's name column. The current-version icons and
		/// the "old" icons use the same atlas cells and differ only in tint, green or dark red.
		/// </summary>
		private LobbyTable.Icon osIconUnknown;
		private LobbyTable.Icon osIconIOS;
		private LobbyTable.Icon osIconWIN;
		private LobbyTable.Icon osIconAND;
		private LobbyTable.Icon osIconOSX;
		
		private LobbyTable.Icon osIconIOSold;
		private LobbyTable.Icon osIconWINold;
		private LobbyTable.Icon osIconANDold;
		private LobbyTable.Icon osIconOSXold;
		
		private Texture2D sortTexture;
		private LobbyTable.Icon sortIconUP;
		private LobbyTable.Icon sortIconDOWN;
		
		private Quad lobbyBackground;
		private BasicEffect lobbyBackgroundRender;

		private UpdateableResource<Texture2D> lobbyBackgroundTexture;

		private Stopwatch stopwatch = new Stopwatch ();

		/// <summary>
		/// Y of the lower edge of the title text. The tab buttons and the table height are derived
		/// from it. Update recomputes it every frame, because the title height changes with the
		/// font chosen to fit.
		/// </summary>
		private float TableTop;
		private float topPanelHeight;
		private float panelsPadding;
		private int selectedTab;

		private Texture2D lobbyButtonsAtlas;
		private Texture2D lobbyButtonsAtlas2;
	  
		/// <summary>
		/// The sorted copy shown by the races tab. OnTapTableCell indexes it by row number, so it
		/// has to stay in the same order as the table rows built from it.
		/// </summary>
		private TransportRaceInfo[] races;

		private BasicEffect effect;
		/// <summary>
		/// Nine vertices drawn as one line strip, which gives eight segments. They are refilled on
		/// every Draw from the current table and tab positions.
		/// </summary>
		private VertexPositionColor[] lines;

        DepthStencilState dssDepthDisable;
        RasterizerState rsCullingNone;
		
		/// <summary>
		/// Id of the race whose invitation was last shown. A dialog opens only when the server's
		/// invitation id differs from it, and it is cleared when the lobby response carries no
		/// invitation.
		/// </summary>
		int? invitationViewed = null; 

		public LobbyScreen (IPlatformServices platformServices)
		{
			this.platformServices = platformServices;
		}

		public void Initialize (JalroToScreenManager game)
		{
			this.game = game;
            
            // Depth testing and writing are turned off, and culling is disabled, so that Draw can
            // paint the background quad and the outline whatever their depth or winding order.
            this.dssDepthDisable = new DepthStencilState();
            this.dssDepthDisable.DepthBufferEnable = false;
            this.dssDepthDisable.DepthBufferWriteEnable = false;

            this.rsCullingNone = new RasterizerState();
            this.rsCullingNone.CullMode = CullMode.None;
		}

		// Системные вызовы в процессе запуска:

		// Пользовательский интерфейс
		// LoadContent()
		// Activate()

		public void LoadContent ()
		{
			uiComponent = new UIDrawableComponent (game, platformServices);
			uiComponent.LoadContent ();

			var renderInfo = uiComponent.HudRenderInfo;

			// The background goes through the caching content manager as an updateable resource,
			// and its value is then set by hand to the image decoded from the png file.
			lobbyBackgroundTexture = ((ContentManagerWithCache)game.Content).LoadUpdateable<Texture2D>("Textures/lobbybackground");
			lobbyBackgroundTexture.UpdateManually(((ContentManagerWithCache)game.Content).LoadImageFile ("Textures/lobbybackground.png", game.GraphicsDevice));

			Texture2D tx = lobbyBackgroundTexture.Resource;
			float appWidthDip = renderInfo.WidthDip;
			// The background spans the full DIP width, and its height follows the texture's
			// aspect. For example, a width of 800 and a 1024x512 texture give a height of 400.
			float appHeightDip = renderInfo.WidthDip * tx.Height / tx.Width;

			float background_WidthDip = appWidthDip;
			float background_HeightDip = renderInfo.WidthDip * tx.Height / tx.Width;
			float background_X = 0;
			// This centers the background vertically. With a screen height of 480 and a background
			// height of 400, Y = 240 − 200 = 40.
			float background_Y = (renderInfo.HeightDip / 2) - (appHeightDip / 2);

			lobbyBackground = new Quad (background_X, background_Y + background_HeightDip, background_X + background_WidthDip, background_Y);

			lobbyBackgroundRender = new BasicEffect (game.GraphicsDevice);
            lobbyBackgroundRender.TextureEnabled = true;

			osTexture = game.Content.Load<Texture2D> ("Textures/osIcons");

			// Icons are 64x64 cells in column 0 of the atlas, and the row is picked by the
			// multiplier: unknown is row 0, then one row each for the four platforms.
			osIconUnknown = new LobbyTable.Icon (osTexture, new Rectangle (64 * 0, 64 * 0, 64, 64), Color.Green);

			osIconWIN = new LobbyTable.Icon (osTexture, new Rectangle (64 * 0, 64 * 1, 64, 64), Color.Green);
			osIconAND = new LobbyTable.Icon (osTexture, new Rectangle (64 * 0, 64 * 2, 64, 64), Color.Green);
			osIconIOS = new LobbyTable.Icon (osTexture, new Rectangle (64 * 0, 64 * 3, 64, 64), Color.Green);
			osIconOSX = new LobbyTable.Icon (osTexture, new Rectangle (64 * 0, 64 * 4, 64, 64), Color.Green);

			osIconWINold = new LobbyTable.Icon (osTexture, new Rectangle (64 * 0, 64 * 1, 64, 64), Color.DarkRed);
			osIconANDold = new LobbyTable.Icon (osTexture, new Rectangle (64 * 0, 64 * 2, 64, 64), Color.DarkRed);
			osIconIOSold = new LobbyTable.Icon (osTexture, new Rectangle (64 * 0, 64 * 3, 64, 64), Color.DarkRed);
			osIconOSXold = new LobbyTable.Icon (osTexture, new Rectangle (64 * 0, 64 * 4, 64, 64), Color.DarkRed);

			sortTexture = game.Content.Load<Texture2D> ("Textures/osIcons");

			// The sort arrows are taken from rows 6 and 7 of the same atlas and are drawn
			// untinted.
			sortIconUP = new LobbyTable.Icon (sortTexture, new Rectangle (64 * 0, 64 * 6, 64, 64), Color.White);
			sortIconDOWN = new LobbyTable.Icon (sortTexture, new Rectangle (64 * 0, 64 * 7, 64, 64), Color.White);
            
			logoTexture = game.Content.Load<Texture2D>("Textures/logo");

			lobbyButtonsAtlas = game.Content.Load<Texture2D>("Textures/LobbyButtonsAtlas");
			lobbyButtonsAtlas2 = game.Content.Load<Texture2D>("Textures/LobbyButtonsAtlas2");

			Rectangle logoRect = new Rectangle (0, 0, logoTexture.Width, logoTexture.Height);

			//
			// Основная панель
			//
			buttonTabs[0] = MessageBoxBuilder.CreateButton (renderInfo, game.Content, "Sailors");
			buttonTabs[1] = MessageBoxBuilder.CreateButton (renderInfo, game.Content, "Races");
			// Кнопки нижней панели
			buttonLogo = new SpriteButtonElement(renderInfo, logoTexture, logoRect, logoRect, logoRect);
			// Each sprite button takes three source rectangles from an atlas. The logo button uses
			// its whole texture for all three.
			buttonTraining = new SpriteButtonElement (renderInfo, lobbyButtonsAtlas, new Rectangle (0, 216, 126, 42), new Rectangle (126, 216, 126, 42), new Rectangle (0, 448, 126, 42));
			buttonJoin = new SpriteButtonElement (renderInfo, lobbyButtonsAtlas, new Rectangle (0, 0, 212, 72), new Rectangle (0, 72, 212, 72), new Rectangle (0, 144, 212, 72));
			buttonDonate = new SpriteButtonElement (renderInfo, lobbyButtonsAtlas, new Rectangle (338, 0, 172, 42), new Rectangle (338, 42, 172, 42), new Rectangle (338, 42, 172, 42));
			buttonLeave = new SpriteButtonElement (renderInfo, lobbyButtonsAtlas2, new Rectangle (0, 72, 212, 72), new Rectangle (0, 0, 212, 72), new Rectangle (0, 72, 212, 72));
			
			// Правая колонка
			buttonLogin = new SpriteButtonElement(renderInfo, lobbyButtonsAtlas, new Rectangle(0, 258, 212, 38), new Rectangle(0, 296, 212, 38), new Rectangle(0, 334, 212, 38));
			buttonLoginFacebook = new SpriteButtonElement(renderInfo, lobbyButtonsAtlas, new Rectangle(128, 448, 64, 64), new Rectangle(128, 448, 64, 64), new Rectangle(128, 448, 64, 64));
			buttonLogout = new SpriteButtonElement(renderInfo, lobbyButtonsAtlas, new Rectangle(101, 372, 101, 38), new Rectangle(100, 410, 101, 38), new Rectangle(100, 410, 101, 38));
			buttonEditProfile = new SpriteButtonElement(renderInfo, lobbyButtonsAtlas, new Rectangle(0, 372, 101, 38), new Rectangle(0, 410, 101, 38), new Rectangle(0, 410, 101, 38));

            buttonNewMessage = new SpriteButtonElement(renderInfo, lobbyButtonsAtlas2, new Rectangle(0, 144, 172, 42), new Rectangle(0, 186, 172, 42), new Rectangle(0, 186, 172, 42));

            this.panelsPadding = 5;

			// The right column is 2.5 tab widths plus 10, capped at a quarter of the screen. For
			// example, a tab width of 80 gives 210, and on an 800-wide screen the cap makes it
			// 200.
			int logoButtonsPanelWidth = (int)(buttonTabs [0].Width * 2.5f) + 10;
			logoButtonsPanelWidth = System.Math.Min ((int)(renderInfo.WidthDip / 4), logoButtonsPanelWidth);

			topPanelHeight = (int)buttonTabs [0].Height;

			textRegatta = new TextElement (renderInfo, HudFonts.RobotoVeryBig.GetSpriteFont(game.Content, renderInfo.ScreenDensity));
			uiComponent.RootElement.AddChild (textRegatta);
			textRegatta.Text = "";
			textRegatta.X = panelsPadding;
			// The title is top-aligned at the screen height minus the padding. Layout Y values are
			// therefore measured so that larger values lie higher, and Draw flips them back.
			textRegatta.Y = renderInfo.HeightDip - panelsPadding;
			textRegatta.TextHorizAlign = TextHorizAlign.Center;
			textRegatta.TextVertAlign = TextVertAlign.Top;
			textRegatta.Color = HudColors.Yellow;

			// TableTop has to be computed here, after the title font is set, because the tab Y and
			// the table height below depend on it.
			TableTop = textRegatta.Y - textRegatta.Height;

			for (int tabNo = 0; tabNo < buttonTabs.Length; tabNo++)
			{
				var btnTab = buttonTabs [tabNo];
				uiComponent.RootElement.AddChild (btnTab);
				btnTab.Tap += OnTabTap;
				// Tabs are spaced one tab width plus 40 apart, starting at 40. With a width of
				// 100, tab 0 sits at X=40 and tab 1 at X=180. Draw's outline extends 20 past each
				// side of the active tab.
				btnTab.X = buttonTabs [0].Width * tabNo + 40 * tabNo + 20 + 20;

				btnTab.Y = TableTop - topPanelHeight - panelsPadding;
				btnTab.BackgroundAlpha = 0;

				tableViews [tabNo] = new TableView ();
			}

			// Правая колонка
			float minY;
	
			minY = panelsPadding;

			uiComponent.RootElement.AddChild (buttonTraining);
			buttonTraining.Name = "btnTraining";
			buttonTraining.Click += OnTrainingClick;
			buttonTraining.X = renderInfo.WidthDip - logoButtonsPanelWidth;
			buttonTraining.Y = minY;
			buttonTraining.Width = logoButtonsPanelWidth - panelsPadding;
			buttonTraining.Height = buttonTraining.Width * buttonTraining.TexAspect;
			// Narrower atlas buttons are scaled by their texture width relative to the join
			// button's. For example, 126/212 ≈ 0.594 turns a width of 195 into about 116, and X
			// shifts by half of the removed width, about 39.6, to keep the button centered.
			float scale = buttonTraining.TexWidth / buttonJoin.TexWidth; // Масштаб кнопки
			buttonTraining.X += 0.5f * (1 - scale) * buttonTraining.Width; // центрируем кнопку
			buttonTraining.Width *= scale;
			buttonTraining.Height *= scale;
			buttonTraining.Y += buttonTraining.Height * 0.1f; // + 10% высоты текста
			
			// minY advances by 1.2 times the placed button's height, so each following button is
			// placed past the previous one with a gap of a fifth of its height.
			minY += buttonTraining.Height * 1.2f;
			
			uiComponent.RootElement.AddChild(buttonJoin);
			buttonJoin.Click += OnJoinClick;
			buttonJoin.X = renderInfo.WidthDip - logoButtonsPanelWidth;
			buttonJoin.Y = minY;
			buttonJoin.Width = logoButtonsPanelWidth - panelsPadding;
			buttonJoin.Height = buttonJoin.Width * buttonJoin.TexAspect;
			buttonJoin.Y += buttonJoin.Height * 0.1f; // + 10% высоты текста

			uiComponent.RootElement.AddChild(buttonLeave);
			buttonLeave.Click += OnLeaveClick;
			buttonLeave.X = renderInfo.WidthDip - logoButtonsPanelWidth;
			// Leave takes the same spot as Join. Update keeps only one of the two visible,
			// depending on the join status.
			buttonLeave.Y = buttonJoin.Y;
			buttonLeave.Width = logoButtonsPanelWidth - panelsPadding;
			buttonLeave.Height = buttonLeave.Width * buttonLeave.TexAspect;
			
			minY += buttonJoin.Height * 1.2f;

			uiComponent.RootElement.AddChild(buttonDonate);
			buttonDonate.Click += OnDonateClick;
			buttonDonate.X = renderInfo.WidthDip - logoButtonsPanelWidth;
			buttonDonate.Y = minY;
			buttonDonate.Width = logoButtonsPanelWidth - panelsPadding;
			buttonDonate.Height = buttonDonate.Width * buttonDonate.TexAspect;
			scale = buttonDonate.TexWidth / buttonJoin.TexWidth; // Масштаб кнопки
			buttonDonate.X += 0.5f * (1 - scale) * buttonDonate.Width; // центрируем кнопку
			buttonDonate.Width *= scale;
			buttonDonate.Height *= scale;
			// Donate is offset by 60% of its own height, more than the 10% used for the other
			// buttons.
			buttonDonate.Y += buttonDonate.Height * 0.6f; // + 60% высоты кнопки

			textJoin = new TextElement(renderInfo, HudFonts.RobotoNormal.GetSpriteFont(game.Content, renderInfo.ScreenDensity));
			uiComponent.RootElement.AddChild(textJoin);
			textJoin.Text = "";
			textJoin.X = renderInfo.WidthDip - logoButtonsPanelWidth / 2; 
			textJoin.Y = buttonLeave.Y + buttonLeave.Height * 1.2f;
			textJoin.TextHorizAlign = TextHorizAlign.Center;
			textJoin.TextVertAlign = TextVertAlign.Bottom;
			
			uiComponent.RootElement.AddChild(buttonLogo);
			buttonLogo.Click += OnLogoClick;
			buttonLogo.X = renderInfo.WidthDip - logoButtonsPanelWidth;
			buttonLogo.Y = renderInfo.HeightDip - logoButtonsPanelWidth;
			buttonLogo.Width = logoButtonsPanelWidth - panelsPadding;
			buttonLogo.Height = logoButtonsPanelWidth - panelsPadding;
			
			// The logo is halved and shifted right by half of its new width, which centers it in
			// the column. With a column of 200, the width goes from 195 to 97.5 and X moves by
			// 48.75.
			buttonLogo.Width /= 2;
			buttonLogo.Height /= 2;
			buttonLogo.X += buttonLogo.Width / 2;
			
			buttonLogo.Y = renderInfo.HeightDip - (buttonLogo.Height * 1.2f);

			minY = buttonLogo.Y - (buttonLogo.Height * 0.1f);

			uiComponent.RootElement.AddChild(buttonLogin);
			buttonLogin.Click += OnLoginClick;
			buttonLogin.X = renderInfo.WidthDip - logoButtonsPanelWidth;
			buttonLogin.Y = minY;
			buttonLogin.Width = logoButtonsPanelWidth - panelsPadding;
			buttonLogin.Height = buttonLogin.Width * buttonLogin.TexAspect;
			scale = buttonLogin.TexWidth / buttonJoin.TexWidth; // Масштаб кнопки
			buttonLogin.X += 0.5f * (1 - scale) * buttonLogin.Width; // центрируем кнопку
			buttonLogin.Width *= scale;
			buttonLogin.Height *= scale;
			buttonLogin.Y += buttonLogin.Height * 0.1f; // + 10% высоты текста

			// The login button is measured from just past the logo and then moved back by 1.2
			// times its height, so it sits on the other side of that point. Its new Y becomes minY
			// for the elements below.
			buttonLogin.Y -= buttonLogin.Height * 1.2f;
			minY = buttonLogin.Y;
			
			uiComponent.RootElement.AddChild(buttonLoginFacebook);
			buttonLoginFacebook.Click += OnLoginFacebookClick;
			buttonLoginFacebook.X = renderInfo.WidthDip - logoButtonsPanelWidth;
			buttonLoginFacebook.Y = minY;
			// The provider login button is a quarter of the column wide and square by texture
			// aspect. It is placed one height beyond the login button's Y.
			buttonLoginFacebook.Width = logoButtonsPanelWidth / 4;
			buttonLoginFacebook.Height = buttonLoginFacebook.Width * buttonLoginFacebook.TexAspect;
			buttonLoginFacebook.Y -= buttonLoginFacebook.Height;
			
			uiComponent.RootElement.AddChild(buttonLogout);
			buttonLogout.Click += OnLogoutClick;
			// Logout and edit profile split the login button's rectangle in half and share it.
			// Update shows them instead of the login buttons when the user is signed in.
			buttonLogout.X = buttonLogin.X;
			buttonLogout.Y = buttonLogin.Y;
			buttonLogout.Width = buttonLogin.Width/2;
			buttonLogout.Height = buttonLogin.Height;
			
			uiComponent.RootElement.AddChild(buttonEditProfile);
			buttonEditProfile.Click += OnEditProfileClick;
			buttonEditProfile.X = buttonLogin.X + buttonLogin.Width/2;
			buttonEditProfile.Y = buttonLogin.Y;
			buttonEditProfile.Width = buttonLogin.Width/2;
			buttonEditProfile.Height = buttonLogin.Height;
			
			textLogin = new TextElement (renderInfo, HudFonts.RobotoNormal.GetSpriteFont(game.Content, renderInfo.ScreenDensity));
			uiComponent.RootElement.AddChild (textLogin);
			textLogin.Text = "";
			textLogin.X = renderInfo.WidthDip - logoButtonsPanelWidth / 2; 
			textLogin.Y = minY;
			textLogin.TextHorizAlign = TextHorizAlign.Center;
			textLogin.TextVertAlign = TextVertAlign.Top;
			textLogin.Color = Color.Yellow;

			// The table fills the area left of the button column, from the padding up to the tab
			// row. Update recomputes its height once the title font is known.
			table = new LobbyTable(game.GraphicsDevice, renderInfo, game.Content);
			table.X = panelsPadding;
			table.Y = panelsPadding;
			table.Width = renderInfo.WidthDip - logoButtonsPanelWidth - 2 * panelsPadding;
			table.Height = TableTop - topPanelHeight - 2 * panelsPadding;
			uiComponent.RootElement.AddChild(table);

			table.TapHeader += OnTapTableHeader;
			table.TapCell += OnTapTableCell;

			// Now that the table width is known, the center-aligned title is moved over the
			// table's middle.
			textRegatta.X = table.X + table.Width / 2;

			uiComponent.RootElement.AddChild(buttonNewMessage);
			buttonNewMessage.Click += OnNewMessageClick;
			// The new-message button is as tall as the table header height divided by the screen
			// density, and sits in the table's corner, inset by 1.
			buttonNewMessage.Height = table.TableHeaderHeight / renderInfo.ScreenDensity.Density;
			buttonNewMessage.Width = buttonNewMessage.Height / buttonNewMessage.TexAspect;
			buttonNewMessage.X = table.X + table.Width - buttonNewMessage.Width - 1;
			buttonNewMessage.Y = table.Y + table.Height - buttonNewMessage.Height - 1;

			textServer = new TextElement(renderInfo, HudFonts.RobotoNormal.GetSpriteFont(game.Content, renderInfo.ScreenDensity));
			uiComponent.RootElement.AddChild(textServer);
			textServer.Text = "";
			textServer.X = table.X + table.Width * 0.5f;
			textServer.Y = table.Y + table.Height * 0.25f;
			textServer.TextHorizAlign = TextHorizAlign.Center;

			// This needs tableViews to be filled and the table to exist, because the BaseElement
			// overload first saves table.Scroll into the current tab's view.
			ChangeCurrentTab(buttonTabs[0]); // Default mode
			
			// Линия отделения кнопки активной вкладки
			effect = new BasicEffect (game.GraphicsDevice);
			effect.VertexColorEnabled = true;
			lines = new VertexPositionColor[3 * 3];
			
			ShowWelcomeMessage();
		}

		public void UnloadContent ()
		{
		}


		public bool Activate ()
		{
			// Button states are reset on each activation, and the table is rebuilt from the
			// current connection state before the first Update.
			uiComponent.Activate();
			
			buttonTraining.ResetState();
			buttonDonate.ResetState();
			buttonJoin.ResetState();
			buttonLeave.ResetState();
			buttonLogin.ResetState();
			buttonEditProfile.ResetState();

			UpdateTable();
    
			return true;
		}

		private void ShowWelcomeMessage()
		{
		}

		public void Update (GameTime gameTime, TouchCollection touches)
		{
			uiComponent.Update (gameTime, touches);

			// Ctrl+R starts the race launcher. Either Control key counts.
			var kb = Keyboard.GetState();
			bool ctl = kb.IsKeyDown (Microsoft.Xna.Framework.Input.Keys.LeftControl) || Keyboard.GetState ().IsKeyDown (Microsoft.Xna.Framework.Input.Keys.RightControl);
				
			if (Keyboard.IsPressKey(Microsoft.Xna.Framework.Input.Keys.R))
			{
				if (ctl)
				{
						platformServices.StartRaceLauncher();
				}
			}
				
			// Отображаем состояние wifi / подключение к серверу
			buttonJoin.Visible = true;
			// Every frame starts from these defaults. The branches below then show only the
			// elements that match the connection, join and sign-in state.
			buttonLeave.Visible = false;
			textJoin.Visible = false;

			buttonLogin.Visible = buttonLoginFacebook.Visible =  false;
			buttonLogout.Visible = false;
			buttonEditProfile.Visible = false;

			textServer.Visible = false;

			buttonJoin.Enabled = true;
			buttonTraining.Enabled = true;

			buttonDonate.Visible = false;
			
			textLogin.Visible = false;
			
			// Lobby details are shown only while a connection exists and reports Connected. Any
			// other state falls through to the status text in the else branch.
			if (game.GameServerConnection != null && game.GameServerConnection.State.NetworkStatus == NetworkStatus.Connected)
			{
				// Если подключились к серверу, то отображаем информацию о регате
				buttonJoin.Enabled = false;
				
				buttonLogin.Visible = buttonLoginFacebook.Visible = false;
				buttonLogin.Enabled = buttonLoginFacebook.Enabled = true;

				buttonTraining.Visible = false;

				buttonLogout.Visible = false;
				buttonEditProfile.Visible = false;
				
				textRegatta.Text = game.GameServerConnection.State.CurrentEventDesc != null ? game.GameServerConnection.State.CurrentEventDesc : "";

				// While joined, Leave and the server's waiting message replace Join and Donate.
				bool joinedRace = game.GameServerConnection.State.JoinStatus == JoinStatus.Joined || game.GameServerConnection.State.JoinStatus == JoinStatus.Joined;
				
				if (joinedRace)
				{
					buttonJoin.Visible = false;
					buttonLeave.Visible = true;
					textJoin.Visible = true;
					buttonDonate.Visible = false;
					
					if (game.GameServerConnection.State.JoinRaceResponse != null)
						textJoin.Text = game.GameServerConnection.State.JoinRaceResponse.WaitingMessage;
				}
				else if (game.GameServerConnection.State.JoinStatus == JoinStatus.NotJoined)
				{
					// In rudder mouse-wheel mode, pressing Space while not joined acts like a
					// click on Join.
					if (platformServices.PreferenceService.MouseWheelMode == enMouseWheelMode.MWM_RUDDER && Keyboard.IsPressKey(Microsoft.Xna.Framework.Input.Keys.Space))
					{
						this.OnJoinClick(null, null);
					}

					// The login choice appears only when not signed in. The profile buttons appear
					// only when signed in. Training is shown in both of these cases, and any other
					// auth status leaves it hidden.
					switch (game.GameServerConnection.State.AuthStatus)
					{
					case AuthStatus.NotSignedIn:
						buttonLogin.Visible = buttonLoginFacebook.Visible = true;
						buttonJoin.Enabled = true;
						buttonTraining.Visible = true;
						break;
					case AuthStatus.SignedIn:
						buttonLogout.Visible = true;
						buttonEditProfile.Visible = true;
						buttonJoin.Enabled = true;
						buttonTraining.Visible = true;
						break;
					}
				}

				if (game.GameServerConnection.State.AuthStatus == AuthStatus.SignedIn)
				{
					TransportPlayerInfo myPlayerInfo = game.GameServerConnection.State.MyPlayerInfo;
					if (myPlayerInfo != null)
					{
						// The login text shows, for example, "Name\nPos: 3\nWins: 2/10\nPoints:
						// 42". Wins is blank when Races is 0, and Points is blank when Rating is
						// 0. Otherwise Points is rounded half up, so 41.5 shows as 42.
						textLogin.Text = string.Format("{0}\nPos: {1}\nWins: {2}\nPoints: {3}",
							game.GameServerConnection.State.Name, 
							myPlayerInfo.RatingPosition,
							myPlayerInfo.Races != 0 ? (myPlayerInfo.Wins.ToString() + "/" + (myPlayerInfo.Races.ToString())) : "",
							myPlayerInfo.Rating != 0 ? Math.Floor (myPlayerInfo.Rating + 0.5).ToString() : "");
					}
					else
						textLogin.Text = string.Format("{0}",
							game.GameServerConnection.State.Name);
					
					textLogin.Visible = true;
				}
				
				// A local server hides every account button, whatever the auth status set above.
				if (game.GameServerConnection.State.IsLocal)
				{
					buttonLogin.Visible = false;
					buttonLoginFacebook.Visible = false;
					buttonLogout.Visible = false;
					buttonEditProfile.Visible = false;
				}

				if (game.GameServerConnection.State.InLobbyResponse != null)
				{
					// Proccess invitation, if changed (to avoid multiple invites)
					if (game.GameServerConnection.State.InLobbyResponse.InvitedToRace.HasValue)
					{
						// Comparing against the stored id stops the dialog from reopening on every
						// frame for the same invitation. Once the invitation disappears and
						// invitationViewed is cleared, the same id can prompt again.
						if (invitationViewed != game.GameServerConnection.State.InLobbyResponse.InvitedToRace)
						{
							invitationViewed = game.GameServerConnection.State.InLobbyResponse.InvitedToRace;
							// The decline names the race shown, which a later lobby response may no longer hold.
							int invitedToRace = invitationViewed.Value;
							
							var invMessage = game.GameServerConnection.State.InLobbyResponse.InvitedToRaceMessage;
							// A fallback text is used when the server sends no message, and
							// "\nAccept?" is always appended.
							invMessage = (invMessage != null ? invMessage : "You are invited to private race.") + "\nAccept?";
							platformServices.ShowInvitationToRace(invMessage, delegate(bool accepted) 
							                                      {
								if (accepted)
								{
									game.GameServerConnection.JoinRace();
								}
								else
								{
									game.GameServerConnection.ExecuteCommand<DenyInvitationRequest, DenyInvitationResponse>(
										TcpRequest.DenyRaceInvitation, 
										new DenyInvitationRequest { Reason = "", InvitedToRace = invitedToRace },
										null);
								}
							                                      });
						}
					}
					else
						invitationViewed = null;
				}
			}
			else // Отображаем состояние wifi / подключение к серверу 
			{
				// Without a connected server, the login buttons stay visible but disabled, and
				// textServer explains why: either there is no connection, or the connection's
				// disconnect reason.
				textRegatta.Text = "";
				textServer.Visible = true;
				textLogin.Visible = false;

				buttonLogin.Visible = buttonLoginFacebook.Visible = true;
				buttonLogin.Enabled = buttonLoginFacebook.Enabled = false;
				
				// Обработка кнопок join/leave
				buttonJoin.Enabled = false;

				if (game.GameServerConnection == null)
					textServer.Text = "No Game Server Connection";
				else
					textServer.Text = game.GameServerConnection.DisconnectReason();
			}

			// The title font is stepped down from very big to big, normal and then micro until the
			// text fits the table width. Micro is kept even if it still does not fit. Each frame
			// starts again from very big, so a shorter title gets its size back.
			textRegatta.Font = HudFonts.RobotoVeryBig.GetSpriteFont(game.Content, uiComponent.RenderInfo.ScreenDensity);
			if (textRegatta.Width > table.Width)
				textRegatta.Font = HudFonts.RobotoBig.GetSpriteFont(game.Content, uiComponent.RenderInfo.ScreenDensity);
			
			if (textRegatta.Width > table.Width)
				textRegatta.Font = HudFonts.RobotoNormal.GetSpriteFont(game.Content, uiComponent.RenderInfo.ScreenDensity);

			if (textRegatta.Width > table.Width)
				textRegatta.Font = HudFonts.RobotoMicro.GetSpriteFont(game.Content, uiComponent.RenderInfo.ScreenDensity);

			// The title height can change with the font chosen above, so TableTop, the table
			// height and the tab Y are all recomputed from it here.
			TableTop = textRegatta.Y - textRegatta.Height;
			table.Height = TableTop - topPanelHeight - 2 * panelsPadding;

			// Update tabbar tab's position
			for (int tabNo = 0; tabNo < buttonTabs.Length; tabNo++)
			{
				var btnTab = buttonTabs [tabNo];
				btnTab.Y = TableTop - topPanelHeight - panelsPadding;

			}

			UpdateTable();
		}

		public void Draw (GameTime gameTime)
		{
			GraphicsDevice graphicsDevice = game.GraphicsDevice;
			graphicsDevice.Clear(HudColors.LobbyBackground);

			// The render states are set before the background quad, because the HUD draw that
			// follows may change them.
			graphicsDevice.RasterizerState = this.rsCullingNone;
            graphicsDevice.DepthStencilState = this.dssDepthDisable;
			
			lobbyBackgroundRender.Texture = lobbyBackgroundTexture.Resource;
			lobbyBackgroundRender.World = Matrix.Identity;
			lobbyBackgroundRender.View = Matrix.Identity;
			// This maps DIP coordinates to the screen with Y = 0 at the top and HeightDip at the
			// bottom. The same projection is reused for the outline below.
			lobbyBackgroundRender.Projection = Matrix.CreateOrthographicOffCenter(0, uiComponent.HudRenderInfo.WidthDip, uiComponent.HudRenderInfo.HeightDip, 0, -1, 1);

			lobbyBackgroundRender.CurrentTechnique.Passes[0].Apply();

			lobbyBackground.Draw (game.GraphicsDevice);

			uiComponent.Draw(gameTime, null);
			
			// Нарисовать рамку вокруг активной кнопки
			effect.World = Matrix.Identity;
			effect.View = Matrix.Identity;
			effect.Projection = Matrix.CreateOrthographicOffCenter(0, uiComponent.HudRenderInfo.WidthDip, uiComponent.HudRenderInfo.HeightDip, 0, -1, 1);
			effect.DiffuseColor = Color.White.ToVector3();

			var color = Color.White * 0.6f;
			
			var tab = buttonTabs[selectedTab];

			float tableLeft = table.X;
			// Table.Y is flipped into top-down screen space. tableTop is the screen Y of the
			// table's upper edge, and tabLine lies 5 past the title's lower edge.
			float tableTop = uiComponent.HudRenderInfo.HeightDip - table.Y - table.Height;
			
			float tabLine = uiComponent.HudRenderInfo.HeightDip - this.TableTop + 5;
			float tableBottom = tableTop + table.Height;
			float tableRight = tableLeft + table.Width;
			
			
			// The outline path goes along the table top to 20 left of the active tab, up to the
			// tab line, across to 20 right of the tab, back down, on to the table's right edge,
			// down the right side, along the bottom, and back to the start.
			lines[0] = new VertexPositionColor (new Vector3(tableLeft, tableTop, 0), color);
			lines[1] = new VertexPositionColor (new Vector3(tab.X - 20, tableTop, 0), color);
			lines[2] = new VertexPositionColor (new Vector3(tab.X - 20, tabLine, 0), color);
			
			lines[3] = new VertexPositionColor (new Vector3(tab.X + tab.Width + 20, tabLine, 0), color);
			lines[4] = new VertexPositionColor (new Vector3(tab.X + tab.Width + 20, tableTop, 0), color);

			lines[5] = new VertexPositionColor (new Vector3(tableRight, tableTop, 0), color);
			lines[6] = new VertexPositionColor (new Vector3(tableRight, tableBottom, 0), color);

			lines[7] = new VertexPositionColor (new Vector3(tableLeft, tableBottom, 0), color);
			lines[8] = lines[0];

			effect.CurrentTechnique.Passes[0].Apply ();
			// With nine vertices, a line strip draws eight segments, which is why the count is
			// lines.Length − 1.
			game.GraphicsDevice.DrawUserPrimitives(PrimitiveType.LineStrip, lines, 0, lines.Length - 1);
		}

		public bool OnExit ()
		{
			// Leaving the lobby ends the server connection when there is one. It always allows the
			// exit.
			if (game.GameServerConnection != null)
				game.GameServerConnection.End ();
			
			return true;
		}

		private void OnTrainingClick(object sender, EventArgs e)
		{
			game.StartTraining ();
		}
		
		private void OnLogoClick(object sender, EventArgs e)
		{
			platformServices.OpenBrowser("http://sailgame.example");
		}

		private void OnJoinClick(object sender, EventArgs e)
		{
			game.JoinRace();
		}
		
		private void OnLeaveClick(object sender, EventArgs e)
		{
			game.LeaveRace();
		}

		private void OnLogoutClick(object sender, EventArgs e)
		{
			if (game.GameServerConnection == null)
				return;
			
			game.GameServerConnection.SignOut();
		}
		
		private void OnNewMessageClick(object sender, EventArgs e)
		{
			platformServices.ShowChatForm(game.GameServerConnection, null, System.Drawing.RectangleF.Empty);
		}

		private void OnEditProfileClick(object sender, EventArgs e)
		{
			// The profile form opens only when the connection holds a non-blank auth token.
			var token = game.GameServerConnection.State.AuthToken;
			if (!String.IsNullOrWhiteSpace(token))
			{
				platformServices.ShowEditProfileForm(game.GameServerConnection);
			}
		}

		private void OnLoginClick(object sender, EventArgs e)
		{
			game.Login();
		}

		private void OnLoginFacebookClick(object sender, EventArgs e)
		{
			// This passes a provider name to game.Login instead of calling the parameterless
			// login.
			game.Login("Facebook");
		}
		
		private void OnDonateClick(object sender, EventArgs e)
		{
			platformServices.OpenBrowser("http://sailgame.example/donate.html");
		}
		
		private void OnTabTap(object sender, TapEventArgs e)
		{
			// The sender is the tapped tab button. ChangeCurrentTab maps it back to its index.
			BaseElement selected = (BaseElement)sender;
			if (selected != null) 
				this.ChangeCurrentTab(selected);
		}
		
		/// <summary>
		/// The sailors tab sorts only on columns 0–5 and the races tab only on columns 0–1. Tapping
		/// the current sort column flips the direction, while tapping another column changes the
		/// column and keeps the direction: with Sort 2, tapping 2 toggles Invert, and tapping 4
		/// sets Sort to 4.
		/// </summary>
		private void OnTapTableHeader(object sender, TapHeaderEventArgs e)
		{
			// Imporant! Limited
			if (selectedTab == 0 && e.TapColumn >= 6)
				return;

			if (selectedTab == 1 && e.TapColumn >= 2)
				return;

			if (this.tableViews [this.selectedTab].Sort == e.TapColumn)
				this.tableViews [this.selectedTab].Invert = !this.tableViews [this.selectedTab].Invert;

			this.tableViews [this.selectedTab].Sort = e.TapColumn;
		}

		private void OnTapTableCell(object sender, TapCellEventArgs e)
		{
			// Only the races tab's Action column, column 3, reacts, and only for rows inside the
			// sorted races array that the rows were built from.
			if (selectedTab == 1 && e.TapColumn == 3 && e.TapRow < races.Length)
			{
				try
				{
					TransportRaceInfo race = races[e.TapRow];
					
					// Running and limited races are viewed by id, and only this case marks the tap
					// as processed.
					if (race.RaceState == "race" || race.RaceState == "limited")
					{
						game.ViewRace(race.RaceId);
						e.IsProcessed = true;
					}
					if (race.RaceState == "archive")
					{
						// Archived races are opened through a track-player URL built from the
						// scheme, "://" and the race's Url.
						game.ViewRace(JalroTo.Client.Logic.TrackPlayer.SailTrackScheme + "://" + race.Url);
					} 
				}
				catch (Exception ex)
				{
					// Any exception from viewing the race is shown as a message box, with 10 as
					// its second argument.
					game.ShowMessageBox(ex.Message, 10);
				}
			}
		}

		/// <summary>
		/// Races sort by name or by state and then player count, with race id as the tie-break, so
		/// the order stays stable. UpdateRaces sorts the races tab with it.
		/// </summary>
		int CompareRaces(TransportRaceInfo race1, TransportRaceInfo race2)
		{
			// Делегат, учитывает и фильтрацию
			
			string n1 = race1.Name != null ? race1.Name : "";
			string n2 = race2.Name != null ? race2.Name : "";
			int p1 = race1.Players != null? race1.Players.Length : 0;
			int p2 = race2.Players != null? race2.Players.Length : 0;
			
			int order = 0;
			switch (this.tableViews[this.selectedTab].Sort)
			{
			case 0:
				order = n1.CompareTo (n2);
				break;
			case 1:
				// In state order, races with equal state then order by player count. For example,
				// 3 players against 5 gives −2, so the smaller race comes first.
				order = race1.RaceState.CompareTo(race2.RaceState);

				if (order == 0)
					order = p1 - p2;
				break;
			}
			
			if (order == 0)
				order = race1.RaceId - race2.RaceId;
			
			// Inversion comes after the id tie-break, so the whole order is reversed, tie-breaks
			// included.
			if (this.tableViews [this.selectedTab].Invert)
				order = -order;
			
			return order;
		}

		protected void ChangeCurrentTab (BaseElement target)
		{
			// The outgoing tab's scroll is saved here and only here. Calling the int overload
			// directly switches tabs without saving it.
			this.tableViews [this.selectedTab].Scroll = this.table.Scroll;

			// A target that matches no tab button falls back to tab 0.
			int newTabIndex = 0;
			for (int i = 0; i < this.buttonTabs.Length; i++)
				if (target == this.buttonTabs[i])
					newTabIndex = i;
				
			ChangeCurrentTab(newTabIndex);
		}

		public void ChangeCurrentTab(int tab)
		{
			this.selectedTab = tab;

			// The labels are reset to plain names first. UpdatePlayers then rewrites the sailors
			// label with its count.
			this.buttonTabs [0].Text = "Sailors";
			this.buttonTabs [1].Text = "Races";

			UpdateTable ();
			
			// Scroll is restored after the rows are rebuilt, so it applies to the new tab's
			// content.
			this.table.Scroll = this.tableViews [this.selectedTab].Scroll;
		}

		private void UpdateTable()
		{
			// The message button is hidden by default and is shown again only in the case 2 branch
			// when signed in.
			buttonNewMessage.Visible = false;

			switch (selectedTab)
			{
			case 0:
				UpdatePlayers();
				break;
			case 1:
				UpdateRaces();
				break;
			case 2:
				this.UpdateChat ();
				if (game.GameServerConnection != null && game.GameServerConnection.State.AuthStatus == AuthStatus.SignedIn)
				{
					buttonNewMessage.Visible = true;
				}
				break;
			}

			stopwatch.Restart();
		}

		protected void UpdatePlayers()
		{
			TransportPlayerInfo[] players = null;
			int myPlayerHash = 0;

			if (game.GameServerConnection != null && game.GameServerConnection.State.Players != null) // записи регаты
			{
				// A shallow copy is sorted, so the connection's array keeps its order while the
				// player objects are shared.
				players = game.GameServerConnection.State.Players.Clone() as TransportPlayerInfo[];
				
				try 
				{ 
					// The own player is found by index in the server's order. This must happen
					// before the sort, so the player's hash code is kept and matched again after
					// sorting. Any exception here leaves the hash at 0.
					int index = game.GameServerConnection.State.MyPlayerInfoIndex;
					if (index >= 0 && index < players.Length)
						myPlayerHash = players[index].GetHashCode();
				}
				catch {}
			}
			
			int n = 0;
			if (players != null) 
			{
				n = players.Length;

				Array.Sort(players, delegate(TransportPlayerInfo player1, TransportPlayerInfo player2)
				{
					// Делегат, учитывает и фильтрацию
					
					string n1 = player1.Name != null ? player1.Name : "";
					string n2 = player2.Name != null ? player2.Name : "";
					
					int order = 0;
					switch (this.tableViews[this.selectedTab].Sort)
					{
					case 0:
						order = player1.RatingPosition - player2.RatingPosition;
						break;
					case 1:
						// Ratings are compared at thousandths: 12.3456 against 12.3451 differ by
						// 0.5, which casts to 0, so the name tie-break decides.
						order = (int) (player1.Rating * 1000 - player2.Rating * 1000);
						break;
					case 2:
						order = n1.CompareTo (n2);
						break;
					case 3:
						order = player1.Flag.CompareTo (player2.Flag);
						break;
					case 4:
						order = player1.Races - player2.Races;
						break;
					case 5:
						// The status comparison is negated, so it runs the other way from plain
						// string order: a non-empty state such as "race" sorts before "".
						order = -player1.RaceState.CompareTo(player2.RaceState);
						break;
					}
					
					// Equal keys fall back to name order. Invert is applied last, so it reverses
					// that tie-break as well.
					if (order == 0)
						order = n1.CompareTo (n2);
					
					if (this.tableViews [this.selectedTab].Invert)
						order = -order;

					return order;
				});
			}

			// Six columns whose order matches both the comparer cases 0–5 and the header tap limit
			// of 6.
			this.table.Columns = new float[] { 30, 42, 100, 35, 43, 40 };
			this.table.Header = new string[] { "Pos", "Points", "Name", "Flag", "Wins", "Status" };
			this.table.HeaderIcons = new LobbyTable.Icon[6];
			// The rows array is sized n by the column count. With no connection or no players, n
			// is 0 and the table is empty.
			this.table.Rows = new string[n, this.table.Columns.Length];
			this.table.RowIcons = new Dictionary<int, LobbyTable.Icon[]>();
			// Only column 2 carries icons, the platform icon next to the name, and only that
			// column gets the alignment value −1.
			this.table.RowIcons[2] = new LobbyTable.Icon[n];
			this.table.Aligns.Clear();
			this.table.Aligns[2] = -1;

			int sortColumn = this.tableViews[this.selectedTab].Sort;
			
			// The arrow marks the sort column. DOWN is used when inverted, UP otherwise.
			if (0 <= sortColumn && sortColumn < this.table.HeaderIcons.Length)
				this.table.HeaderIcons[sortColumn] = this.tableViews[this.selectedTab].Invert ? sortIconDOWN : sortIconUP;

			var activeBoats = 0;
			this.table.HighlightRow = -1;
			for (int i = 0; i < n; i++)
			{
				// When several rows share the captured hash, the last one wins. With no match,
				// HighlightRow stays −1.
				if (players[i].GetHashCode() == myPlayerHash)
					this.table.HighlightRow = i;

				LobbyTable.Icon iconOS = osIconUnknown;
				bool isLatest = players[i].IsLatestVersion;
				switch (players[i].Platform)
				{
				case PlayerPlatform.Windows:
					iconOS = isLatest ? osIconWIN : osIconWINold;
					break;
				case PlayerPlatform.Android:
					iconOS = isLatest ? osIconAND : osIconANDold;
					break;
				case PlayerPlatform.iOS:
					iconOS = isLatest ? osIconIOS : osIconIOSold;
					break;
				case PlayerPlatform.macOS:
					iconOS = isLatest ? osIconOSX : osIconOSXold;
					break;
				}
				
				this.table.Rows[i, 0] = players[i].RatingPosition.ToString();
				// Points are rounded half up, and a rating of 0 is shown blank.
				this.table.Rows[i, 1] = players[i].Rating != 0 ? Math.Floor (players[i].Rating + 0.5).ToString() : "";
				this.table.Rows[i, 2] = players[i].Name;
				this.table.RowIcons[2][i] = iconOS;
				this.table.Rows[i, 3] = players[i].Flag;
				// Wins are shown as "wins/races", for example "2/10", and left blank when the
				// player has no races.
				this.table.Rows[i, 4] = players[i].Races != 0 ? (players[i].Wins.ToString() + "/" + (players[i].Races.ToString())) : "";
				this.table.Rows[i, 5] = players[i].RaceState;
				
				// A negative rating position blanks Pos, Points, Flag and Wins. Name and Status
				// are kept.
				if (players[i].RatingPosition < 0)
				{
					this.table.Rows[i, 4] = this.table.Rows[i, 3] = this.table.Rows[i, 1] = this.table.Rows[i, 0] = "";
				}
				
				// Rows whose RaceState differs from "" are counted, and the count is appended to
				// the tab label, as in "Sailors 4".
				if (players[i].RaceState != "")
					activeBoats++;
			}
			
			this.buttonTabs [0].Text = "Sailors " + activeBoats.ToString();
		}

		protected void UpdateChat()
		{
			TransportChatInfo[] records = null;
			if (game.GameServerConnection != null && game.GameServerConnection.State.ChatMessages != null) // записи регаты
			{
				// Chat messages are used in the connection's order without copying, since this
				// method does not sort them.
				records = game.GameServerConnection.State.ChatMessages;
			}
			
			int n = 0;
			if (records != null) 
			{
				n = records.Length;
			}
				
			
			this.table.Columns = new float[] { 100, 100, 400 };
			this.table.Header = new string[] { "Time", "Boat", "Message" };
			this.table.Rows = new string[n, this.table.Columns.Length];
			this.table.RowIcons = null;
			
			for (int i = 0; i < n; i++) 
			{
				// Hour and minute are printed without zero padding, so 9:05 shows as "9:5". Null
				// names and texts leave their cells null.
				this.table.Rows [i, 0] = string.Format ("{0}:{1}", records[i].Time.Hour, records[i].Time.Minute);
				if (records[i].Name != null) 
					this.table.Rows [i, 1] = records[i].Name;
				if (records[i].Text != null)
					this.table.Rows [i, 2] = records[i].Text;
			}
		}

		void UpdateRaces()
		{
			races = null;
			if (game.GameServerConnection != null) // записи регаты
			{
			    races = game.GameServerConnection.State.Races;
				// The races are copied before the array is sorted in place, so the connection's
				// own array keeps its order.
				if (races != null)
				{
					// Sorting in place works on this copy, and the copy is what OnTapTableCell
					// indexes later.
					races = races.Clone() as TransportRaceInfo[];
					Array.Sort(races, CompareRaces);
				}
			}

			int n = races != null ? races.Length : 0;

			this.table.Columns = new float[] { 200, 70, 70, 58};
			this.table.Header = new string[] { "Name", "Time/Length", "Players", "Action" };
			this.table.HeaderIcons = new LobbyTable.Icon[4];
			// The sailors tab's icons, alignments and highlighted row do not apply to races.
			this.table.RowIcons = null;
			this.table.Aligns.Clear();
			// Clearing the highlight and icons prevents state left by the sailors tab from showing
			// on race rows.
			this.table.HighlightRow = -1;
			
			int sortColumn = this.tableViews[this.selectedTab].Sort;
			if (0 <= sortColumn && sortColumn < this.table.HeaderIcons.Length)
				this.table.HeaderIcons[sortColumn] = this.tableViews[this.selectedTab].Invert ? sortIconDOWN : sortIconUP;

			this.table.Rows = new string[n, this.table.Columns.Length];
			
			for (int i = 0; i < n; i++)
			{
				this.table.Rows[i, 0] = races[i].Name;
				// Time races show Duration divided by 60 with "m": 600 gives "10m". Other races
				// show Duration divided by 1852, truncated, with "nm": 3704 gives "2nm".
				this.table.Rows[i, 1] = races[i].DurationType == "Time" 
					? ((int)races[i].Duration / 60).ToString() + "m" 
					: ((int)(races[i].Duration / 1852)).ToString() + "nm";

				this.table.Rows[i, 2] = races[i].Players.Length.ToString() + " / " + (races[i].DurationType == "Time" && false
					? ShortName(races[i].Players[races[i].Winner].Name)
					: "");

				// Running, limited and archived races show VIEW, which OnTapTableCell handles. Any
				// other state shows INFO, which that handler leaves without action.
				if (races[i].RaceState == "race" || races[i].RaceState == "limited")
					this.table.Rows[i, 3] = "VIEW";
				else if (races[i].RaceState == "archive")
					this.table.Rows[i, 3] = "VIEW";
				else
					this.table.Rows[i, 3] = "INFO";
			}
		}
		

		/// <summary>
		/// Names at or over the limit are cut to limit − 2 characters plus "...": with the default
		/// limit of 10, "Catamarans" becomes "Catamara...". Shorter names are returned unchanged.
		/// </summary>
		private string ShortName(string name, int limit = 10)
		{
			if (name.Length >= limit)
				return name.Substring(0, limit - 2) + "...";

			return name;
		}
	}
	
}
