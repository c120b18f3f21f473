/*
 * Payload announcing an added racer, with name, country, scores and three colors packed as uint.
 */
namespace JalroTo.GameEvents
{
 public class RacerAddedEventData : VesselIdEventData
 {
  public string Name;
  public string Country;
  public float Points;
  public float Rating;
  public uint MainColor;
  public uint HullColor;
  public uint SpinnakerColor;
 }
}
