using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using GameServer;
using JalroTo;
using JalroTo.Client.Logic;
using JalroTo.Client.Tests;
using JalroTo.Client.Transport;
using JalroTo.GameEvents;
using Xunit;

// The LAN test's server answers every client's LAN search on 127.0.0.1: no two tests at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GameServer.Tests
{
	/// <summary>
	/// Starts the stand-in on free ports with short race timings, and drives the game's own
	/// connection the way the game thread does (Dispatch each frame).
	/// </summary>
	static class Harness
	{
		[System.Runtime.CompilerServices.ModuleInitializer]
		internal static void Init()
		{
			// LAN search asks this machine only.
			Environment.SetEnvironmentVariable(LocalSearch.AddressVariable, "127.0.0.1");
		}

		public static Server StartServer(bool lan = false)
		{
			var server = new Server(new ServerOptions
			{
				Port = 0, UdpPort = 0, HttpPort = 0, Lan = lan, Bots = 2,
				WaitDuration = 0.5f, PrestartDuration = 1.5f, RaceMaxDuration = 4f, ResultsDuration = 0.5f,
				TracksFolder = Path.Combine(Path.GetTempPath(), "jalroto-tests-" + Guid.NewGuid().ToString("N"))
			});
			var watch = Stopwatch.StartNew();
			while (true)
			{
				try
				{
					server.Start();
					return server;
				}
				catch (System.Net.Sockets.SocketException) when (lan && watch.Elapsed.TotalSeconds < 20)
				{
					// Another test run's LAN server holds UDP 8072: wait for it to end.
					server.Dispose();
					Thread.Sleep(500);
				}
			}
		}

		public static GameServerConnection Connect(Server server, string token = null)
		{
			var connection = new GameServerConnection(null, "127.0.0.1:" + server.Port);
			if (token == null) connection.AnonimousBegin(ClientInfo.Empty);
			else connection.Begin(token, ClientInfo.Empty);
			return connection;
		}

		/// <summary>Runs frames (Dispatch, then each mode's Update) until the condition holds.</summary>
		public static void WaitFor(Func<bool> condition, GameServerConnection connection, params IGameMode[] modes)
		{
			var watch = Stopwatch.StartNew();
			while (!condition())
			{
				Assert.True(watch.Elapsed.TotalSeconds < 20, "timed out");
				Thread.Sleep(20);
				connection.State.Dispatch();
				foreach (var mode in modes) mode.Update(0.02);
			}
		}

		/// <summary>Runs one command through the connection and returns its answer.</summary>
		public static TResp Execute<TReq, TResp>(GameServerConnection connection, JalroTo.Transport.TcpRequest id, TReq request)
			where TResp : class, new()
		{
			TResp response = null;
			connection.ExecuteCommand<TReq, TResp>(id, request, r => response = r);
			WaitFor(() => response != null, connection);
			return response;
		}

		public static IPolars Polars = PolarsFile.Load(PolarsFile.DefaultPath);
	}

	/// <summary>The game's side of a mode (the client tests' Hooks), which also records the events it hands on.</summary>
	class FakeGame : Hooks, IGameEventsHandler
	{
		public readonly ConcurrentQueue<GameEventType> Events = new ConcurrentQueue<GameEventType>();
		public IGameEventsHandler Mode;

		/// <summary>Records the event, then hands it to the mode.</summary>
		public void OnEventReceived(GameEventType type, GameEventData data)
		{
			Events.Enqueue(type);
			Mode.OnEventReceived(type, data);
		}
	}
}
