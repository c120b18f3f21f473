/*
 * Plays back a recorded sailing race, fetched from a file, HTTP or HTTPS address, as a game mode
 * with a seekable timeline. Init starts an asynchronous download. When it completes, the bytes are
 * read into a track file, and a separate thread replays every frame on a private world, keeping a
 * world snapshot roughly every second of world time. Update restores the nearest snapshot for
 * rewinds and large forward jumps, and StepForward then replays frames on the viewer world up to
 * the viewer time. Loading state is shared across threads under one lock and the snapshot lists
 * under another.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using JalroTo.GameEvents;
using JalroTo.Tracking;

namespace JalroTo.Client.Logic
{
    public class TrackPlayer : IGameMode
    {
        /// <summary>
        /// Addresses with this scheme are rewritten to plain HTTP in the constructor; matching
        /// ignores case.
        /// </summary>
        public const string SailTrackScheme = "x-com-jalnemex-sailtrack";

        /// <summary>
        /// Given to the sound events log and returned as PlayerVesselId, while PlayerHasVessel
        /// reports that playback owns no vessel.
        /// </summary>
        private const ushort playerVesselId = 0;

        private readonly Uri address;

        private WebClient webClient;

        /// <summary>
        /// Guards the loading fields and webClient, which are touched by download callbacks, the
        /// parse thread, Exit and GameLoadingState.
        /// </summary>
        private readonly object loadingStateLock = new object();
        private bool loadingCanceledByUser;
        private bool loadingResult;
        private float loadingProgress;
        private string loadingStage = "Loading";

        private TrackFile trackFile;

        private IPolars polars;

        /// <summary>
        /// Playback position, compared with frame times and world time; at the end of the track it
        /// is clamped to the last frame's time.
        /// </summary>
        private double viewerTime; // in seconds
        /// <summary>
        /// Index of the next frame not yet applied to the viewer world.
        /// </summary>
        private int currentFrameNumber;

        private IClientGameEvents clientGameEvents;

        private ISailSounds sailSounds;

        private ClientWorldState worldState;
        private WindGrid wind;
        private Race race;

        /// <summary>
        /// Guards the two lists that the parse thread appends to; Update reads the array copies
        /// without holding the lock.
        /// </summary>
        private object lockFrames = new object();
        private List<World> snapshotsList = new List<World>();
        private List<int> snapshotsFramesList = new List<int>();
        private World[] snapshots;
        private int[] snapshotsFrames;

        public TrackPlayer(string trackFileName)
            : this(new Uri(trackFileName))
        {
        }

        public TrackPlayer(Uri address)
        {
            if (address == null) { throw new ArgumentNullException("address"); }

            var comparer = StringComparer.OrdinalIgnoreCase;
            // Only the scheme changes; host, path and query are kept, so a sailtrack address maps
            // to the same HTTP resource.
            if (comparer.Equals(address.Scheme, SailTrackScheme))
            {
                address = new UriBuilder(address) { Scheme = Uri.UriSchemeHttp }.Uri;
            }
            if (!comparer.Equals(address.Scheme, Uri.UriSchemeFile)
                && !comparer.Equals(address.Scheme, Uri.UriSchemeHttp)
                && !comparer.Equals(address.Scheme, Uri.UriSchemeHttps))
            {
                throw new NotSupportedException("Not supported URI scheme");
            }
            this.address = address;

            // Sets a static model that is shared by every World.
            JalroTo.World.VesselModelDeclaration = VesselModelDeclaration.VesselJ80();

            // Default settings serve until ParseTrackFile replaces worldState and wind with ones
            // built from the track header.
            var settings = new Settings();
            worldState = new ClientWorldState(settings);
            wind = new WindGrid(settings);
        }

        public void SetControls(VesselControlState controlState)
        {
        }

        /// <summary>
        /// Applies, in order, every frame whose Time is at or before the new viewer time. Example:
        /// frames at 0.0, 0.1 and 0.2 with viewerTime 0.15 apply frames 0 and 1, then stop at frame
        /// 2.
        /// </summary>
        public void StepForward(double dt)
        {
            viewerTime += dt;

            while (currentFrameNumber < trackFile.Frames.Length)
            {
                var frame = trackFile.Frames[currentFrameNumber];
                if (frame.Time > viewerTime)
                {
                    break;
                }
                // Uses the viewer wind and race, not the parse thread's private ones.
                ApplyFrame(currentFrameNumber, worldState, this.Wind, this.Race);
                ++currentFrameNumber;
            }
            // Indexes the last frame, so callers must ensure the track has frames, as Update does.
            if (currentFrameNumber >= trackFile.Frames.Length)
            {
                viewerTime = trackFile.Frames[trackFile.Frames.Length - 1].Time;
            }
            wind.UpdateToTime(worldState.World.WorldTime);
        }

        /// <summary>
        /// A track with no frames, or a zero dt, does nothing.
        /// </summary>
        public void Update(double dt)
        {
            if (trackFile.Frames.Length == 0)
            {
                return;
            }

            if (dt == 0)
            {
                return;
            }

            // Array copies are refreshed only when the parse thread has added snapshots since the
            // last call.
            lock (lockFrames)
            {
                if (snapshotsList.Count != snapshots.Length)
                {
                    snapshots = snapshotsList.ToArray();
                }
                if (snapshotsFramesList.Count != snapshotsFrames.Length)
                {
                    snapshotsFrames = snapshotsFramesList.ToArray();
                }
            }

            if (dt < 0)
            {
                // rewind
                var targetTime = this.viewerTime + dt;
                // Walks back from the newest snapshot to the first one at or before the target,
                // falling back to index 0. Example: snapshots at 0, 1.1 and 2.2, viewerTime 3 and
                // dt -1.5 give target 1.5 and pick index 1.
                int index = snapshots.Length - 1;
                for (; index > 0; --index)
                {
                    if (targetTime >= snapshots[index].WorldTime) break;
                }
                currentFrameNumber = snapshotsFrames[index];
                World snapshot = snapshots[index];
                // Clamping keeps the remaining dt non-negative.
                if (targetTime < snapshot.WorldTime) targetTime = snapshot.WorldTime;
                dt = targetTime - snapshot.WorldTime;
                // In the example the gap is 0.4 s, over 10/60 s, so dt is dropped and the viewer
                // lands exactly on 1.1 s instead of replaying toward the target.
                if (dt > 10d / 60) dt = 0;
                snapshot.CopyTo(worldState.World);
                this.viewerTime = worldState.World.WorldTime;
            }
            else
            {
                // timeline
                double targetTime = viewerTime + dt;
                int index = 0;
                int viewerIndex = 0;
                // viewerIndex ends as the last snapshot at or before the current viewer time; the loop
                // stops at the first snapshot at or after the target time, so index after the
                // decrement is the snapshot just before the target.
                for (; index < snapshots.Length; ++index)
                {
                    if (this.viewerTime >= snapshots[index].WorldTime) viewerIndex = index;
                    if (targetTime <= snapshots[index].WorldTime) break;
                }
                index--;
                // A forward jump larger than 10/60 s restarts from the snapshot after the current
                // one; setting viewerIndex to -1 forces the restore below.
                if (dt > 10d / 60)
                {
                    index = viewerIndex + 1;
                    viewerIndex = -1;
                }
                // Equal indexes mean the target lies in the current snapshot interval, so nothing
                // is restored and StepForward simply plays on. Example: snapshots at 0 and 1.1,
                // viewerTime 0.5 and dt 0.016 give index 0 and viewerIndex 0.
                if (viewerIndex != index)
                {
                    // After a large jump, viewerIndex + 1 can equal the snapshot count, so the
                    // index is clamped to the last snapshot.
                    index = Math.Min(snapshots.Length - 1, index);
                    currentFrameNumber = snapshotsFrames[index];
                    World snapshot = snapshots[index];
                    if (targetTime < snapshot.WorldTime) targetTime = snapshot.WorldTime;
                    // The remaining gap is replayed frame by frame. Example: a jump of dt 5 from
                    // 0.5 restores the snapshot at 1.1, then StepForward covers the 4.4 s up to
                    // 5.5.
                    dt = targetTime - snapshot.WorldTime;
                    snapshot.CopyTo(worldState.World);
                    this.viewerTime = worldState.World.WorldTime;
                }
            }

            // Results are shown only on the transition into Ended, so stepping inside a
            // finished race does not raise them again.
            var oldRaceState = worldState.World.RaceState;
            StepForward(dt);
            if (oldRaceState != RaceState.Ended && worldState.World.RaceState == RaceState.Ended)
            {
                var raceResultsArray = worldState.World.GetRaceResults();
                // Vessels still in the race are listed as "---"; every other vessel gets its short
                // name from worldState.
                var raceResults = raceResultsArray.ToDictionary(
                    raceResult => raceResult,
                    raceResult => raceResult.reason == EndRaceReason.IN_RACE ? "---" : worldState.GetVesselShortName(raceResult.vesselId, 15)
                    );
                clientGameEvents.ShowResults(raceResults, 0);
            }
        }

        /// <summary>
        /// Syncs control states and timeout events first, then steps the world by the gap to the
        /// frame time. After that it overwrites each vessel with its recorded physical state, so
        /// recorded positions, not the simulation, decide where vessels end up. Finally it updates
        /// tracks, wind shadows and race rules.
        /// </summary>
        private void ApplyFrame(int frameNumber, ClientWorldState worldState, WindGrid wind, Race race)
        {
            var frame = trackFile.Frames[frameNumber];

            if (frame.Vessels != null)
            {
                for (int i = 0; i < frame.Vessels.Length; ++i)
                {
                    var vesselInfo = frame.Vessels[i];

                    var vessel = worldState.GetVessel(vesselInfo.Id);
                    vessel.Vessel.Sync(vesselInfo.ControlState);
                }
            }

            if (frame.Events != null)
            {
                foreach (var gameEvent in frame.Events)
                {
                    switch (gameEvent.Type)
                    {
                        // Only timeouts are acted on; a vessel that times out is marked DNF. Every
                        // other event type is ignored.
                        case GameEventType.VesselTimeOut:
                            VesselIdEventData eventData = gameEvent.Data as VesselIdEventData;
                            if (eventData != null)
                            {
                                var vessel = worldState.GetVessel(eventData.VesselId);
                                vessel.Vessel.RaceState.EndRaceReason = EndRaceReason.DNF;
                            }
                            break;

                        default:
                            break;
                    }
                }
            }

            {
                var dt = (float)(frame.Time - worldState.World.WorldTime);
                wind.UpdateToTime(frame.Time);
                // A frame with the same time as the world still syncs controls and wind, but skips
                // physics, tracks and rules.
                if (dt == 0) return;

                worldState.World.Update(dt, wind);
                if (frame.Vessels != null)
                {
                    for (int i = 0; i < frame.Vessels.Length; ++i)
                    {
                        var vesselInfo = frame.Vessels[i];

                        var vessel = worldState.GetVessel(vesselInfo.Id);
                        vessel.Vessel.Sync(vesselInfo.ControlState, vesselInfo.SpinnakerPosition, vesselInfo.FreeSailsPosition, vesselInfo.Velocity, vesselInfo.AngleToWind, vesselInfo.HeelingAngle, vesselInfo.AngularVelocity, vesselInfo.RawPosition, worldState.World);
                    }
                }
                worldState.World.WorldTime = frame.Time;

                worldState.World.UpdateTracks(dt);
                worldState.World.UpdateWindShadows(dt, wind);

                // Rules
                race.Update();
                // Leaves WorldTime equal to the frame time when the method returns, whatever the
                // steps before it did.
                worldState.World.WorldTime = frame.Time;
            }
        }

        /// <summary>
        /// Returns true at once; progress and the outcome are read later through GameLoadingState.
        /// The client is created under the lock so that Exit can see it and cancel it.
        /// </summary>
        public bool Init(ISailSounds sailSounds, IClientGameEvents clientGameEvents, IPolars polars)
        {
            this.polars = polars;
            this.clientGameEvents = clientGameEvents;
            this.sailSounds = sailSounds;
            lock (loadingStateLock)
            {
                webClient = new WebClient();
                webClient.DownloadProgressChanged += DownloadProgressChanged;
                webClient.DownloadDataCompleted += DownloadDataCompleted;
                webClient.DownloadDataAsync(address);
            }
            return true;
        }

        public GameLoadingState GameLoadingState
        {
            get
            {
                lock (loadingStateLock)
                {
                    return new GameLoadingState()
                    {
                        Successed = loadingResult,
                        Progress = loadingProgress,
                        Stage = loadingStage,
                    };
                }
            }
        }

        private void DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            lock (loadingStateLock)
            {
                loadingResult = false;
                // Downloading fills the first half of the progress bar, parsing covers the rest.
                // With an unknown total size (-1) the bar stays at its start.
                loadingProgress = e.TotalBytesToReceive > 0 ? (float)e.BytesReceived / e.TotalBytesToReceive * 0.5f : 0f;
                loadingStage = "Loading";
            }
        }

        private void DownloadDataCompleted(object sender, DownloadDataCompletedEventArgs e)
        {
            lock (loadingStateLock)
            {
                // The client is disposed and cleared under the lock, so Exit does not cancel a
                // disposed client.
                webClient.Dispose();
                webClient = null;
            }
            // A cancelled download sets no state, so loadingResult stays false.
            if (!e.Cancelled)
            {
                if (e.Error == null)
                {
                    try
                    {
                        using (var memory = new System.IO.MemoryStream(e.Result))
                        {
                            // The track is read on the callback thread; only the snapshot building
                            // runs on the new thread.
                            trackFile = TrackReader.Read(memory);
                        }

                        // Parsing on another thread, not on XNAs
                        var thread = new System.Threading.Thread(ParseTrackFileWork)
                        {
                            IsBackground = false,
                        };
                        thread.Start(this);
                    }
                    catch (Exception error)
                    {
                        // Read failures and thread start failures are both reported with their
                        // message.
                        DownloadErrorOccurred(error);
                    }
                }
                else
                {
                    DownloadErrorOccurred(e.Error);
                }
            }
        }

        /// <summary>
        /// Progress 1 with result false marks a failed load, and the stage carries the error
        /// message.
        /// </summary>
        private void DownloadErrorOccurred(Exception error)
        {
            lock (loadingStateLock)
            {
                loadingResult = false;
                loadingProgress = 1f;
                loadingStage = error.Message;
            }
        }

        private static void ParseTrackFileWork(object player)
        {
            ((TrackPlayer)player).ParseTrackFile();
        }

        /// <summary>
        /// Builds two worlds from the header. The private init world replays every frame to produce
        /// snapshots, while the viewer world is what Update and StepForward drive.
        /// </summary>
        private void ParseTrackFile()
        {
            lock (loadingStateLock)
            {
                // Exit called before parsing begins stops the work here.
                if (loadingCanceledByUser) return;

                loadingResult = false;
                loadingProgress = 0.5f;
                loadingStage = "Parsing";
            }

            var header = trackFile.Header;
            Settings settings = header.Settings;

            var initWorldState = new ClientWorldState(settings);
            var initWind = new WindGrid(settings);
            initWind.Init(header.WindStartTime, header.WindSeed1, header.WindSeed2);
            var initRace = new Race(initWorldState.World, initWind, 900f, 5f, null);

            // init viewer state
            worldState = new ClientWorldState(settings);
            wind = new WindGrid(settings);
            wind.Init(header.WindStartTime, header.WindSeed1, header.WindSeed2);
            race = new Race(worldState.World, wind, 900f, 5f, null);

            var marks = Array.ConvertAll(header.Marks,
                    m => new Mark((Mark.enType)m.Type, m.LeftDistanceMark, m.Name, new Vector3(m.PositionX, m.PositionY, 0), new Vector3(m.SecondaryPositionX, m.SecondaryPositionY, 0), m.ZoneRadius, (Mark.enRuleRole)m.RuleRole)
                    );
            // Marks are added to the init world only.
            initWorldState.World.AddMarks(marks, header.MarksIterations);

            // Vessels are added in reverse header order, with the same ids in both worlds.
            for (int i = header.Vessels.Length - 1; i >= 0; --i)
            {
                var vessel = header.Vessels[i];

                initWorldState.AddVessel(vessel.Info.Id, polars, null, vessel.Info.RawPosition, vessel.Name, "", 0, vessel.MainColor, vessel.HullColor, vessel.SpinnakerColor);
                worldState.AddVessel(vessel.Info.Id, polars, null, vessel.Info.RawPosition, vessel.Name, "", 0, vessel.MainColor, vessel.HullColor, vessel.SpinnakerColor);
            }

            // load start
            initWorldState.World.WorldTime = header.PrestartTime;
            initWind.UpdateToTime(initWorldState.World.WorldTime);
            wind.UpdateToTime(worldState.World.WorldTime);
            initWorldState.World.PrestartRace(initWorldState.World.WorldTime + header.PrestartDuration, false);
            worldState.World.PrestartRace(worldState.World.WorldTime + header.PrestartDuration, false);
            currentFrameNumber = 0;

            // apply frames
            const double snapshotPeriod = 1; // in seconds
            // A track without frames still takes its first snapshot, so it loads and shows its start.
            for (int i = 0; i < trackFile.Frames.Length || snapshotsList.Count == 0; ++i)
            {
                // snapshot
                if (snapshotsList.Count == 0 || initWorldState.World.WorldTime - snapshotsList[snapshotsList.Count - 1].WorldTime > snapshotPeriod)
                {
                    var snapshot = new World(settings);
                    initWorldState.World.CopyTo(snapshot);
                    lock (lockFrames)
                    {
                        snapshotsList.Add(snapshot);
                        snapshotsFramesList.Add(i);
                        // The first snapshot loads the viewer world, attaches the sound and events
                        // log, and marks loading successful, so playback can start while later
                        // snapshots are still being built.
                        if (snapshotsList.Count == 1)
                        {
                            snapshots = snapshotsList.ToArray();
                            snapshotsFrames = snapshotsFramesList.ToArray();
                            snapshots[0].CopyTo(worldState.World);
                            currentFrameNumber = 0;
                            viewerTime = worldState.World.WorldTime;
                            race.EventsLog = new SinglePlayerSoundEventsLog(sailSounds, clientGameEvents, worldState, playerVesselId);
                            lock (loadingStateLock)
                            {
                                if (loadingCanceledByUser)
                                {
                                    // Exit during parsing stops snapshot building here; after this
                                    // point the flag is not checked again.
                                    return;
                                }
                                loadingResult = true;
                                loadingProgress = 1f;
                                loadingStage = "Successed";
                            }
                        }
                    }
                }
                if (i < trackFile.Frames.Length)
                    ApplyFrame(i, initWorldState, initWind, initRace);
            }
            // Publishes the complete snapshot set for Update.
            lock (lockFrames)
            {
                snapshots = snapshotsList.ToArray();
                snapshotsFrames = snapshotsFramesList.ToArray();
            }
        }

        /// <summary>
        /// Sets the cancel flag and cancels a running download; the parse thread checks the flag
        /// only at its start and at the first snapshot.
        /// </summary>
        public void Exit()
        {
            lock (loadingStateLock)
            {
                loadingCanceledByUser = true;
                if (webClient != null)
                {
                    webClient.CancelAsync();
                }
            }
        }

        public bool LeaveRace()
        {
            return true;
        }

        public bool PlayerHasVessel
        {
            get
            {
                return false;
            }
        }

        public ushort PlayerVesselId
        {
            get
            {
                return playerVesselId;
            }
        }

        public ClientWorldState World
        {
            get
            {
                return worldState;
            }
        }

        public WindGrid Wind
        {
            get
            {
                return wind;
            }
        }

        public Race Race
        {
            get
            {
                return race;
            }
        }

        /// <summary>
        /// Needs the track file to have been read; a missing name becomes an empty string.
        /// </summary>
        public string RaceName
        {
            get
            {
                return trackFile.Header.RaceName ?? "";
            }
        }

        public void ContentLoaded()
        {
            clientGameEvents.ShowRace();
        }

        /// <summary>
        /// Returning true lets Update receive negative dt values for rewinding.
        /// </summary>
        public bool IsTimeLine
        {
            get
            {
                return true;
            }
        }

        public WindHelpersMode WindHelpersMode
        {
            get
            {
                return WindHelpersMode.AllIsOn;
            }
        }
    }
}
