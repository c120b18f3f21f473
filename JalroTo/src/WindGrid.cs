using System;
using Microsoft.Xna.Framework;

namespace JalroTo
{
    /// <summary>
    /// Wind over the race area as a function of position and time: blowing from +Y at about
    /// 11 knots, its direction oscillating a few degrees and its strength varying in gusts that drift
    /// downwind. Two grids built with the same start time and seeds give the same wind at the same
    /// time, so server, clients and replays agree.
    /// </summary>
    public class WindGrid
    {
        private const double BaseSpeed = 11.0;
        private const double GustShare = 0.2;

        private double startTime;
        private double time;

        private double shiftAmplitude1, shiftPeriod1, shiftPhase1;
        private double shiftAmplitude2, shiftPeriod2, shiftPhase2;
        private double gustWaveLength, gustPhaseX, gustPhaseY, gustPeriod;
        private double wavePeriod, wavePhase;

        // Direction shift and speed factor at the current time.
        private double shift;
        private double gustTimePhase;

        public WindGrid(Settings settings)
        {
            Init(0, 0, 0);
        }

        /// <summary>Strongest wind speed the grid gives.</summary>
        public double WindPowerMax
        {
            get { return BaseSpeed * (1 + GustShare); }
        }

        /// <summary>
        /// Seeds the wind: seed1 picks the direction shifts, seed2 the gusts; startTime is the world
        /// time the wind's pattern is counted from.
        /// </summary>
        public void Init(double startTime, int seed1, int seed2)
        {
            this.startTime = startTime;

            var shifts = new Random(seed1);
            shiftAmplitude1 = MathHelper.ToRadians(6 + 6 * (float)shifts.NextDouble());
            shiftPeriod1 = 240 + 240 * shifts.NextDouble();
            shiftPhase1 = MathHelper.TwoPi * shifts.NextDouble();
            shiftAmplitude2 = MathHelper.ToRadians(2 + 3 * (float)shifts.NextDouble());
            shiftPeriod2 = 60 + 60 * shifts.NextDouble();
            shiftPhase2 = MathHelper.TwoPi * shifts.NextDouble();

            var gusts = new Random(seed2);
            gustWaveLength = 150 + 150 * gusts.NextDouble();
            gustPhaseX = MathHelper.TwoPi * gusts.NextDouble();
            gustPhaseY = MathHelper.TwoPi * gusts.NextDouble();
            gustPeriod = 60 + 60 * gusts.NextDouble();
            wavePeriod = 4 + 2 * gusts.NextDouble();
            wavePhase = MathHelper.TwoPi * gusts.NextDouble();

            UpdateToTime(startTime);
        }

        /// <summary>Moves the wind on by dt seconds.</summary>
        public void Update(float dt)
        {
            UpdateToTime(time + dt);
        }

        /// <summary>Sets the wind to its state at world time t.</summary>
        public void UpdateToTime(double t)
        {
            time = t;
            double age = t - startTime;
            shift = shiftAmplitude1 * Math.Sin(MathHelper.TwoPi * age / shiftPeriod1 + shiftPhase1)
                + shiftAmplitude2 * Math.Sin(MathHelper.TwoPi * age / shiftPeriod2 + shiftPhase2);
            gustTimePhase = MathHelper.TwoPi * age / gustPeriod;
        }

        /// <summary>
        /// Wind at (x, y): the direction it blows toward, its length the speed in knots.
        /// </summary>
        public Vector2 GetWindAtPoint(float x, float y)
        {
            double k = MathHelper.TwoPi / gustWaveLength;
            // The gust pattern moves downwind (toward -Y) as time goes on.
            double gust = Math.Sin(k * x + gustPhaseX) * Math.Sin(k * y + gustPhaseY + gustTimePhase);
            double speed = BaseSpeed * (1 + GustShare * gust);
            double direction = shift + 0.5 * shiftAmplitude2 * Math.Sin(k * x + gustPhaseY);
            return new Vector2((float)(speed * Math.Sin(direction)), (float)(-speed * Math.Cos(direction)));
        }

        /// <summary>
        /// Heel offset (radians) the sea gives a boat at (x, y) now.
        /// </summary>
        public double GetWaveAtPoint(float x, float y)
        {
            double age = time - startTime;
            return 0.03 * Math.Sin(MathHelper.TwoPi * age / wavePeriod + wavePhase + 0.05 * (x + y));
        }
    }
}
