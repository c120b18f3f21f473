/*
 * Holds one row of race results for display: finishing position, name, race time, why the race
 * ended for that entry, and whether the row is the player's.
 */
using System;

namespace JalroTo.MG.Hud.HudElements
{
	public struct RaceResultPositionUiDto
	{
        public RaceResultPositionUiDto(uint position, string name, TimeSpan raceTime, EndRaceReason reason,bool isPlayer)
		{
			this.Position = position;
			this.Name = name;
			this.RaceTime = raceTime;
			this.Reason = reason;
		    this.IsPlayer = isPlayer;
		}

		public uint Position;
		public string Name;
		public TimeSpan RaceTime;
		public EndRaceReason Reason;
	    public bool IsPlayer;
	}
}
