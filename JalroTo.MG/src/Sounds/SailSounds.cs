/*
 * Loads the game's sound effects and loops through an ISoundProvider, and plays or stops them in
 * response to vessel and race events. LoadContent must run first: each handler checks its sound
 * for null, directly or through Play and Stop, so events that arrive earlier are ignored. Every
 * loaded sound is also recorded in allSounds. This list lets StopAll, UnloadContent and the
 * overall volume scaling reach all of them at once. Looped sounds start and stop only when their
 * playing state changes, so repeated events do not restart them.
 */
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using JalroTo.Client.Logic;
using JalroTo.Client.Sound;
using JalroTo.Logging;
using JalroTo.Transport;
using System.Collections.Generic;

namespace JalroTo.MG.Sounds
{
    /// <summary>
    /// Represents and handles all sounds in the game
    /// </summary>
    public class SailSounds : ISailSounds, IVesselEventsHandler
    {
        private readonly ISoundProvider soundProvider;

        /// <summary>
        /// Filled only by LoadSong and LoadSound, in load order.
        /// </summary>
        private readonly List<ISound> allSounds;
        private ISound moveSound;
        private ISound freeSailsSound;
        private ISound winchSound;

        private ISound startRaceSound;
        private ISound joinRaceSound;
        private ISound finishRaceSound;

        private ISound markValidateSound;
        private ISound penaltySound;
        private ISound penaltyCompleteSound;
        private ISound hornSound;
        private ISound countdownSound;

        public SailSounds(ISoundProvider soundProvider)
        {
            this.soundProvider = soundProvider;
            allSounds = new List<ISound>();
        }

        public void LoadContent(ContentManager contentManager)
        {
            // The move and free-sails loops are loaded through LoadSong, and the winch and
            // one-shot effects through LoadSound. All three loops have IsLooped set right after
            // loading.
            moveSound = LoadSong(contentManager, "Sounds/moveSound");
            moveSound.IsLooped = true;

            freeSailsSound = LoadSong(contentManager, "Sounds/freeSails");
            freeSailsSound.IsLooped = true;

            winchSound = LoadSound(contentManager, "Sounds/winchSound");
            winchSound.IsLooped = true;

            startRaceSound = LoadSound(contentManager, "Sounds/startRace");
            startRaceSound.Volume = 0.5f;
            joinRaceSound = LoadSound(contentManager, "Sounds/joinRace");
            joinRaceSound.Volume = 0.5f;
            finishRaceSound = LoadSound(contentManager, "Sounds/finishRace");
            finishRaceSound.Volume = 0.5f;

            markValidateSound = LoadSound(contentManager, "Sounds/sign");
            penaltySound = LoadSound(contentManager, "Sounds/penalty");
            penaltyCompleteSound = LoadSound(contentManager, "Sounds/penaltyComplete");

            // These volumes are set here, after loading, and the scaling loop below multiplies
            // them later.
            moveSound.Volume = 0.3f;
            freeSailsSound.Volume = 0.5f;
            winchSound.Volume = 1.0f;

            countdownSound = LoadSound(contentManager, "Sounds/countdown");
            countdownSound.Volume = 0.5f;
            // The horn keeps the volume it was loaded with until OnHornStateChanged sets one each
            // time it is switched on.
            hornSound = LoadSound(contentManager, "Sounds/horn");

            // Each registered sound is multiplied by this factor. At 1.0, a volume of 0.3 stays
            // 0.3.
            float overallVolume = 1.0f;
            foreach (var s in allSounds)
            {
                s.Volume *= overallVolume;
            }
        }

        /// <summary>
        /// Plays only when asked to start while not playing, and stops only when asked to stop
        /// while playing. Repeated calls with the same value leave the loop as it is.
        /// </summary>
        public void OnFreeSailsStateChanged(ushort Id, bool freeSails)
        {
            if (freeSailsSound == null) return;
            if (freeSails && freeSailsSound.State != SoundState.Playing)
            {
                freeSailsSound.Play();
            }
            else if (!freeSails && freeSailsSound.State == SoundState.Playing)
            {
                freeSailsSound.Stop();
            }
        }

