/*
 * Adds a vessel id to event payloads; UpdateResultsEventData counts as valid only when Reason is
 * nonzero.
 */
namespace JalroTo.GameEvents
{
 public class VesselIdEventData : GameEventData
 {
  public ushort VesselId;
 }
 
 public class UpdateResultsEventData : VesselIdEventData
 {
  public byte Reason;
  public uint Position;
  public float Duration;
 
  public bool IsValid { get { return Reason != 0; } }
 }
}
