/*
 * Callbacks that game modes use to drive the user interface, such as showing results, penalties,
 * rule states and server text. `MultiplayerMode` invokes them as server events are applied.
 */
using System.Collections.Generic;

namespace JalroTo.Client.Logic
{
    public interface IClientGameEvents
    {
        void ShowServerMessage(string text);
        /// <summary>
        /// `myPosition` is the end-race position that the caller chooses to highlight in
        /// `raceResults`.
        /// </summary>
        void ShowResults(IDictionary<RacerResultPosition, string> raceResults, int myPosition);
        void ShowRace();
        void ShowConnecting();
        void ShowPenalty(ushort vesselId, string ruleId);
        void ShowRuleStateChanged(ushort vesselId, ushort oponentId, string ruleId, int state);
    }
}
