/*
 * Holds one tick's vessel controls and serializes them as a 4-byte float rudder angle followed by
 * one flags byte.
 */
namespace JalroTo
{
 using Microsoft.Xna.Framework;
 using System.IO;
 
 /// <summary>
 ///  Vessel Control State 
 /// </summary>
 public struct VesselControlState
 {
  /// <summary>
  /// Zero rudder with all flags off.
  /// </summary>
  public static VesselControlState Default = new VesselControlState(0, false, false, false);
  public float RudderAngle;
  public bool FreeSails;
  public bool SetSpinnaker;
  public bool Horn;

  public VesselControlState(float rudderAngle, bool freeSails, bool setSpinnaker, bool horn)
  {
   RudderAngle = rudderAngle;
   FreeSails = freeSails;
   SetSpinnaker = setSpinnaker;
   Horn = horn;
  }

  public void Write(BinaryWriter bw)
  {
   bw.Write(RudderAngle);
   // Bit 0 is FreeSails, bit 1 SetSpinnaker and bit 2 Horn, so spinnaker plus horn writes 0x06.
   // Read must consume the float and this byte in the same order.
   byte flags = 0;
   if (FreeSails)
    flags |= 0x01;
   if (SetSpinnaker)
    flags |= 0x02;
   if (Horn)
    flags |= 0x04;
   bw.Write(flags);
  }

  public static VesselControlState Read(BinaryReader br)
  {
   var rudderAngle = br.ReadSingle();
   var flags = br.ReadByte();
   var freeSails = (flags & 0x01) == 0x01;
   var setSpinnaker = (flags & 0x02) == 0x02;
   var horn = ((flags & 0x04) == 0x04);

   return new VesselControlState(rudderAngle, freeSails, setSpinnaker, horn);
  }
 }
}
