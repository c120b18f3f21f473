/*
 * Gives Android vibration feedback for the focus vessel by comparing each update with the values
 * stored on the previous one. A 50 ms pulse fires when FreeSailsPosition returns to zero from a
 * nonzero value. It also fires when the sign of AngleToWind flips while its magnitude is above
 * π/2. Both stored values start at zero, so the first update never vibrates.
 */
using System;
using Android.OS;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Media;


namespace JalroTo.MG
{
    
    class VibrationFeedback
    {
        private int lastBoomSide;
        private double lastFreeSailsPosition;

        public void Initialize()
        {

        }

        public void LoadContent(ContentManager content)
        {
        }

        public void Update(GameTime gameTime, Vessel focusVessel, GraphicsDevice graphicsDevice)
        {
            // A null vessel returns before the stored values are updated, so the last known values
            // carry over to the next non-null vessel.
            if (focusVessel == null) return;

            // Math.Sign gives -1, 0 or 1. A stored 0 blocks the next side-change pulse, because of
            // the lastBoomSide != 0 check.
            int boomSide = Math.Sign(focusVessel.AngleToWind);
            if (lastFreeSailsPosition != 0 && focusVessel.FreeSailsPosition == 0)
            {
                var vibrator = (Vibrator)Game.Activity.GetSystemService("vibrator");
                vibrator.Vibrate(50);
            }
            // An angle going from 3.0 to -3.0 radians flips the side with a magnitude above π/2
            // and vibrates. A change from 0.5 to -0.5 does not vibrate.
            if (lastBoomSide != 0 && boomSide != lastBoomSide && Math.Abs(focusVessel.AngleToWind) > Math.PI / 2)
            {
                var vibrator = (Vibrator)Game.Activity.GetSystemService("vibrator");
                vibrator.Vibrate(50);
            }
            lastBoomSide = boomSide;
            lastFreeSailsPosition = focusVessel.FreeSailsPosition;
        }

        public void Draw(GraphicsDevice graphicsDevice)
        {
        }
    }
}
