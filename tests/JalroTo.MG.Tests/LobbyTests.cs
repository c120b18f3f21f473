using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using GameServer;
using JalroTo.Client.Logic;
using JalroTo.Client.Sound;
using JalroTo.Client.Transport;
using JalroTo.Transport;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using JalroTo.MG.Hud;
using JalroTo.MG.Hud.Elements;
using JalroTo.MG.Hud.Gestures;
using JalroTo.MG.Platform;
using JalroTo.MG.Screens;
using Xunit;

namespace JalroTo.MG.Tests
{
    /// <summary>
    /// The lobby's table over the whole 1280x720 screen at density 1.5, with the built fonts.
    /// Needs a display (xvfb-run).
    /// </summary>
    [Collection("Game")]
    public class LobbyTests : GameTest
    {
        static readonly HudRenderInfo Info = new HudRenderInfo { WidthPixels = 1280, HeightPixels = 720, ScreenDensity = ScreenDensity.Hdpi };
        static readonly GameTime Time = new GameTime(TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(0.03));

        readonly LobbyTable table;

        public LobbyTests()
        {
            table = new LobbyTable(game.GraphicsDevice, Info, content) { Width = Info.WidthDip, Height = Info.HeightDip };
        }

        // Rows start below the header and its padding of an eighth of its height above and below;
        // a row is as tall as the header without its quarter.
        float FirstRowTop { get { return table.TableHeaderHeight * 1.25f; } }
        float RowHeight { get { return table.TableHeaderHeight / 1.25f; } }

        [Fact]
        public void TapOnTheLowerPartOfARowPicksThatRow()
        {
            table.Columns = new float[] { 1, 1 };
            table.Header = new[] { "Name", "Players" };
            table.Rows = new[,] { { "Race 1", "1" }, { "Race 2", "2" }, { "Race 3", "3" } };
            int row = -1;
            table.TapCell += (s, e) => row = e.TapRow;

            table.ProcessTap(new TapEventArgs(Time, 0, new Vector2(300, FirstRowTop + RowHeight - 2)));

            Assert.Equal(0, row);
        }

        [Fact]
        public void RightAlignedTextKeepsItsPaddingInsideTheColumn()
        {
            table.Columns = new float[] { 1 };
            table.Header = new[] { "Wins" };
            table.Rows = new[,] { { "WWWW" } };
            table.Aligns[0] = 1;

            var pixels = Render(Info.WidthPixels, Info.HeightPixels, () => table.Draw(new DrawElementContext { GraphicsDevice = game.GraphicsDevice }));

            // The rightmost bright (text) pixel of the row; the row's divider line is dim.
            int right = -1;
            for (int y = (int)FirstRowTop; y < FirstRowTop + RowHeight; y++)
                for (int x = 0; x < Info.WidthPixels; x++)
                    if (pixels[y * Info.WidthPixels + x].R > 200)
                        right = Math.Max(right, x);

            // The text ends a third of the font height (a row) before the column's right edge.
            Assert.InRange(right, Info.WidthPixels / 2, Info.WidthPixels - RowHeight / 6);
        }
    }

    /// <summary>
    /// The lobby screen of the game, loaded and updated as the game does it, on the game server
    /// stand-in (free ports). Needs a display (xvfb-run).
    /// </summary>
    [Collection("Game")]
    public class LobbyScreenTests
    {
        static readonly GameTime Time = new GameTime(TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(0.03));

        /// <summary>The game's first screen, the lobby, set up as the game does it, with the game connecting to its server.</summary>
        static LobbyScreen OpenLobby(JalroToScreenManager game)
        {
            game.graphics.IsFullScreen = false;
            ((IGraphicsDeviceManager)game.graphics).CreateDevice();
            var lobby = (LobbyScreen)game.ActiveScreen;
            lobby.Initialize(game);
            game.Connect();
            lobby.LoadContent();
            return lobby;
        }

