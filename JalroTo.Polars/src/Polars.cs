using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Android.App;
using System.Linq;

namespace JalroTo.Polars
{
	/// <summary>
	/// Holds two sail-force tables indexed [wind speed, angle in whole degrees], one per sail
	/// setup, plus best-angle arrays derived from them by CalcVmgs.
	/// </summary>
	public class Polars : IPolars
	{
		public double[,] spinnakerForces; 		//[speed, angle]
		public double[,] mainjibForces;			//[speed, angle]
		public double[] upwindSpinnakerVmg;
		public double[] downwindSpinnakerVmg;
		public double[] upwindMainjibVmg;
		public double[] downwindMainjibVmg;

		public double GetForceOfWind (double hullDragFactor, double angleAttack, double windSpeed, enSails sails = enSails.MainJib)
		{
			// Winds below 0.1 return zero force before any table lookup, so negative speeds never
			// reach the clamp further down.
			if (windSpeed < 0.1) return 0;
			if (angleAttack < 0) angleAttack = -angleAttack;
			if (angleAttack > 180) angleAttack = 180;
			if (windSpeed < 0) windSpeed = 0;
			if (windSpeed > 29) windSpeed = 29; // de 0 a 29

			// get force
			int indexSpeedDown = (int)windSpeed;   // parte entera de la velocidad calculada para saber el filo de cada medida que custodia la matriz de medidas
			double factorSpeed = windSpeed - indexSpeedDown; //parte decimal de la velocidad que seria el factor que usaremos para interpolar lar 
			int indexAngleDown = (int)angleAttack; // parte entera angulo en grados calculada
			int indexAngleUp = indexAngleDown + 1;
			double factorAngle = angleAttack - indexAngleDown; // parte decimal del angulo que seria el factor que usaremos para interpolar
			if (indexSpeedDown < 0) indexSpeedDown = 0; // si la parte entera es negativa pasamos a 0
			// Keeps indexSpeedDown + 1 inside the table, so the top speed row uses the last pair
			// with factorSpeed 1. With 30 rows, speed 29 gives index 28 and factor 1.
			if (indexSpeedDown >= mainjibForces.GetLength(0) - 1) { indexSpeedDown = mainjibForces.GetLength(0) - 2; factorSpeed = 1; }
			// Angles past the last column wrap to the start. With 181 columns, angle 180 keeps
			// index 180, and its up neighbour 181 wraps to 0.
			if (indexAngleDown >= mainjibForces.GetLength(1)) indexAngleDown -= mainjibForces.GetLength(1);
			if (indexAngleUp >= mainjibForces.GetLength(1)) indexAngleUp -= mainjibForces.GetLength(1);

			double lowSpeedLowAngle=0, highSpeedLowAngle=0, lowSpeedHighAngle=0, highSpeedHighAngle=0;
			if (sails == enSails.MainJib) {
				lowSpeedLowAngle = mainjibForces [indexSpeedDown, indexAngleDown];
				highSpeedLowAngle = mainjibForces [indexSpeedDown + 1, indexAngleDown];
				lowSpeedHighAngle = mainjibForces [indexSpeedDown, indexAngleUp];
				highSpeedHighAngle = mainjibForces [indexSpeedDown + 1, indexAngleUp];			
			}
			if (sails == enSails.Spinnaker) {
				lowSpeedLowAngle = spinnakerForces [indexSpeedDown, indexAngleDown];
				highSpeedLowAngle = spinnakerForces [indexSpeedDown + 1, indexAngleDown];
				lowSpeedHighAngle = spinnakerForces [indexSpeedDown, indexAngleUp];
				highSpeedHighAngle = spinnakerForces [indexSpeedDown + 1, indexAngleUp];
			}

			// Bilinear blend of the four surrounding table cells. Example: speed 5.25 and angle
			// 10.5 give weights 0.375 to each low-speed cell and 0.125 to each high-speed cell.
			double v = ((lowSpeedLowAngle*(1.0f-factorSpeed)*(1.0f-factorAngle) + highSpeedLowAngle*factorSpeed*(1.0-factorAngle) + lowSpeedHighAngle*(1.0 - factorSpeed) * factorAngle + highSpeedHighAngle*factorSpeed*factorAngle));
			// The blended value is squared and then scaled by hullDragFactor.
			return  ((v*v)) * hullDragFactor;
		}

