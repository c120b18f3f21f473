namespace JalroTo.Client.Logic
{
    /// <summary>
    /// Settings of a training race: the world's Settings plus the course, the timing and the
    /// number of bots. Reset sets the training layout. Durations in seconds, lengths in metres.
    /// </summary>
    public class WorldSettings : Settings
    {
        /// <summary>Longest race.</summary>
        public float RaceMaxDuration;
        /// <summary>Time the results stay after the race has ended.</summary>
        public float RaceResultsDuration;
        /// <summary>Planned race time; the marks' heights are scaled by it (210 s keeps them).</summary>
        public float RaceDistanceDuration;
        /// <summary>Number of times round the upper marks.</summary>
        public int RaceLaps;
        /// <summary>Start line length without boats.</summary>
        public float RaceStartLineMinLength;
        /// <summary>Start line length added per boat.</summary>
        public float RaceStartLinePerVessel;
        /// <summary>Distance from the start line up to the upper marks.</summary>
        public float RaceUpperMarksHeight;
        /// <summary>Distance across the wind between the two upper marks.</summary>
        public float RaceUpperMarksDistance;
        /// <summary>Height of the lower mark above the start line.</summary>
        public float RaceLowerMarkHeight;
        /// <summary>Width of the lower gate; 0 gives one lower mark.</summary>
        public float RaceLowerMarksDistance;
        /// <summary>Height difference of the two upper marks.</summary>
        public float RaceUpperMarksHeightDistance;
        /// <summary>Shift of the start line across the wind.</summary>
        public float RaceStartLineOffset;
        /// <summary>True: marks are always rounded to port; false: mostly.</summary>
        public bool RaceDistanceLeft;
        /// <summary>Countdown before the start.</summary>
        public float PrestartDuration;
        /// <summary>Number of bots racing the player.</summary>
        public int MinRacersCount;

        /// <summary>
        /// Sets the training race: one lap up and down against three bots.
        /// </summary>
        public void Reset()
        {
            RaceMaxDuration = 900;
            RaceResultsDuration = 10;
            RaceDistanceDuration = 210;
            RaceLaps = 1;
            RaceStartLineMinLength = 40;
            RaceStartLinePerVessel = 15;
            RaceUpperMarksHeight = 300;
            RaceUpperMarksDistance = 40;
            RaceLowerMarkHeight = 50;
            RaceLowerMarksDistance = 0;
            RaceUpperMarksHeightDistance = 10;
            RaceStartLineOffset = 0;
            RaceDistanceLeft = true;
            PrestartDuration = 30;
            MinRacersCount = 3;
        }
    }
}
