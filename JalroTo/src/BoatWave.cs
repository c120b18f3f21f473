/*
 * Keeps a trail of wake samples behind a vessel and derives each sample's current position,
 * heading and energy on demand. Update overwrites the newest sample with the present pose on every
 * call, and appends a fresh sample only on tick, dropping the oldest beyond maxCount. Side 0
 * rotates the sample heading by +Angle and shifts it sideways by Offset; any other side mirrors
 * both.
 */
namespace JalroTo
{
 using Microsoft.Xna.Framework;
 using System;
 using System.Collections.Generic;
 using System.Linq;
 
 public struct BoatWaveItem
 {
  public Vector3 Pos;
  public Vector3 Dir;
  public float Energy;
  public float WorldTime;
  
  public Vector3 GetPoint(float worldTime, float angle, float offset, float waveSpeed)
  {
   Vector3 dir = Vector3.TransformNormal(Dir, Matrix.CreateRotationZ(MathHelper.ToRadians(angle)));

   // (-Y, X) is the heading turned 90° counterclockwise about Z; the point then drifts outward at
   // waveSpeed times the sample's age.
   Vector3 sideOffset = offset * new Vector3(-Dir.Y, Dir.X, 0);
   return Pos + sideOffset + dir * waveSpeed * (worldTime - WorldTime);
  }

  public Vector3 GetDirection(float worldTime, float angle, float offset, float waveSpeed)
  {
   return Vector3.TransformNormal(Dir, Matrix.CreateRotationZ(MathHelper.ToRadians(angle)));
  }
  
  public float GetEnergy(float worldTime)
  {
   // Energy starts as velocity squared and shrinks by a factor of e per second of age, so after 1
   // s about 37% remains.
   return Energy * (float)Math.Exp(-(worldTime - WorldTime));
  }
 }

 public class BoatWave : ICloneable
 {
  private float WaveSpeed;
  private float Angle;
  private float Offset;
  private Vector3 GenPos;

  public object Clone()
  {
   BoatWave copy = this.MemberwiseClone() as BoatWave;
   // MemberwiseClone would share the trail list, so a new list of the struct samples keeps the
   // copy independent.
   copy.trackBow = new List<BoatWaveItem>();

   foreach(var item in trackBow)
   {
    copy.trackBow.Add(item);
   }
   return copy;
  }

  private List<BoatWaveItem> trackBow = new List<BoatWaveItem>();

  public BoatWave(float Angle, float Offset, Vector3 GenPos, float WaveSpeed)
  {
   this.Angle = Angle;
   this.Offset = Offset;
   this.GenPos = GenPos;
   this.WaveSpeed = WaveSpeed;
  }

  public void Update(Matrix Position, float Velocity, float worldTime, int maxCount, bool tick)
  {
   BoatWaveItem wi = new BoatWaveItem();
   wi.Pos = Vector3.Transform(GenPos, Position);
   wi.Dir = new Vector3(Position.M11, Position.M12, Position.M13);
   wi.Dir.Normalize();
   wi.Energy = Velocity * Velocity;
   wi.WorldTime = worldTime;

   // Refreshing the last entry makes the newest sample follow the boat between ticks.
   if (trackBow.Count > 0)
    trackBow[trackBow.Count - 1] = wi;

   if (tick)
   {
    trackBow.Add(wi);
    if (trackBow.Count > maxCount)
     trackBow.RemoveAt(0);
   }
  }

  public int Count
  {
   get
   {
    return trackBow.Count;
   }
  }

  public Vector3 Point(float worldTime, int index, int side)
  {
   if (index >= trackBow.Count)
    return Vector3.Zero;

   if (side == 0)
   {
    return trackBow[index].GetPoint(worldTime, Angle, Offset, WaveSpeed);
   }
   else
   {
    return trackBow[index].GetPoint(worldTime, -Angle, -Offset, WaveSpeed);
   }
  }

  public Vector3 Direction(float worldTime, int index, int side)
  {
   if (index >= trackBow.Count)
    return Vector3.Zero;

   if (side == 0)
   {
    return trackBow[index].GetDirection(worldTime, Angle, Offset, WaveSpeed);
   }
   else
   {
    return trackBow[index].GetDirection(worldTime, -Angle, -Offset, WaveSpeed);
   }
  }

  public float Energy(float worldTime, int index)
  {
   if (index >= trackBow.Count)
    return 0;

   return trackBow[index].GetEnergy(worldTime);
  }
 }
}
