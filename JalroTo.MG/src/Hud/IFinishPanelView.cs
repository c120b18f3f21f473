/*
 * Contract for the race finish panel: sized by player count through Init, fed result positions and
 * a race name, and raising exit and watch taps.
 */
using System;
using JalroTo.MG.Hud.HudElements;

namespace JalroTo.MG.Hud
{
    public interface IFinishPanelView 
    {
        void Init(int playersCount);

        bool Visible { get; set; }

        RaceResultPositionUiDto[] RaceResultPositions { get; set; }

        string RaceName { set; }

        event EventHandler ExitTap;
        event EventHandler WatchTap;
    }
}
