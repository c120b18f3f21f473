// Stand-in for the game's server (stubs/GameServer): records a race from its prestart and keeps it as
// a track file in the format JalroTo's TrackReader reads (TrackPlayer replays it).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JalroTo.Tracking;
using JalroTo.Transport;

namespace GameServer
{
	/// <summary>
	/// The header holds the course, wind and boats at the prestart; each tick adds a frame with
	/// the boats' state and the events logged since the previous frame.
	/// </summary>
	public class TrackRecorder
	{
		private readonly ServerRace race;
		private readonly List<TrackFrame> frames = new List<TrackFrame>();
		private TrackHeader header;
		private int eventsCount;

		public TrackRecorder(ServerRace race)
		{
			this.race = race;
		}

		/// <summary>Starts the track at the prestart.</summary>
		public void Begin(float prestartDuration)
		{
			eventsCount = race.Log.Count;
			var infos = race.GetVesselInfos();
			header = new TrackHeader
			{
				RaceName = race.Name, Settings = race.Settings,
				WindStartTime = race.WindStartTime, WindSeed1 = race.WindSeed1, WindSeed2 = race.WindSeed2,
				Marks = race.Marks, MarksIterations = race.MarksIterations,
				PrestartTime = race.World.WorldTime, PrestartDuration = prestartDuration,
				Vessels = race.Racers.Select(r => new TrackHeaderVessel
				{
					Name = r.Name, MainColor = r.Color.PackedValue, HullColor = Microsoft.Xna.Framework.Color.White.PackedValue,
					SpinnakerColor = r.Color.PackedValue, Info = infos.First(i => i.Id == r.Vessel.Id)
				}).ToArray()
			};
		}

		/// <summary>Adds the boats' state now and the events since the last frame.</summary>
		public void AddFrame()
		{
			var events = race.Log.Take(eventsCount);
			eventsCount += events.Length;
			frames.Add(new TrackFrame { Time = race.World.WorldTime, Vessels = race.GetVesselInfos(), Events = events });
		}

		/// <summary>Writes the track into folder; returns its file name.</summary>
		public string Save(string folder)
		{
			string name = string.Format("race{0}-{1:N}.track", race.Id, System.Guid.NewGuid());
			using (var stream = File.Create(Path.Combine(folder, name)))
			{
				// The messages' framing is the TCP protocol's (TrackReader's format); the protocol object
				// is left undisposed, the using closes the file.
				var writer = new TcpProtocol(stream, 0, TcpProtocol.Version);
				writer.WriteToStream(header);
				foreach (var frame in frames) writer.WriteToStream(frame);
			}
			return name;
		}
	}
}
