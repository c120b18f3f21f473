// Stand-in for the game's server (stubs/GameServer): its command-line options.
using System;
using System.Globalization;
using System.IO;

namespace GameServer
{
	/// <summary>
	/// Where the stand-in listens and how long each phase of its races lasts (seconds).
	/// </summary>
	public class ServerOptions
	{
		/// <summary>TCP port of the game protocol (0 = any free port).</summary>
		public int Port = 8071;
		/// <summary>UDP port of the world stream; -1 = the same number as the TCP port (0 = any free port).</summary>
		public int UdpPort = -1;
		/// <summary>HTTP port serving tracks and resources (0 = any free port).</summary>
		public int HttpPort = 8073;
		/// <summary>Runs as a LAN server: answers LAN search on UDP 8072 and signs guests in by nick.</summary>
		public bool Lan;
		/// <summary>Folder of downloadable resources (asset name + ".xnb"), or null.</summary>
		public string ResourcesFolder;
		/// <summary>Folder where finished races are kept as track files.</summary>
		public string TracksFolder = Path.Combine(Path.GetTempPath(), "jalroto-tracks");
		/// <summary>Polar texture (PNG) for the boats.</summary>
		public string PolarsFile;
		/// <summary>Computer boats in each race.</summary>
		public int Bots = 3;
		/// <summary>Waiting for racers, counted from the first player's join.</summary>
		public float WaitDuration = 15;
		/// <summary>Countdown from prestart to start.</summary>
		public float PrestartDuration = 30;
		/// <summary>Longest race; boats still racing then get DNF.</summary>
		public float RaceMaxDuration = 300;
		/// <summary>Results shown after the race ends, before it goes to the archive.</summary>
		public float ResultsDuration = 10;
		/// <summary>Height of the windward marks above the start line (metres).</summary>
		public float CourseLength = 250;

		/// <summary>
		/// Reads "--name value" pairs and the "--lan" flag; unknown options throw.
		/// </summary>
		public static ServerOptions Parse(string[] args)
		{
			var o = new ServerOptions();
			for (int i = 0; i < args.Length; i++)
			{
				string a = args[i];
				if (a == "--lan") { o.Lan = true; continue; }
				if (i + 1 >= args.Length) throw new ArgumentException("Missing value for " + a);
				string v = args[++i];
				switch (a)
				{
					case "--port": o.Port = int.Parse(v); break;
					case "--udp-port": o.UdpPort = int.Parse(v); break;
					case "--http-port": o.HttpPort = int.Parse(v); break;
					case "--resources": o.ResourcesFolder = v; break;
					case "--tracks": o.TracksFolder = v; break;
					case "--polars": o.PolarsFile = v; break;
					case "--bots": o.Bots = int.Parse(v); break;
					case "--wait": o.WaitDuration = F(v); break;
					case "--prestart": o.PrestartDuration = F(v); break;
					case "--race-max": o.RaceMaxDuration = F(v); break;
					case "--results": o.ResultsDuration = F(v); break;
					case "--course": o.CourseLength = F(v); break;
					default: throw new ArgumentException("Unknown option " + a);
				}
			}
			return o;
		}

		private static float F(string v)
		{
			return float.Parse(v, CultureInfo.InvariantCulture);
		}
	}
}
