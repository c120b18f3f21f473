using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Android.App;
using Android.Device;
using Android.Widget;
using GameServer;
using JalroTo.AndroidApp;
using JalroTo.Client.Transport;
using Xunit;

// The device's screen and the app's preferences are one per process: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JalroTo.AndroidApp.Tests
{
	/// <summary>
	/// The phone the tests use: the app's launcher activity as the current game activity, its platform
	/// services, the console keyboard a person types on, and the game server stand-in on free ports.
	/// </summary>
	static class Device
	{
		[ModuleInitializer]
		internal static void Init()
		{
			// Preferences go to a fresh app folder; LAN search asks this machine only.
			Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Path.GetTempPath(), "jalroto-app-tests-" + Guid.NewGuid().ToString("N")));
			Environment.SetEnvironmentVariable("JALROTO_LAN_SEARCH_ADDRESS", "127.0.0.1");
		}

		public static readonly LobbyActivity Activity = Start();
		public static readonly AndroidPlatformServices Services = new AndroidPlatformServices(Activity);

		private static LobbyActivity Start()
		{
			var activity = new LobbyActivity();
			Microsoft.Xna.Framework.Game.Activity = activity;
			return activity;
		}

		/// <summary>Types the lines on the console keyboard.</summary>
		public static void Type(params string[] lines)
		{
			foreach (var line in lines)
			{
				Keyboard.Execute(line);
			}
		}

		/// <summary>The layout of the dialog on top, or null.</summary>
		public static string Shown
		{
			get { var d = Screen.Top as Dialog; return d == null || d.Content == null ? null : d.Content.LayoutName; }
		}

		/// <summary>The message of the dialog on top, or null.</summary>
		public static string Message
		{
			get { var d = Screen.Top as Dialog; return d == null ? null : d.Message; }
		}

		/// <summary>The text of the view with that id on top.</summary>
		public static string Text(string id)
		{
			return Screen.Views(Screen.Top).OfType<TextView>().Single(v => v.IdName == id).Text;
		}

		public static Server StartServer(bool lan = false)
		{
			var watch = Stopwatch.StartNew();
			while (true)
			{
				try
				{
					var server = new Server(new ServerOptions { Port = 0, UdpPort = 0, HttpPort = 0, Lan = lan, Bots = 0,
						TracksFolder = Path.Combine(Path.GetTempPath(), "jalroto-app-tests-tracks") });
					server.Start();
					return server;
				}
				catch (System.Net.Sockets.SocketException) when (watch.Elapsed.TotalSeconds < 20)
				{
					// Another test run's LAN server holds the LAN search port.
					Thread.Sleep(200);
				}
			}
		}

		/// <summary>Connects as the game does, and waits until the player is anonymous in the lobby.</summary>
		public static GameServerConnection Connect(Server server)
		{
			var connection = new GameServerConnection(null, "localhost:" + server.Port);
			connection.AnonimousBegin(Services.ClientInfo);
			WaitFor(() => connection.State.NetworkStatus == NetworkStatus.Connected && connection.State.AuthStatus == AuthStatus.NotSignedIn, connection);
			return connection;
		}

		/// <summary>Runs the game thread's part (Dispatch each frame) until the condition holds.</summary>
		public static void WaitFor(Func<bool> condition, GameServerConnection connection)
		{
			var watch = Stopwatch.StartNew();
			while (!condition())
			{
				Assert.True(watch.Elapsed.TotalSeconds < 20, "timed out");
				Thread.Sleep(20);
				connection.State.Dispatch();
			}
		}
	}
}
