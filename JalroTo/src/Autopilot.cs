/*
 * Computes each tick a VesselControlState that sails the vessel toward its next mark. Before any
 * mark exists, the target is a seeded point 20 units lower in Y than the start line. A target more
 * than 45° from the reversed wind vector is steered at directly. Otherwise the boat holds 45° to
 * the wind, or 135° when the target lies at lower Y, and stores a tack request once the target
 * leaves a distance-scaled window.
 */
namespace JalroTo
{
 using Microsoft.Xna.Framework;
 using System;
 using System.Linq;
 
 public class Autopilot : IAutopilot
 {
  private int requestedTack;
  private int seed;
  private static readonly Random rnd = new Random();

  public Autopilot()
  {
   // One generator for all autopilots gives each boat a different seed, so each picks its own
   // point on the start line.
   seed = rnd.Next();
  }

  public Vessel Vessel { get; set; }

  public bool IsOn()
  {
   return true;
  }

  public VesselControlState Update(double dt, World world)
  {
   if (this.Vessel == null)
    return VesselControlState.Default;

   if (this.Vessel.RaceState.Penalties.Count() != 0)
   {
    var penalty = this.Vessel.RaceState.Penalties[0];
    // Only the first penalty is checked; within 35 s of its time the rudder is held at 0.5
    // whatever the target.
    if (world.WorldTime - penalty.WorldTime < 35.0 || world.RaceState == JalroTo.RaceState.Prestarted)
    {
     return new VesselControlState(0.5f, false, false, false);
    }
   }

   bool setSpinnaker = true;

   Vector3 targetPos = Vector3.Zero;
   {
    var mrk = world.GetMark(this.Vessel.RaceState.NextMark);
    if (mrk != null)
    {
     targetPos = mrk.GetAutopilotTarget(this.Vessel.Position.Translation);
    }
    else
    {
     mrk = world.GetMark(0);

     // Random.Next is non-negative, so this lies in [0, 0.999]; seed 123456 gives 0.456, weighting
     // the target 45.6% toward Position and 54.4% toward PositionSecondary.
     float startLineShare = (seed % 1000) / 1000.0f;
     startLineShare -= (float)Math.Floor(startLineShare);

     targetPos = mrk.Position * startLineShare + mrk.PositionSecondary * (1 - startLineShare);

     targetPos -= Vector3.UnitY * 20.0f;

     setSpinnaker = false;
    }
   }

   setSpinnaker = false;

   bool targetAbove = targetPos.Y > this.Vessel.Position.Translation.Y;
   float distance = (targetPos - this.Vessel.Position.Translation).Length();

   // A pending tack request overrides normal steering: rudder ±0.5 is held, with its sign flipped
   // when the target lies at higher Y, until Vessel.Tack equals the request, and then the request
   // is cleared.
   if (requestedTack != 0)
   {
    if (requestedTack != this.Vessel.Tack)
    {
     if (targetAbove)
      return new VesselControlState(0.5f * -requestedTack, false, false, false);
     else
      return new VesselControlState(0.5f * requestedTack, false, setSpinnaker, false);
    }
    else
     requestedTack = 0;
   }

   float distanceFactor = MathHelper.Clamp(distance / 100.0f, 0, 1);

   float angleNorm = MathHelper.ToRadians(45);

   Vector3 toTarget = targetPos - this.Vessel.Position.Translation;
   toTarget.Normalize();

   Vector3 windAtVessel = new Vector3(this.Vessel.WindAtPoint, 0);
   windAtVessel.Normalize();

   float angleToTarget = (float)Math.Atan2(toTarget.Y, toTarget.X);

   // range 90..180 градусов - условие меньших углов не соблюдается
   float dot = Vector3.Dot(-windAtVessel, toTarget);

   // цель близко к углам <90,
   // решение - гнать в сторону цели, не обращая внимания на ветер
   if (Math.Acos(dot) > angleNorm)
   {
    float targetError = -MathHelper.WrapAngle(this.Vessel.GetDirectionAngle() - angleToTarget);
    // The 0.8 power softens large errors before clamping: an error of 0.3 rad gives about 0.38,
    // and an error of 1 rad hits the 0.5 limit.
    float rudder = Math.Sign(targetError) * (float)Math.Pow(Math.Abs(targetError), 0.8);
    rudder = MathHelper.Clamp(rudder, -0.5f, 0.5f);

    return new VesselControlState(rudder, false, false, false);
   }

   float tackOffset = angleNorm;

   // добавка для галса которым нельзя гнать в цель, но нужно время чтобы сделать поворот
   if (!targetAbove)
   {
    angleNorm = MathHelper.ToRadians(135);
    tackOffset = MathHelper.Pi - angleNorm;
   }

   // The window widens near the target: the factor runs from 2 at distance 0 to 1.1 at 100 or
   // more, so at 50 units a 45° offset becomes about 70°.
   tackOffset *= (1 - distanceFactor) * 2 + distanceFactor * 1.1f;

   if (this.Vessel.AngleToWind < 0)
    angleNorm = -angleNorm;

   float dirErr = (float)this.Vessel.AngleToWind - angleNorm;

   float currentAngle = this.Vessel.GetDirectionAngle() + dirErr;
   float diff = MathHelper.WrapAngle(angleToTarget - currentAngle);

   if (Math.Abs(diff) > tackOffset)
   {
    requestedTack = Math.Sign(-this.Vessel.AngleToWind);
   }

   float angle = (float)Math.Sign(dirErr) * (float)Math.Pow(Math.Abs(dirErr), 0.8);

   angle = MathHelper.Clamp(angle, -0.5f, 0.5f);

   return new VesselControlState(angle, false, !targetAbove && setSpinnaker, false);
  }
 }
}
