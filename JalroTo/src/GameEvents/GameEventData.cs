/*
 * Base payload for game events, stamping each with its game time.
 */
namespace JalroTo.GameEvents
{
 public class GameEventData
 {
 #region Public Fields
 
  public double GameTime;
 
 #endregion
 }
}
