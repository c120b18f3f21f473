/*
 * Runs a local training race between the player and computer-steered boats, with no networking.
 * The constructor sets the shared vessel model, and Init must run next: it builds the world, the
 * wind, the race with its sound and event log, the course marks, the player's boat and the bots,
 * and then starts the prestart countdown. After that, each Update applies the bots' and the
 * player's controls and steps the race, wind and world. It shows the results when the player
 * finishes or when the race ends. Player input is only stored by SetControls and takes effect on
 * the next Update.
 */
using System;
using System.Collections.Generic;
using JalroTo.Client;
using Microsoft.Xna.Framework;
using System.Linq;

namespace JalroTo.Client.Logic
{
    public class SinglePlayerMode : IGameMode
    {
        public SinglePlayerMode(WorldSettings settings)
        {
            this.settings = settings;

            // This sets a static value that all worlds share, and Init later reads it to size the
            // hull offset of the course.
            JalroTo.World.VesselModelDeclaration = VesselModelDeclaration.VesselJ80();
        }

        #region IGameMode Members

        public GameLoadingState GameLoadingState { get { return GameLoadingState.GameLoadingFinished; } }

        const ushort playerVesselId = 0;

        IClientGameEvents clientGameEvents;
        IPolars polars;

        ClientWorldState worldState;

        ISailSounds sailSounds;

        WindGrid wind;
        Race race;

        WorldSettings settings;

        class Bot
        {
            public ushort id;
            public Autopilot autopilot;
        }

        Bot[] bots = new Bot[0];
        VesselControlState playerControlState;
        
        public void SetControls(VesselControlState controlState)
        {
            // The state is only stored here, and Update applies it to the player's boat each
            // frame.
            playerControlState = controlState;
        }

        /// <summary>
        /// The order matters. Controls are set before the step, and the wind is moved to the new
        /// time before World.Update uses it. The old race state is read before the step so that the
        /// switch to Ended is caught in the frame it happens.
        /// </summary>
        public void Update(double dt)
        {
            for (int i = 0; i < bots.Length; i++)
            {
                Bot bot = bots[i];
                if (worldState.GetVessel(bot.id) != null)
                {
                    // The vessel is looked up again every frame, so a bot whose vessel has been
                    // removed is simply skipped.
                    bot.autopilot.Vessel = worldState.GetVessel(bot.id).Vessel;
                    VesselControlState controls = bot.autopilot.Update(dt,worldState.World);
                    bot.autopilot.Vessel.SetControls(controls);
                }
            }

            var oldRaceState = worldState.World.RaceState;

            var playerVessel = worldState.GetVessel(playerVesselId);
            if (playerVessel != null && playerVessel.Vessel != null)
            {
                playerVessel.Vessel.SetControls(playerControlState);

            }

            race.Update();

            wind.UpdateToTime(worldState.World.WorldTime + dt);
            worldState.World.Update((float)dt, wind);
            worldState.World.UpdateTracks((float)dt);
            worldState.World.UpdateWindShadows((float)dt, wind);

            // While the player stays finished, this condition is true on every later frame, not
            // just once.
            if (playerVessel != null && playerVessel.Vessel.IsFinished ||
                (oldRaceState != RaceState.Ended && worldState.World.RaceState == RaceState.Ended))
            {
                var results = worldState.World.GetRaceResults();

                // Places not yet taken hold vessel id 0 too, so only a taken place is the player's.
                var playerResult = results.FirstOrDefault(r => r.IsValid && r.vesselId == playerVesselId);

                // Each result is mapped to the text shown for it: "---" for an invalid place or a
                // DNS, and otherwise the vessel's name, with the "#id" fallback.
                var raceResults = results.ToDictionary(raceResult => raceResult, raceResult => !raceResult.IsValid || raceResult.reason == EndRaceReason.DNS ? "---" : worldState.GetVesselName(raceResult.vesselId));
                clientGameEvents.ShowResults(raceResults, (int)playerResult.position);
            }
        }

