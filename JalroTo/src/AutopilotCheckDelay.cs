/*
 * Produces a sawtooth rudder signal from accumulated dt that ramps from -0.5 toward 0.5 over each
 * 10 s, then jumps back; for example, time 2.5 s gives -0.25.
 */
namespace JalroTo
{
 using Microsoft.Xna.Framework;
 using System;
 
 public class AutopilotCheckDelay : IAutopilot
 {
  public AutopilotCheckDelay()
  { }

  public Vessel Vessel { get; set; }

  double time = 0;

  public bool IsOn()
  {
   return true;
  }

  public VesselControlState Update(double dt, World world)
  {
   time += dt;
   double interval = 10.0;

   double rudder = (time / interval) - Math.Floor(time / interval);
   rudder -= 0.5;

   return new VesselControlState((float)rudder, false, false, false);
  }
 }
}