		public double GetVMG (double windSpeed, bool upwind, enSails sails = enSails.MainJib)
		{
			if (windSpeed < 0) windSpeed = 0;
			if (windSpeed > 29) windSpeed = 29; // de 0 a 29

			int indexSpeedDown = (int)windSpeed;
			double factorSpeed = windSpeed - indexSpeedDown;
			// The row count comes from mainjibForces even for spinnaker lookups, so both tables
			// must have the same number of speed rows.
			if (indexSpeedDown >= mainjibForces.GetLength(0) - 1) { indexSpeedDown = mainjibForces.GetLength(0) - 2; factorSpeed = 1; }

			double a=0, b=0;
			if (sails == enSails.MainJib) {
				if (upwind) {
					a = upwindMainjibVmg [indexSpeedDown];
					b = upwindMainjibVmg [indexSpeedDown + 1];
				} else {
					a = downwindMainjibVmg [indexSpeedDown];
					b = downwindMainjibVmg [indexSpeedDown + 1];				
				}
			}
			if (sails == enSails.Spinnaker) {
				if (upwind) {
					a = upwindSpinnakerVmg [indexSpeedDown];
					b = upwindSpinnakerVmg [indexSpeedDown + 1];
				} else {
					a = downwindSpinnakerVmg [indexSpeedDown];
					b = downwindSpinnakerVmg [indexSpeedDown + 1];				
				}
			}
			// Linear interpolation between the two neighbouring speed rows. The result is a best
			// angle in degrees, not a speed.
			return a * (1.0f - factorSpeed) + b * factorSpeed;
		}


		/// <summary>
		/// Layout is one pixel row per angle, with spinnaker speeds in the left half and main-jib
		/// speeds in the right half.
		/// </summary>
		public void ToTexture (out Color[] data, out int w , out int h) 
		{
			h = spinnakerForces.GetLength (1);
			w = spinnakerForces.GetLength (0) * 2;
			data = new Color[h * w];

			for (int j = 0; j < h; j++) {
				for (int i = 0; i < w / 2; i++) {
					double spinnakerForce = spinnakerForces [i, j];
					double mainjibForce = mainjibForces [i, j];
					Color c = Color.Black;
					// Each force is capped at 100 and stored in fixed point with six decimals
					// across the whole packed 32-bit pixel. 100 becomes 100000000, which fits in a
					// uint.
					c.PackedValue = (uint)Math.Round (Math.Min (spinnakerForce, 100) * 1000000);
					data [j * w + i] = c;
					c.PackedValue = (uint)Math.Round (Math.Min (mainjibForce, 100) * 1000000);
					data [j * w + i + spinnakerForces.GetLength (0)] = c;
				}
			}
		}

		public static Polars FromTexture (Color[] data, int w, int h) 
		{
			Polars p = new Polars ();
			p.spinnakerForces = new double[w / 2,h];
			p.mainjibForces = new double[w / 2, h];

			for (int j = 0; j < h; j++) {
				for (int i = 0; i < w / 2; i++) {
					Color spinnakerPixel = data[j*w+i];
					Color mainjibPixel = data[j*w+i + p.spinnakerForces.GetLength(0)];
					p.spinnakerForces[i,j] = spinnakerPixel.PackedValue / 1000000.0;
					p.mainjibForces[i,j] = mainjibPixel.PackedValue / 1000000.0;
				}
			}
			CalcVmgs (p.spinnakerForces, out p.upwindSpinnakerVmg, out p.downwindSpinnakerVmg);
			CalcVmgs (p.mainjibForces, out p.upwindMainjibVmg, out p.downwindMainjibVmg);

			return p;
		}

		public static void CalcVmgs (double[,] forceMatrix, out double[] upwindVmg, out double[] downwindVmg) 
		{
			downwindVmg = new double[forceMatrix.GetLength (0)];
			upwindVmg = new double[forceMatrix.GetLength (0)];

			for (int i = 0; i < forceMatrix.GetLength (0); i++) {
				// Upwind keeps the angle with the largest cos(angle)·force, and downwind keeps the
				// one with the smallest. Zero cells are skipped, so a row of all zeros leaves both
				// angles at 0.
				double angUp = 0, angDn = 0, maxUp = -1E32, maxDn = 1E32;
				for (int j = 0; j < forceMatrix.GetLength (1); j++) {
					float ang = j;
					double force = forceMatrix[i,j];
					if (force != 0) {
						double vmg = Math.Cos (MathHelper.ToRadians (ang)) * force;
						if (vmg > maxUp) {
							maxUp = vmg;
							angUp = ang;
						}
						if (vmg < maxDn) {
							maxDn = vmg;
							angDn = ang;
						}
					}
				}
				downwindVmg [i] = angDn;
				upwindVmg [i] = angUp;
			}
		}
   }
}