        public bool Init(ISailSounds sailSounds, IClientGameEvents clientGameEvents, IPolars polars)
        {
            this.polars = polars;
            this.clientGameEvents = clientGameEvents;
            this.sailSounds = sailSounds;

            worldState = new ClientWorldState(settings);
            wind = new WindGrid(settings);
            
            race = new Race(worldState.World, wind, settings.RaceMaxDuration,
                settings.RaceResultsDuration, new SinglePlayerSoundEventsLog(sailSounds,clientGameEvents, worldState, playerVesselId));

            List<Mark> marks;
            List<int> lines;

            int vesselsCount = 4;
            // The heights are scaled by this factor over 3.5. For example, a RaceDistanceDuration
            // of 210 gives 3.5, which keeps the heights as set, while 420 doubles them.
            float durationFactor = settings.RaceDistanceDuration / 60f;
            int laps = settings.RaceLaps;
            VesselModelDeclaration vesselModel = JalroTo.World.VesselModelDeclaration;
            // The start line is sized for a fixed count of 4 vessels. With a minimum of 100 and 10
            // per vessel, it would be 140.
            float startLineLength = settings.RaceStartLineMinLength + vesselsCount * settings.RaceStartLinePerVessel;
            float upperMarksHeight = settings.RaceUpperMarksHeight * durationFactor / 3.5f;
            float upperMarksDistance = settings.RaceUpperMarksDistance;
            float lowerMarkHeight = settings.RaceLowerMarkHeight * durationFactor / 3.5f;
            float hullOffset = (float)vesselModel.HullLength * 2f;
            float lowerMarksDistance = settings.RaceLowerMarksDistance;
            float upperMarksHeightDistance = settings.RaceUpperMarksHeightDistance;
            float startLineOffset = settings.RaceStartLineOffset;
            Random random = new Random();

            // The value is passed straight to the course generator: 1 when RaceDistanceLeft is
            // set, otherwise 0.66.
            float side = 1f;
            if (!settings.RaceDistanceLeft)
            {
                side = 0.66f;
            }

            Distance.GenerateDistance_upNdown(out marks, out lines, side, startLineLength, upperMarksHeight,
                upperMarksDistance, lowerMarkHeight, hullOffset, laps, lowerMarksDistance,
                upperMarksHeightDistance, startLineOffset);

            worldState.World.AddMarks(marks.ToArray(), lines.ToArray());

            // Random is created without a seed, so each Init gives a different wind pattern and
            // start time.
            int windSeed1 = random.Next();
            int windSeed2 = random.Next();
            double windStartTime = random.Next();

            wind.Init(windStartTime, windSeed1, windSeed2);

            worldState.AddVessel(playerVesselId, polars, sailSounds, worldState.World.GenerateInitialPos(),
                "Me", "", 0f, Microsoft.Xna.Framework.Color.White.PackedValue,
                Microsoft.Xna.Framework.Color.White.PackedValue,
                Microsoft.Xna.Framework.Color.White.PackedValue);

            // Bots get ids 1 to MinRacersCount, which keeps them clear of the player's id 0. They
            // get no events handler, so they make no sound.
            this.bots = new Bot[settings.MinRacersCount];
            for (int i = 0; i < bots.Length; i++)
            {
                Bot bot = new Bot();
                bot.id = (ushort)(i + 1);
                worldState.AddVessel(bot.id, polars, null, worldState.World.GenerateInitialPos(), "Boat#" + (i+1) , "", 0f,
                    Microsoft.Xna.Framework.Color.Red.PackedValue,
                    Microsoft.Xna.Framework.Color.White.PackedValue,
                    Microsoft.Xna.Framework.Color.Red.PackedValue);

                bot.autopilot = new Autopilot();
                bots[i] = bot;
            }


            // The countdown starts PrestartDuration seconds after the current world time.
            worldState.World.PrestartRace(worldState.World.WorldTime + settings.PrestartDuration, false);

            return true;
        }

        public void Exit()
        {

        }

        public bool LeaveRace()
        {
            // This returns false after abandoning the race of a player still racing. It returns
            // true when there is nothing to abandon.
            var vessel = World.GetVessel(PlayerVesselId);
            if (vessel != null && vessel.Vessel.IsInRace)
            {
                Race.UserAbandonRace(vessel.Vessel);
                return false;
            }
            else
            {
                return true;
            }
        }

        public bool PlayerHasVessel
        {
            get
            {
                var playerVessel = worldState.GetVessel(playerVesselId);

                // The result is true only when the player's boat exists and is still in the race.
                if (playerVessel == null) return false;
                else
                    return playerVessel.Vessel.IsInRace;
            }
        }

        public ushort PlayerVesselId
        {
            get { return playerVesselId; }
        }

        public ClientWorldState World
        {
            get { return worldState; }
        }

        public WindGrid Wind
        {
            get { return wind; }
        }

        public Race Race
        {
            get { return race; }
        }

        public string RaceName
        {
            get { return "training"; }
        }

        public void ContentLoaded()
        {
            // clientGameEvents is set in Init, so this must be called after Init.
            clientGameEvents.ShowRace();
        }

        public bool IsTimeLine
        {
            get { return false; }
        }

        public WindHelpersMode WindHelpersMode
        {
            get
            {
                return JalroTo.WindHelpersMode.AllIsOn;
            }
        }

        #endregion
    }

}
