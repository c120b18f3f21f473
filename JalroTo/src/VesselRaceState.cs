/*
 * Tracks one vessel's race progress, penalties and per-opponent rule flags. Opponent records are
 * keyed by opponent id and created lazily by the setters. The getters return false or 0 for an
 * opponent with no record. Clone deep-copies the penalty list and every opponent record, so a
 * snapshot can change without affecting the original.
 */
namespace JalroTo
{
 using System;
 using System.Collections.Generic;
 
 public class VesselToVessel : ICloneable
 {
  public bool ClearAstern;
  public bool Rule17;
  public bool HaveRule18priority;
  public float TimeBecameROW;

  public object Clone()
  {
   return this.MemberwiseClone();
  }
 }
 
 public class VesselRaceState : ICloneable
 {
 #region Public Fields
 
  public int EndRacePosition = -1;
  public double EndRaceTime;
  public EndRaceReason EndRaceReason;
  public short NextMark = -1;
  public double AngleMark1;
  public double AngleMark2;
  public bool MarkLineIntersected;
  public bool MarkWaitAstern;
  public int MarkSide = 0;
  public int MarkTurns = 0;
  public int InsideMarkZone = 0;
  public List<Penalty> Penalties = new List<Penalty>();
 
 #endregion
 
 #region Private Fields
 
  private Dictionary<ushort, VesselToVessel> VesselToVessel = new Dictionary<ushort, VesselToVessel>();
 
 #endregion
 
 #region Public Properties
 
  public object Clone()
  {
   // MemberwiseClone alone would share the list and dictionary with the original, so both are
   // rebuilt from per-item clones.
   VesselRaceState vsr = this.MemberwiseClone() as VesselRaceState;
   vsr.Penalties = new List<Penalty>();

   foreach (Penalty p in this.Penalties)
   {
    vsr.Penalties.Add(p.Clone() as Penalty);
   }

   vsr.VesselToVessel = new Dictionary<ushort, VesselToVessel>();

   foreach (var kv in this.VesselToVessel)
   {
    vsr.VesselToVessel.Add(kv.Key, kv.Value.Clone() as VesselToVessel);
   }

   return vsr;
  }
 
  public bool IsPenalted
  {
   get
   {
    return this.Penalties.Count != 0;
   }
  }

  public double TimeToRecover
  {
   get
   {
    if (this.Penalties.Count == 0)
     return 0;
    // Only the first penalty counts, as its start time plus duration; for example, 100 + 20 gives
    // 120. With no penalties the result is 0.
    return Penalties[0].WorldTime + Penalties[0].Duration;
   }
  }
  
  public bool IsEndRace
  {
   get
   {
    return EndRaceReason != JalroTo.EndRaceReason.IN_RACE;
   }
  }
  
  public bool IsInRace
  {
   get
   {
    return this.EndRaceReason == JalroTo.EndRaceReason.IN_RACE;
   }
  }

#endregion
 
 #region Public Methods
 
  /// <summary>
  /// This method is calling before call update mark line intersect method
  /// </summary>
  public void Reset()
  {
   // Clears per-mark progress and every opponent's rule 18 flag; ResetRule18priority clears only
   // the latter.
   MarkLineIntersected = false;
   MarkWaitAstern = false;
   MarkSide = 0;
   MarkTurns = 0;
   InsideMarkZone = 0;

   foreach (var kv in this.VesselToVessel)
   {
    kv.Value.HaveRule18priority = false;
   }
  }

  public bool IsClearAstern(ushort opponentId)
  {
   VesselToVessel v2v;

   if (!VesselToVessel.TryGetValue(opponentId, out v2v))
    return false;

   return v2v.ClearAstern;
  }

  public bool IsRule17apply(ushort opponentId)
  {
   VesselToVessel v2v;

   if (!VesselToVessel.TryGetValue(opponentId, out v2v))
    return false;

   return v2v.Rule17;
  }

  public bool IsRule18priority(ushort opponentId)
  {
   VesselToVessel v2v;

   if (!VesselToVessel.TryGetValue(opponentId, out v2v))
    return false;

   return v2v.HaveRule18priority;
  }
  
  public void SetClearAstern(ushort opponentId, bool clearAstern)
  {
   // Creates a default record for an unseen opponent before assigning, so the value is always
   // stored.
   if (!VesselToVessel.ContainsKey(opponentId))
   {
    this.VesselToVessel.Add(opponentId, new VesselToVessel());
   }

   this.VesselToVessel[opponentId].ClearAstern = clearAstern;
  }

  public bool SetRule17apply(ushort opponentId, bool rule17)
  {
   // For an opponent with no record, a default record is created and false is returned without
   // storing rule17. Later calls store the value and return the previous one.
   if (!VesselToVessel.ContainsKey(opponentId))
   {
    this.VesselToVessel.Add(opponentId, new VesselToVessel());
    return false;
   }
   var previous = this.VesselToVessel[opponentId].Rule17;
   this.VesselToVessel[opponentId].Rule17 = rule17;
   return previous;
  }

  public bool SetRule18priority(ushort opponentId, bool value = true)
  {
   // Same pattern as SetRule17apply: the first call only creates the record and returns false, and
   // later calls store the new value and return the old flag.
   if (!VesselToVessel.ContainsKey(opponentId))
   {
    this.VesselToVessel.Add(opponentId, new VesselToVessel());
    return false;
   }
   var previous = this.VesselToVessel[opponentId].HaveRule18priority;
   this.VesselToVessel[opponentId].HaveRule18priority = value;
   return previous;
  }

  public void ResetRule18priority()
  {
   foreach (var kv in this.VesselToVessel)
   {
    kv.Value.HaveRule18priority = false;
   }
  }

  public void SetTimeBecameROW(ushort opponentId, float value)
  {
   // Like SetClearAstern, this creates the record if needed and always stores the value.
   if (!VesselToVessel.ContainsKey(opponentId))
   {
    this.VesselToVessel.Add(opponentId, new VesselToVessel());
   }
   this.VesselToVessel[opponentId].TimeBecameROW = value;
  }

  public float GetTimeBecameROW(ushort opponentId)
  {
   VesselToVessel v2v;

   // Unknown opponents report 0.
   if (!VesselToVessel.TryGetValue(opponentId, out v2v))
    return 0;

   return v2v.TimeBecameROW;
  }

 #endregion
 }
}
