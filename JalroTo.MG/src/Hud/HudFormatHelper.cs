/*
 * Formats race time as minutes, seconds and tenths followed by a fixed 0, so 1:05.37 gives
 * 01:05:30; negative times give a placeholder.
 */
using System;
using JalroTo.Client.Logic;

namespace JalroTo.MG.Hud
{
	public static class HudFormatHelper
	{
		public static string FormatRaceTime(TimeSpan raceTime)
		{
			if (raceTime.TotalSeconds < 0)
				return "--:--:--";
			
			return string.Format (System.Globalization.CultureInfo.InvariantCulture, "{0:00}:{1:00}:{2}0", raceTime.Minutes, raceTime.Seconds, (raceTime.Milliseconds/100));
		}
	}
}
