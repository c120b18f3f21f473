// Stand-in for the game's server (stubs/GameServer): one race, sailed with the project's own World,
// Race and EventsLog, with computer boats steered by Autopilot.
using System;
using System.Collections.Generic;
using System.Linq;
using JalroTo;
using JalroTo.Dto;
using JalroTo.GameEvents;
using JalroTo.Transport;
using Microsoft.Xna.Framework;

namespace GameServer
{
	/// <summary>
	/// The race's EventsLog with the two events a server adds itself: a boat joining or leaving.
	/// </summary>
	public class ServerEventsLog : EventsLog
	{
		/// <summary>A boat joins the race (the first events of a race are these).</summary>
		public void RacerAdded(double worldTime, ushort vesselId, string name, Color main, Color hull, Color spinnaker)
		{
			AddGameEvent(GameEventType.RacerAdded, new RacerAddedEventData
			{
				GameTime = worldTime, VesselId = vesselId, Name = name, Country = "",
				MainColor = main.PackedValue, HullColor = hull.PackedValue, SpinnakerColor = spinnaker.PackedValue
			});
		}

		/// <summary>A boat leaves the race while it waits for racers.</summary>
		public void RacerRemoved(double worldTime, ushort vesselId)
		{
			AddGameEvent(GameEventType.RacerRemoved, new VesselIdEventData { GameTime = worldTime, VesselId = vesselId });
		}
	}

	/// <summary>
	/// A boat in a race: a player's (Session set) or a computer's (Autopilot set).
	/// </summary>
	public class Racer
	{
		public Vessel Vessel;
		public string Name;
		public Color Color;
		public Autopilot Autopilot;
		public PlayerSession Session;
	}

	/// <summary>
	/// Waits for racers (from the first player's join, WaitDuration), prestarts, starts, ends through
	/// Race, shows results for ResultsDuration, then is archived as a track file. Callers hold the
	/// server lock.
	/// </summary>
	public class ServerRace
	{
		public readonly int Id;
		public readonly string Name;
		public readonly Settings Settings = new Settings();
		public readonly World World;
		public readonly ServerEventsLog Log = new ServerEventsLog();
		public readonly List<Racer> Racers = new List<Racer>();
		public readonly MarkInfo[] Marks;
		public readonly int[] MarksIterations;
		public readonly double WindStartTime;
		public readonly int WindSeed1, WindSeed2;
		/// <summary>When the race starts (or started), for the lobby.</summary>
		public DateTime StartTime;
		/// <summary>Set once the results time is over; the track is then at TrackName.</summary>
		public bool IsArchived;
		public string TrackName;

		private readonly ServerOptions options;
		private readonly IPolars polars;
		private readonly WindGrid wind;
		private readonly Race race;
		private readonly TrackRecorder recorder;
		private double? waitEnd;
		private double resultsEnd;
		/// <summary>Boats are numbered from 1: the client reads vessel id 0 as "no boat of mine".</summary>
		private ushort nextVesselId = 1;

		public ServerRace(int id, ServerOptions options, IPolars polars)
		{
			Id = id;
			Name = "Race " + id;
			this.options = options;
			this.polars = polars;
			World = new World(Settings);
			wind = new WindGrid(Settings);
			var random = new Random();
			WindSeed1 = random.Next();
			WindSeed2 = random.Next();
			wind.Init(WindStartTime, WindSeed1, WindSeed2);
			race = new Race(World, wind, options.RaceMaxDuration, options.ResultsDuration, Log);

			List<Mark> marks;
			List<int> iterations;
			Distance.GenerateDistance_upNdown(out marks, out iterations, 1f, 60f + 12f * (options.Bots + 2),
				options.CourseLength, 40f, options.CourseLength / 4, (float)World.VesselModelDeclaration.HullLength * 2f, 1);
			World.AddMarks(marks.ToArray(), iterations.ToArray());
			Marks = marks.Select(m => new MarkInfo
			{
				Name = m.Name, PositionX = m.Position.X, PositionY = m.Position.Y,
				SecondaryPositionX = m.PositionSecondary.X, SecondaryPositionY = m.PositionSecondary.Y,
				RuleRole = (byte)m.RuleRole, Type = (byte)m.Type, ZoneRadius = m.ZoneRadius, LeftDistanceMark = m.LeftDistanceMark
			}).ToArray();
			MarksIterations = iterations.ToArray();
			recorder = new TrackRecorder(this);

			for (int i = 0; i < options.Bots; i++)
				AddRacer("Bot " + (i + 1), Color.Red, null).Autopilot = new Autopilot();
		}

		/// <summary>The World's race state.</summary>
		public RaceState State { get { return World.RaceState; } }

		/// <summary>Waiting for racers: players can join.</summary>
		public bool IsOpen { get { return State == RaceState.WaitingForRacers; } }

		/// <summary>Players' boats in the race.</summary>
		public int PlayersCount { get { return Racers.Count(r => r.Session != null); } }

		/// <summary>"waiting" while it waits for racers, "race" while live, "archive" once archived.</summary>
		public string LobbyState
		{
			get { return IsArchived ? "archive" : IsOpen ? "waiting" : "race"; }
		}