        /// <summary>
        /// This overload has an empty body; horn playback is handled by the overload that takes a
        /// volume.
        /// </summary>
        public void OnHornStateChanged(ushort Id, bool on)
        {
        }

        public void OnHornStateChanged(bool on, float volume)
        {
            if (hornSound == null) return;
            if (on && hornSound.State != SoundState.Playing)
            {
                hornSound.Play();
            }
            else if (!on && hornSound.State == SoundState.Playing)
            {
                hornSound.Stop();
            }
            // The volume is applied on every call with on set to true, so a horn that is already
            // playing can still change loudness.
            if (on) hornSound.Volume = volume;
        }

        public void OnStartWinchMove(ushort id, bool isUp)
        {
            log.Debug("OnStartWinchMove {0} isUp {1}", id, isUp);
            // As in the handlers above, an event before LoadContent finds no sound and is ignored.
            if (winchSound == null) return;
            // The check keeps a looped winch sound from restarting each time another start event
            // arrives.
            if (winchSound.State != SoundState.Playing)
                Play(winchSound);
        }

        public void OnStopWinchMove(ushort id)
        {
            log.Debug("OnStopWinchMove {0}", id);
            if (winchSound == null) return;
            if (winchSound.State == SoundState.Playing)
                Stop(winchSound);
        }

        public void CountdownBeep()
        {
            Play(countdownSound);
        }

        public void PlayBackgroundSound()
        {
            Play(moveSound);
        }

        public void RacePrestarted()
        {
            Play(startRaceSound);
        }

        /// <summary>
        /// A false start plays the penalty sound in place of the start sound.
        /// </summary>
        public void RaceStarted(bool bFalseStart)
        {
            if (!bFalseStart)
                Play(startRaceSound);
            else
                Play(penaltySound);
        }

        public void MarkValidated()
        {
            Play(markValidateSound);
        }

        public void PenaltyImposed()
        {
            Play(penaltySound);
        }

        public void PenaltyRescinded()
        {
            Play(penaltyCompleteSound);
        }

        public void JoinRace()
        {
            Play(joinRaceSound);
        }

        public void RaceFinished()
        {
            Play(finishRaceSound);
        }

        /// <summary>
        /// Each load wrapper registers the new sound in allSounds before returning it.
        /// </summary>
        private ISound LoadSong(ContentManager contentManager, string assetName)
        {
            var sound = soundProvider.LoadSong(contentManager, assetName);
            allSounds.Add(sound);

            return sound;
        }

        private ISound LoadSound(ContentManager contentManager, string assetName)
        {
            var sound = soundProvider.LoadSound(contentManager, assetName);
            allSounds.Add(sound);

            return sound;
        }

        /// <summary>
        /// Disposes every registered sound; the fields and the list still point to the disposed
        /// objects afterward.
        /// </summary>
        public void UnloadContent()
        {
            foreach (var sound in allSounds)
            {
                sound.Dispose();
            }
        }
        /// <summary>
        /// Stops every registered sound, skipping null entries in the list.
        /// </summary>
        public void StopAll()
        {
            foreach (var sound in allSounds)
            {
                if (sound != null) sound.Stop();
            }
        }

        /// <summary>
        /// A shared logger for winch events, written at debug level.
        /// </summary>
        private static readonly ILogger log = LogManager.GetLogger("Sounds");

        /// <summary>
        /// Play and Stop ignore a null sound, so one-shot events before LoadContent do nothing.
        /// </summary>
        private void Play(ISound sound)
        {
            if (sound == null) return;
            sound.Play();
        }
        private void Stop(ISound sound)
        {
            if (sound == null) return;
            sound.Stop();
        }

    }
    
}