        [Fact]
        public void DecliningAnInvitationTheServerHasDroppedSinceDoesNotThrow()
        {
            Environment.SetEnvironmentVariable(LocalSearch.AddressVariable, "127.0.0.1");
            using (var server = new Server(new ServerOptions { Port = 0, UdpPort = 0, HttpPort = 0, Bots = 0, TracksFolder = Path.GetTempPath() }))
            {
                server.Start();
                var phone = new Phone { ServerAddress = "127.0.0.1:" + server.Port };
                using (var game = new JalroToScreenManager(phone))
                {
                    var lobby = OpenLobby(game);
                    var state = game.GameServerConnection.State;
                    void Frames(Func<bool> until)
                    {
                        var watch = Stopwatch.StartNew();
                        while (!until())
                        {
                            Assert.True(watch.Elapsed.TotalSeconds < 20, "timed out");
                            Thread.Sleep(20);
                            state.Dispatch();
                            lobby.Update(Time, new TouchCollection());
                        }
                    }

                    Frames(() => state.MyPlayerInfo != null);
                    server.Invite(state.MyPlayerInfo.Name, null);
                    Frames(() => phone.Invitation != null);
                    // The player joins while the dialog is still open: the server drops the invitation.
                    game.GameServerConnection.JoinRace();
                    Frames(() => state.InLobbyResponse.InvitedToRace == null);

                    Assert.Null(Record.Exception(() => phone.Invitation(false)));
                    game.Disconnect();
                }
            }
        }

        [Fact]
        public void RacesTabListsTheRacesInTheOrderItsHeaderShows()
        {
            // No server answers: the races are those a lobby response left.
            var phone = new Phone { ServerAddress = "127.0.0.1:1" };
            using (var game = new JalroToScreenManager(phone))
            {
                var lobby = OpenLobby(game);
                // Listed newest first: the waiting Race 9 to Race 5, then the archived Race 4 to Race 0.
                game.GameServerConnection.State.InLobbyResponse = new InLobbyResponse { Races = Enumerable.Range(0, 10).Reverse().Select(i => new TransportRaceInfo
                {
                    RaceId = i, Name = "Race " + i, RaceState = i < 5 ? "archive" : "waiting", Url = "127.0.0.1:1/" + i, Players = new TransportPlayerInfo[0],
                }).ToArray() };
                lobby.ChangeCurrentTab(1);
                lobby.Update(Time, new TouchCollection());

                // Sorted by name, the archived races fill the upper rows: the VIEW (Action column) of one opens its track.
                lobby.Update(Time, new TouchCollection(new[] { new TouchLocation(1, TouchLocationState.Pressed, new Vector2(565, 120)) }));
                Assert.NotSame(lobby, game.ActiveScreen);
                game.Disconnect();
            }
        }

        /// <summary>The phone: its preferences and a 800x480 screen at density 1; an invitation waits for the test's answer.</summary>
        class Phone : IPlatformServices, IPreferencesService, IDeviceInfoService
        {
            public Action<bool> Invitation;

            public void ShowInvitationToRace(string message, Action<bool> callback) { Invitation = callback; }

            public IPreferencesService PreferenceService { get { return this; } }
            public IDeviceInfoService DeviceInfoService { get { return this; } }
            public ISoundProvider SoundProvider { get { return null; } }
            public ClientInfo ClientInfo { get { return ClientInfo.Empty; } }
            public string UserAppFolder { get { return Path.GetTempPath(); } }
            public void ShowLoginForm(IGameServerConnection connection, bool prevLoginFailed = false) { }
            public void ShowEditProfileForm(IGameServerConnection connection) { }
            public void ShowNameForm(IGameServerConnection connection) { }
            public void LoginViaProvider(IGameServerConnection connection, string provider) { }
            public void ShowChatForm(IGameServerConnection connection, Action<bool> callback, System.Drawing.RectangleF touchRect) { }
            public void ShowMessageBox(string message) { }
            public void ShowSettingForm(WorldSettings settings, IGameServerConnection connection) { }
            public void OpenBrowser(string url) { }
            public void OpenFolder(string subdir) { }
            public void StartRaceLauncher() { }
            public void RateThisAppForm() { }
            public void OnActivateWanted() { }
            public WorldSettings ReadLaunchSettings() { return new WorldSettings(); }

            public string PlayerName { get; set; }
            public string AuthToken { get; set; }
            public bool IsFullscreen { get; set; }
            public float MasterVolume { get; set; }
            public string ServerAddress { get; set; }
            public enMouseWheelMode MouseWheelMode { get; set; }
            public void Save() { }

            public ScreenDensity ScreenDensity { get { return ScreenDensity.Mdpi; } }
            public DeviceLayoutType DeviceLayoutType { get { return DeviceLayoutType.Phone; } }
            public bool IsMouseVisible { get { return true; } }
            public int WidthPixels { get { return 800; } }
            public int HeightPixels { get { return 480; } }
        }
    }
}
