/*
 * Per-vessel state snapshot combining controls, sail positions and motion; RawPosition is a fixed
 * six-float array allocated with each instance.
 */
namespace JalroTo
{
 using Microsoft.Xna.Framework;
 
 public class VesselInfo
 {
  public const int RawPositionLength = 6;
  public ushort Id;
  public VesselControlState ControlState;
  public float SpinnakerPosition;
  public float FreeSailsPosition;
  public float Velocity;
  public float AngleToWind; // radians
  public float HeelingAngle;
  public float AngularVelocity;
  public float[] RawPosition = new float[RawPositionLength];
 }
}
