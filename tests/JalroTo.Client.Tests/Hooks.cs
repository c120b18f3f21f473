/*
 * Tests pass one Hooks as both the sounds argument and the events argument of a mode's Init.
 * ShowResults is the only member that stores anything, and Results stays null until it runs, which
 * tests poll to learn that the race has ended. Polars builds a polar in memory, packed the same
 * way as the texture the game reads.
 */
using System;
using System.Collections.Generic;
using JalroTo.Client.Logic;
using JalroTo.Polars;
using Microsoft.Xna.Framework;

namespace JalroTo.Client.Tests
{
    /// <summary>
    /// The game's side of a mode: sounds ignored, results kept.
    /// </summary>
    class Hooks : ISailSounds, IClientGameEvents
    {
        public IDictionary<RacerResultPosition, string> Results;
        public int MyPosition;

        public void ShowResults(IDictionary<RacerResultPosition, string> raceResults, int myPosition)
        {
            Results = raceResults;
            MyPosition = myPosition;
        }

        public void ShowServerMessage(string text) { }
        public void ShowRace() { }
        public void ShowConnecting() { }
        public void ShowPenalty(ushort vesselId, string ruleId) { }
        public void ShowRuleStateChanged(ushort vesselId, ushort oponentId, string ruleId, int state) { }
        public void CountdownBeep() { }
        public void RacePrestarted() { }
        public void RaceStarted(bool bFalseStart) { }
        public void MarkValidated() { }
        public void PenaltyImposed() { }
        public void PenaltyRescinded() { }
        public void JoinRace() { }
        public void RaceFinished() { }
        public void OnStartWinchMove(ushort vesselId, bool bSheetIn) { }
        public void OnStopWinchMove(ushort vesselId) { }
        public void OnFreeSailsStateChanged(ushort vesselId, bool bFreeSails) { }
        public void OnHornStateChanged(ushort vesselId, bool bHorn) { }

        /// <summary>
        /// A smooth polar as Polars.FromTexture reads it: 0 to 30 degrees off the wind and in calm
        /// air, else up to 7 knots, the same for both sail sets.
        /// </summary>
        public static Polars.Polars Polars()
        {
            const int speeds = 30, angles = 181;
            var data = new Color[2 * speeds * angles];
            for (int j = 31; j < angles; j++)
            {
                for (int i = 1; i < speeds; i++)
                {
                    // The value is min(0.6 i, 7) × (0.7 + 0.3 sin j) × 1e6, packed into the
                    // colour. For i = 10 and j = 90 that is 6 × 1.0 × 1e6 = 6,000,000. The speed
                    // factor reaches its cap of 7 from i = 12 on.
                    var c = new Color { PackedValue = (uint)(Math.Min(0.6 * i, 7) * (0.7 + 0.3 * Math.Sin(j * Math.PI / 180)) * 1e6) };
                    // Each row holds speeds entries for the first sail set followed by speeds for
                    // the second, and both get the same value.
                    data[j * 2 * speeds + i] = c;
                    data[j * 2 * speeds + speeds + i] = c;
                }
            }
            // The texture is 60 pixels wide, two sail sets of 30, and 181 tall, one row per degree
            // from 0 to 180.
            return JalroTo.Polars.Polars.FromTexture(data, 2 * speeds, angles);
        }
    }
}
