/*
 * Runs the client side of a networked race by mirroring server state onto a local world. Server
 * events come in through `OnEventReceived` onto a queue and are applied on the next `Update`,
 * before the latest world datagram. A new datagram snaps every known vessel to the server values
 * and sets world time, then advances by the measured transport delay; without one, wind and world
 * simulate forward by the frame time. `ContentLoaded` must run before `Update`, since it builds
 * the world and wind from the connection's start-listen response. The player's vessel is the one
 * whose id matches the connection's join response.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using JalroTo.Client.Transport;
using JalroTo.GameEvents;
using JalroTo.Transport;

namespace JalroTo.Client.Logic
{
    public class MultiplayerMode: IGameMode, IGameEventsHandler
    {
        /// <summary>
        /// Supplies world datagrams, join state and transport delay, and receives the player's
        /// control state each frame.
        /// </summary>
        readonly IGameServerConnection connection = null;
        private IPolars polars = null;
        private ISailSounds sailSounds = null;

        private IClientGameEvents clientGameEvents = null;
        private ClientWorldState worldState;

        private WindGrid wind;

        /// <summary>
        /// Compared by reference, so each received datagram object is applied only once.
        /// </summary>
        private WorldDatagram lastServerState = null;
        private DateTime lastServerStateRecTime;

        /// <summary>
        /// Stays null until `SetControls` is first called; it is copied to the connection on every
        /// `Update`.
        /// </summary>
        private VesselControlState? playerControlState = null;

        private double trackTimer = 0;

        /// <summary>
        /// Maps vessel id to a name of at most 15 characters for the results table. Entries are
        /// overwritten on a repeated add and are not removed with the racer, so finished racers who
        /// left can still be named.
        /// </summary>
        private readonly Dictionary<ushort, string> raceResultsNames = new Dictionary<ushort, string>();

        public MultiplayerMode(IGameServerConnection connection)
        {
            this.connection = connection;
            // This is a static assignment, so it sets the vessel model for every world created
            // afterwards, not just this mode's.
            JalroTo.World.VesselModelDeclaration = VesselModelDeclaration.VesselJ80();
            lastServerStateRecTime = DateTime.UtcNow;
        }

        /// <summary>
        /// Multiplayer reports loading as finished at once.
        /// </summary>
        public GameLoadingState GameLoadingState
        {
            get { return GameLoadingState.GameLoadingFinished; }
        }

        public void SetControls(VesselControlState controlState)
        {
            playerControlState = controlState;
        }

        /// <summary>
        /// Controls are handed to the connection before syncing, so the latest input goes out with
        /// this frame.
        /// </summary>
        public void Update(double dt)
        {
            connection.State.ControlState = playerControlState;
            SyncGameState(wind, worldState, dt);
        }

        /// <summary>
        /// Events are drained first, so racers added this frame exist before the datagram is
        /// applied. With a new datagram the frame's dt is not used for wind or world. Instead time
        /// is set to the server's `GameTime` and advanced by the transport delay; for example,
        /// `GameTime` 100 with a delay of 0.2 leaves the world near 100.2.
        /// </summary>
        private void SyncGameState(WindGrid wind, ClientWorldState world, double dt)
        {
            SyncEvents();

            WorldDatagram worldDatagram = connection.State.WorldState;
            if (worldDatagram != null && worldDatagram != lastServerState)
            {
                lastServerState = worldDatagram;
                foreach (VesselInfo vInfo in worldDatagram.Vessels)
                {
                    ClientVesselState vState = world.GetVessel(vInfo.Id);
                    // Vessels the server reports but that no `RacerAdded` event has created yet
                    // are skipped.
                    if (vState == null)
                        continue;
                    Vessel vessel = vState.Vessel;
                    vessel.Sync(vInfo.ControlState, vInfo.SpinnakerPosition, vInfo.FreeSailsPosition,
                        vInfo.Velocity, vInfo.AngleToWind, vInfo.HeelingAngle, vInfo.AngularVelocity, vInfo.RawPosition, world.World);
                }

                // World time is set before the course tracks are rebuilt, so the tracks use the
                // server time.
                wind.UpdateToTime(worldDatagram.GameTime);
                world.World.WorldTime = worldDatagram.GameTime;
                world.World.UpdateCourseTracks();

                if (connection.State.TransportDelay > 0)
                {
                    wind.Update((float)connection.State.TransportDelay);
                    world.World.Update((float)connection.State.TransportDelay, wind);
                }
            }
            else
            {
                // With no new datagram, the local simulation extrapolates by the frame time.
                wind.Update((float)dt);
                world.World.Update((float)dt, wind);
            }

            // Tracks and wind shadows advance by the frame time in both branches.
            worldState.World.UpdateTracks((float)dt);
            worldState.World.UpdateWindShadows((float)dt, wind);
        }

        /// <summary>
        /// A `ConcurrentQueue` lets enqueueing and dequeueing happen on different threads without
        /// extra locking.
        /// </summary>
        private readonly ConcurrentQueue<GameEvent> gameEvents = new ConcurrentQueue<GameEvent>();

        private void SyncEvents()
        {
            GameEvent gameEvent;
            // Every event queued so far is applied this frame, in the order received.
            while (gameEvents.TryDequeue(out gameEvent))
            {
                // Event types not listed here are dropped. `Data` must be the class matching
                // `Type`, or the cast throws `InvalidCastException`.
                switch (gameEvent.Type)
                {
                    case GameEventType.RacerAdded:
                        OnRacerAddedReceived((RacerAddedEventData)gameEvent.Data);
                        break;

                    case GameEventType.RacerRemoved:
                        OnRacerRemoved((VesselIdEventData)gameEvent.Data);
                        break;

                    case GameEventType.WaitingForRacers:
                        OnWaitingForRacersReceived((RaceEventData)gameEvent.Data);
                        break;

                    case GameEventType.RacePrestarted:
                        OnRacePrestartedReceived((RaceEventData)gameEvent.Data);
                        break;

                    case GameEventType.RaceStarted:
                        OnRaceStartedReceived((RaceEventData)gameEvent.Data);
                        break;

                    case GameEventType.MarkValidated:
                        OnMarkValidatedReceived((MarkValidatedEventData)gameEvent.Data);
                        break;

                    case GameEventType.PenaltyImposed:
                        OnPenaltyImposedReceived((PenaltyImposedEventData)gameEvent.Data);
                        break;

                    case GameEventType.PenaltyRescinded:
                        OnPenaltyRescindedReceived((PenaltyRescinedEventData)gameEvent.Data);
                        break;

                    case GameEventType.RacerDisqualified:
                        OnRacerDisqualifiedReceived((VesselIdEventData)gameEvent.Data);
                        break;

                    case GameEventType.RaceEnded:
                        OnRaceEndedReceived(gameEvent.Data);
                        break;

                    case GameEventType.UpdateResults:
                        OnUpdateResultsReceived((UpdateResultsEventData) gameEvent.Data);
                        break;

                    case GameEventType.RuleStateChanged:
                        OnRuleStateChanged((RuleStateChangedEventData)gameEvent.Data);
                        break;
                }
            }
        }

        /// <summary>
        /// Records the reported result on that vessel, then shows the whole table only while the
        /// player has no vessel in the race. The `myPosition` passed is the position of the vessel
        /// this update is about.
        /// </summary>
        private void OnUpdateResultsReceived(UpdateResultsEventData eventData)
        {
            if (!eventData.IsValid)
                return;

            Vessel vessel = World.World.GetVessel(eventData.VesselId);
            if (vessel != null)
            {
                vessel.RaceState.EndRacePosition = (int)eventData.Position;
                vessel.RaceState.EndRaceReason = (EndRaceReason)eventData.Reason;
                vessel.RaceState.EndRaceTime = eventData.Duration;
            }

            Vessel playerVessel = World.World.GetVessel(PlayerVesselId);
            if (playerVessel == null || !playerVessel.IsInRace)
            {
                RacerResultPosition[] results = World.World.GetRaceResults();
                Dictionary<RacerResultPosition, string> raceResults = results.ToDictionary(raceResult => raceResult,
                    raceResult =>
                    {
                        // Racers still in the race are listed as "---", and ids never added
                        // through `RacerAdded` as "???".
                        string name = "---";
                        if (raceResult.reason == EndRaceReason.IN_RACE)
                        {
                            return name;
                        }

                        if (!raceResultsNames.TryGetValue(raceResult.vesselId, out name))
                        {
                            name = "???";
                        }

                        return name;
                    });

                if ((vessel != null) && (clientGameEvents != null))
                    clientGameEvents.ShowResults(raceResults, vessel.RaceState.EndRacePosition);
            }
        }

        private void OnRaceEndedReceived(GameEventData eventData)
        {
            // The race is completed at the server's event time, not at local time.
            worldState.World.CompleteRace(eventData.GameTime);
            if (sailSounds != null)
                sailSounds.RaceFinished();
        }

        private void OnRacerDisqualifiedReceived(VesselIdEventData eventData)
        {
        }

        /// <summary>
        /// Removes the oldest penalty, matching the append order in `OnPenaltyImposedReceived`. The
        /// list must not be empty, or `RemoveAt(0)` throws.
        /// </summary>
        private void OnPenaltyRescindedReceived(PenaltyRescinedEventData eventData)
        {
            ClientVesselState vState = worldState.GetVessel(eventData.VesselId);
            if (vState != null)
            {
                vState.Vessel.RaceState.Penalties.RemoveAt(0);
                if (PlayerHasVessel && vState.Vessel.Id == PlayerVesselId)
                {
                    if (sailSounds != null)
                        sailSounds.PenaltyRescinded();
                }
            }
        }

        /// <summary>
        /// The penalty is appended to the vessel's list. The player gets a sound, while other
        /// racers' penalties go to the UI instead.
        /// </summary>
        private void OnPenaltyImposedReceived(PenaltyImposedEventData eventData)
        {
            ClientVesselState vState = worldState.GetVessel(eventData.VesselId);
            if (vState != null)
            {
                vState.Vessel.RaceState.Penalties.Add(new Penalty(eventData.GameTime, 
                    eventData.RuleId, eventData.Duration, eventData.AngleToWind));
                if (PlayerHasVessel && vState.Vessel.Id == PlayerVesselId)
                {
                    if (sailSounds != null)
                        sailSounds.PenaltyImposed();
                }
                else
                {
                    if (clientGameEvents != null)
                        clientGameEvents.ShowPenalty(eventData.VesselId, eventData.RuleId);
                }
            }
        }

        private void OnMarkValidatedReceived(MarkValidatedEventData eventData)
        {
            ClientVesselState vState = worldState.GetVessel(eventData.VesselId);
            if (vState != null)
            {
                // Each event advances the next mark by exactly one, so a repeated event advances
                // it twice.
                vState.Vessel.RaceState.NextMark++;
                if (PlayerHasVessel && vState.Vessel.Id == PlayerVesselId)
                {
                    if (sailSounds != null)
                        sailSounds.MarkValidated();
                }
            }
        }

        private void OnWaitingForRacersReceived(RaceEventData eventData)
        {
            worldState.World.WaitForRacers(eventData.GameTime, eventData.Duration);
        }

        /// <summary>
        /// `GetVessel` cannot return null here, because `PlayerHasVessel` is only true when the
        /// vessel with `PlayerVesselId` exists locally.
        /// </summary>
        private void OnRaceStartedReceived(RaceEventData eventData)
        {
            worldState.World.StartRace(eventData.GameTime, eventData.Duration);

            if (PlayerHasVessel)
            {
                ClientVesselState vState = worldState.GetVessel(PlayerVesselId);
                bool falseStart = Race.IsFalseStart(vState.Vessel, worldState.World);

                if (sailSounds != null)
                {
                    sailSounds.RaceStarted(falseStart);
                }
            }
        }

        private void OnRacePrestartedReceived(RaceEventData eventData)
        {
            // The world receives event time plus duration; for example, `GameTime` 30 and
            // `Duration` 60 pass 90.
            worldState.World.PrestartRace(eventData.GameTime + eventData.Duration, false);

            if (clientGameEvents != null)
                clientGameEvents.ShowServerMessage(eventData.Text);

            if (sailSounds != null)
            {
                sailSounds.RacePrestarted();
            }
        }

        private void OnRacerRemoved(VesselIdEventData eventData)
        {
            // The cached name in `raceResultsNames` is kept on purpose so results can still show
            // it.
            worldState.RemoveVessel(eventData.VesselId);
        }

        private void OnRacerAddedReceived(RacerAddedEventData eventData)
        {
            // Only the player's own vessel gets the sound handler; other vessels get null, so
            // their vessel events make no sound. The join sound, however, plays for every racer
            // added.
            worldState.AddVessel(eventData.VesselId, polars,
                (connection.State.JoinRaceResponse != null) && (eventData.VesselId == connection.State.JoinRaceResponse.State.VesselId) ? sailSounds : null,
                Vector3.Zero, eventData.Name, eventData.Country, eventData.Points, eventData.MainColor, eventData.HullColor, eventData.SpinnakerColor, 90f);

            raceResultsNames[eventData.VesselId] = worldState.GetVesselShortName(eventData.VesselId, 15);

            if (sailSounds != null)
            {
                sailSounds.JoinRace();
            }
        }

        private void OnRuleStateChanged(RuleStateChangedEventData eventData)
        {
            if (clientGameEvents != null)
                clientGameEvents.ShowRuleStateChanged(eventData.VesselId, eventData.OponentId, eventData.Rule, eventData.State);
        }

        /// <summary>
        /// True only when joined, a join response exists, that vessel exists locally and it is
        /// still in the race. Once joined, `worldState` must already be built by `ContentLoaded`.
        /// </summary>
        public bool PlayerHasVessel
        {
            get
            {
                if (connection.State.JoinStatus != JoinStatus.Joined)
                {
                    return false;
                }
                else
                {
                    if (connection.State.JoinRaceResponse != null)
                    {
                        ClientVesselState vState = worldState.GetVessel(connection.State.JoinRaceResponse.State.VesselId);
                        if (vState != null)
                            return vState.Vessel.IsInRace;
                    }
                    return false;
                }
            }
        }

        /// <summary>
        /// Returns 0 whenever there is no joined response, so callers check `PlayerHasVessel`
        /// before trusting the id.
        /// </summary>
        public ushort PlayerVesselId
        {
            get
            {
                if (connection.State.JoinStatus != JoinStatus.Joined)
                    return 0;

                if (connection.State.JoinRaceResponse == null)
                    return 0;

                return connection.State.JoinRaceResponse.State.VesselId;
            }
        }

        /// <summary>
        /// Any collaborator may be null; sounds and UI are null-checked at each use, while `polars`
        /// is passed straight to `AddVessel`.
        /// </summary>
        public bool Init(ISailSounds sailSounds, IClientGameEvents clientGameEvents, IPolars polars)
        {
            this.polars = polars;
            this.sailSounds = sailSounds;
            this.clientGameEvents = clientGameEvents;
            return true;
        }

        /// <summary>
        /// Listening stops before the leave request is sent.
        /// </summary>
        public void Exit()
        {
            connection.StopListen();
            connection.LeaveRace();
        }

        /// <summary>
        /// While waiting for racers, no leave request is sent and true is returned. Otherwise the
        /// request is sent, and false comes back only when the player had a vessel in the race.
        /// That state is read before `LeaveRace`, so it reflects the moment before leaving.
        /// </summary>
        public bool LeaveRace()
        {
            if (connection.State.JoinStatus == JoinStatus.Joined)
            {
                if (World.World.RaceState != RaceState.WaitingForRacers)
                {
                    bool playerHasVessel = PlayerHasVessel;
                    connection.LeaveRace();
                    return !playerHasVessel;
                }
            }
            return true;
        }

        public ClientWorldState World
        {
            get { return worldState; }
        }

        public WindGrid Wind
        {
            get { return wind; }
        }

        /// <summary>
        /// Needs the connection's start-listen response to be present, since its settings, marks
        /// and wind seeds are read without a null check. Mark positions lie on the z = 0 plane, and
        /// the wind starts from the server-supplied start time and two seeds.
        /// </summary>
        public void ContentLoaded()
        {
            if (clientGameEvents != null)
                clientGameEvents.ShowConnecting();

            StartListenResponse response = connection.State.StartListenResponse;
            Settings settings = response.Settings;

            worldState = new ClientWorldState(settings);
            Mark[] marks = response.Marks.Select(mark => new Mark((Mark.enType)mark.Type, mark.LeftDistanceMark, mark.Name,
                new Vector3(mark.PositionX, mark.PositionY, 0), new Vector3(mark.SecondaryPositionX, mark.SecondaryPositionY, 0),
                mark.ZoneRadius, (Mark.enRuleRole)mark.RuleRole)).ToArray();
            worldState.World.AddMarks(marks, response.MarksIterations);

            wind = new WindGrid(settings);
            wind.Init(response.WindStartTime, response.WindSeed1, response.WindSeed2);

            if (clientGameEvents != null)
                clientGameEvents.ShowRace();
        }

        public Race Race
        {
            // Multiplayer keeps no local `Race` object and always returns null.
            get { return null; }
        }

        public string RaceName
        {
            get
            {
                if (connection == null)
                    return "";
                if (connection.State.JoinStatus != JoinStatus.Joined)
                    return "";

                string name = connection.State.JoinRaceResponse.State.RaceName;
                // A race named "New" is displayed as "Race".
                if (name == "New")
                    name = "Race";

                return name;
            }
        }

        /// <summary>
        /// Only queues the event; it takes effect on the next `Update`, in arrival order.
        /// </summary>
        public void OnEventReceived(GameEventType type, GameEventData data)
        {
            gameEvents.Enqueue(new GameEvent(type, data));
        }

        public bool IsTimeLine
        {
            get { return false; }
        }

        public WindHelpersMode WindHelpersMode
        {
            get
            {
                // Before a join response arrives, all wind helpers are reported as on.
                if (connection.State.JoinRaceResponse != null)
                    return connection.State.JoinRaceResponse.State.WindHelpersMode;
                return WindHelpersMode.AllIsOn;
            }
        }
    }
}
