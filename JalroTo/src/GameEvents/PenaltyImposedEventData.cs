/*
 * Payload for a penalty imposed on a vessel, carrying rule id, duration and angle to wind.
 */
namespace JalroTo.GameEvents
{
 public class PenaltyImposedEventData : VesselIdEventData
 {
  public string RuleId;
  public float Duration;
  public double AngleToWind;
 }
}