		/// <summary>
		/// Puts a player's boat on the start area; the first player starts the wait for racers.
		/// </summary>
		public Racer Join(PlayerSession session)
		{
			var racer = AddRacer(session.Name, Color.White, session);
			if (waitEnd == null)
			{
				waitEnd = World.WorldTime + options.WaitDuration;
				World.WaitForRacers(World.WorldTime, options.WaitDuration);
				Log.WaitingForRacers(World.WorldTime, options.WaitDuration);
				StartTime = DateTime.UtcNow.AddSeconds(options.WaitDuration + options.PrestartDuration);
			}
			return racer;
		}

		/// <summary>
		/// Takes the boat out while waiting; later its race is abandoned (DNS or DNF).
		/// </summary>
		public void Leave(PlayerSession session)
		{
			var racer = Racers.FirstOrDefault(r => r.Session == session);
			if (racer == null) return;
			racer.Session = null;
			if (IsOpen)
			{
				World.RemoveVessel(racer.Vessel.Id);
				Racers.Remove(racer);
				Log.RacerRemoved(World.WorldTime, racer.Vessel.Id);
				if (PlayersCount == 0) waitEnd = null;
			}
			else
			{
				race.UserAbandonRace(racer.Vessel);
			}
		}

		/// <summary>Advances the race by dt seconds of game time.</summary>
		public void Tick(float dt)
		{
			if (IsArchived) return;
			if (State == RaceState.WaitingForRacers)
			{
				// Boats lie still on the start area until the prestart.
				World.WorldTime += dt;
				if (waitEnd != null && World.WorldTime >= waitEnd.Value) Prestart();
				return;
			}

			foreach (var r in Racers)
			{
				if (r.Autopilot != null)
				{
					r.Autopilot.Vessel = r.Vessel;
					r.Vessel.SetControls(r.Autopilot.Update(dt, World));
				}
				else if (r.Session != null && r.Session.JoinedRace == this)
				{
					r.Vessel.SetControls(r.Session.Controls);
				}
			}
			var before = State;
			race.Update();
			wind.UpdateToTime(World.WorldTime + dt);
			World.Update(dt, wind);
			World.UpdateWindShadows(dt, wind);

			if (before != RaceState.Ended)
			{
				recorder.AddFrame();
				if (State == RaceState.Ended)
				{
					resultsEnd = World.WorldTime + options.ResultsDuration;
					TrackName = recorder.Save(options.TracksFolder);
				}
			}
			else if (World.WorldTime >= resultsEnd)
			{
				IsArchived = true;
			}
		}

		private void Prestart()
		{
			World.PrestartRace(World.WorldTime + options.PrestartDuration, false);
			Log.RacePrestarted(World.WorldTime, options.PrestartDuration,
				string.Format("{0} starts in {1:0} s", Name, options.PrestartDuration));
			StartTime = DateTime.UtcNow.AddSeconds(options.PrestartDuration);
			recorder.Begin(options.PrestartDuration);
		}

		private Racer AddRacer(string name, Color color, PlayerSession session)
		{
			var vessel = new Vessel(nextVesselId++, Settings, polars);
			World.AddVessel(vessel, World.GenerateInitialPos(), 90f);
			var racer = new Racer { Vessel = vessel, Name = name, Color = color, Session = session };
			Racers.Add(racer);
			Log.RacerAdded(World.WorldTime, vessel.Id, name, color, Color.White, color);
			return racer;
		}

		/// <summary>The boats' state as World datagrams and track frames carry it.</summary>
		public VesselInfo[] GetVesselInfos()
		{
			return World.GetVessels().Values.Select(v => new VesselInfo
			{
				Id = v.Id, ControlState = v.ControlState,
				SpinnakerPosition = (float)v.SpinnakerPosition, FreeSailsPosition = (float)v.FreeSailsPosition,
				Velocity = (float)v.Velocity, AngleToWind = (float)v.AngleToWind,
				HeelingAngle = (float)v.HeelingAngle, AngularVelocity = (float)v.AngularVelocity,
				RawPosition = new[] { v.Position.M11, v.Position.M12, v.Position.M21, v.Position.M22, v.Position.M41, v.Position.M42 }
			}).ToArray();
		}

		/// <summary>
		/// The join answer: the race and its boats, all on the water from the join on (so the client
		/// stops polling JoinRace before it listens; events and answers share one stream).
		/// </summary>
		public RaceStateDto GetStateDto(ushort vesselId)
		{
			return new RaceStateDto
			{
				RaceId = Id, RaceName = Name, RaceInfo = LobbyState, VesselId = vesselId,
				Vessels = Racers.Select(r => new VesselDto { Id = r.Vessel.Id, IsOnWater = true }).ToArray(),
				Marks = Marks, MarksIterations = MarksIterations,
				WindStartTime = WindStartTime, WindSeed1 = WindSeed1, WindSeed2 = WindSeed2,
				WindHelpersMode = WindHelpersMode.AllIsOn, Settings = Settings
			};
		}
	}
}
