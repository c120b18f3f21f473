/*
 * Turns race events from the EventsLog into sail sounds and client notices for the local player.
 * Events about playerId trigger sounds. Penalties on other vessels are shown through
 * clientGameEvents instead, and rule-state changes are shown for every vessel. The world state is
 * read only at race start, to judge a false start.
 */
using JalroTo.Client;
using Microsoft.Xna.Framework;

namespace JalroTo.Client.Logic
{
    public class SinglePlayerSoundEventsLog : EventsLog
    {
        readonly ISailSounds sailSounds;

        readonly IClientGameEvents clientGameEvents;

        readonly ClientWorldState worldState;
        readonly ushort playerId;

        public SinglePlayerSoundEventsLog(ISailSounds sailSounds, IClientGameEvents clientGameEvents,
            ClientWorldState worldState, ushort playerId)
        {
            this.sailSounds = sailSounds;
            this.clientGameEvents = clientGameEvents;
            this.worldState = worldState;
            this.playerId = playerId;
        }

        public override void RacePrestarted(double worldTime, float duration, string text)
        {
            sailSounds.RacePrestarted();
        }

        public override void RaceStarted(double worldTime, float duration)
        {
            // If the player's vessel is not in the world state, this stays false and the start
            // plays as clean.
            bool falseStart = false;

            var playerVessel = worldState.GetVessel(playerId);
            if (playerVessel != null)
            {
                falseStart = Race.IsFalseStart(playerVessel.Vessel, worldState.World);
            }


            sailSounds.RaceStarted(falseStart);
        }

        public override void RuleStateChanged(ushort vesselId, ushort oponentId,string rule, int state)
        {
            clientGameEvents.ShowRuleStateChanged(vesselId, oponentId, rule, state);
        }

        public override void MarkValidated(double worldTime, ushort vesselId, short markId)
        {
            // Marks validated by other vessels are ignored.
            if (vesselId == playerId)
            {
                sailSounds.MarkValidated();
            }
        }

        public override void PenaltyImposed(double worldTime, ushort vesselId, string ruleId, float duration, double angleToWind)
        {
            // The player's own penalty plays a sound and is not displayed; other vessels'
            // penalties are displayed without sound.
            if (vesselId == playerId)
            {
                sailSounds.PenaltyImposed();
            }
            else
            {
                clientGameEvents.ShowPenalty(vesselId, ruleId);
            }
        }

        public override void PenaltyRescinded(double worldTime, ushort vesselId, string ruleId)
        {
            // Rescinded penalties of other vessels give neither sound nor display.
            if (vesselId == playerId)
            {
                sailSounds.PenaltyRescinded();
            }
        }


        public override void RaceEnded(double worldTime)
        {
            // Runs the base EventsLog handling before the finish sound.
            base.RaceEnded(worldTime);

            sailSounds.RaceFinished();
        }
    }
}
