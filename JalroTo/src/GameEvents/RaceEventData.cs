/*
 * Payload for a timed race-wide event, carrying a text and a duration.
 */
namespace JalroTo.GameEvents
{
 public class RaceEventData : GameEventData
 {
 #region Public Fields
 
  public float Duration;
  public string Text;
 
 #endregion
 }
}
