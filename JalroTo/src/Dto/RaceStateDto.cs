/*
 * Carries a race snapshot addressed to one vessel. Self returns the first Vessels entry whose Id
 * equals VesselId, or null when the array is null or nothing matches.
 */
namespace JalroTo.Dto
{
 using System.Linq;
 
 public class RaceStateDto
 {
  public int RaceId;
  public string RaceName;
  public string RaceInfo;
  public ushort VesselId;
  public VesselDto[] Vessels;
  public MarkInfo[] Marks;
  public int[] MarksIterations;
  public double WindStartTime;
  public int WindSeed1;
  public int WindSeed2;
  public WindHelpersMode WindHelpersMode = new WindHelpersMode();
  public Settings Settings;

  public VesselDto Self
  {
   get
   {
    if (Vessels != null)
    {
     return Vessels.FirstOrDefault(v => v.Id == VesselId);
    }

    return null;
   }
  }
 }
}
