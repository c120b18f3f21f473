// Stand-in for the game's server (stubs/GameServer): the program, its options and console commands.
using System;
using System.Threading;

namespace GameServer
{
	/// <summary>
	/// Starts the server with the command line's options, then reads console commands:
	/// "invite NAME [RACEID]", "quit".
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			ServerOptions options;
			try
			{
				options = ServerOptions.Parse(args);
			}
			catch (Exception ex) when (ex is ArgumentException || ex is FormatException)
			{
				Console.Error.WriteLine(ex.Message);
				Console.Error.WriteLine("Options: --port 8071 --udp-port N --http-port 8073 --lan --resources DIR --tracks DIR " +
					"--polars PNG --bots 3 --wait 15 --prestart 30 --race-max 300 --results 10 --course 250");
				return 2;
			}

			using (var server = new Server(options))
			{
				server.Start();
				Console.WriteLine("Game server stand-in on 127.0.0.1: TCP {0}, UDP {1}, HTTP {2}{3}",
					server.Port, server.UdpPort, server.HttpPort, options.Lan ? ", LAN search on UDP 8072" : "");
				string line;
				while ((line = Console.ReadLine()) != null)
				{
					var words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
					if (words.Length == 0) continue;
					if (words[0] == "quit") return 0;
					int raceId;
					if (words[0] == "invite" && words.Length >= 2)
						Console.WriteLine(server.Invite(words[1], words.Length > 2 && int.TryParse(words[2], out raceId) ? raceId : (int?)null));
					else
						Console.WriteLine("Commands: invite NAME [RACEID], quit");
				}
				// No console (started in the background): serve until killed.
				Thread.Sleep(Timeout.Infinite);
			}
			return 0;
		}
	}
}
