/*
 * Defines the hull outline, bow and stern positions and derived size values for two boat models.
 * Each factory method builds a new declaration, fills a five-vertex outline, and then sets stern
 * and bow X from the outline's extreme vertices. Until those two lines run, HullLength, HullCenter
 * and CirculationRadius all read zero. Penalty checks scale their turn circles by
 * CirculationRadius.
 */
namespace JalroTo
{
 using Microsoft.Xna.Framework;
 using System.Linq;
 using static Utils;
 
 public class VesselModelDeclaration
 {
  public string ModelFileName = "";
  public bool DefaultPortTack = true;
  public Polyline HullBound = new Polyline();
  public Vector3 HullStern = Vector3.Zero;
  public Vector3 HullBow = Vector3.Zero;
  /// <summary>
  /// Bow X minus stern X; for the Bavaria hull, 5.5 − (−7) = 12.5.
  /// </summary>
  public double HullLength { get { return HullBow.X - HullStern.X; } }
  /// <summary>
  /// Y and Z stay zero because only X is filled; for the Bavaria hull the result is (5.5 + (−7)) /
  /// 2 = −0.75.
  /// </summary>
  public Vector3 HullCenter { get { return (HullBow + HullStern) / 2; } }
  /// <summary>
  /// Three quarters of hull length, e.g. 12.5 gives 9.375.
  /// </summary>
  public double CirculationRadius { get { return HullLength * 1.5 / 2; } }
  public static VesselModelDeclaration VesselBavaria()
  {
   var vmd = new VesselModelDeclaration();
   vmd.ModelFileName = "Models/vesselBavaria";
   vmd.DefaultPortTack = true;
   // The outline runs from the bow tip along the +Y side to the stern and back along −Y, mirrored
   // about the X axis.
   vmd.HullBound.Verts = new Vector3[5];
   vmd.HullBound.Verts[0] = new Vector3(5.5f, 0, 0);
   vmd.HullBound.Verts[1] = new Vector3(-2, 2, 0);
   vmd.HullBound.Verts[2] = new Vector3(-7, 1.5f, 0);
   vmd.HullBound.Verts[3] = new Vector3(-7, -1.5f, 0);
   vmd.HullBound.Verts[4] = new Vector3(-2, -2, 0);
   // Only X is set; length and centre depend solely on the extreme hull vertices.
   vmd.HullStern.X = vmd.HullBound.Verts.Min(v => v.X);
   vmd.HullBow.X = vmd.HullBound.Verts.Max(v => v.X);
   return vmd;
  }
 
  public static VesselModelDeclaration VesselJ80()
  {
   var vmd = new VesselModelDeclaration();
   vmd.ModelFileName = "Models/vesselJ80";
   vmd.DefaultPortTack = false;
   vmd.HullBound.Verts = new Vector3[5];

   // This gives a hull length of 3.14 − (−4.8) = 7.94 and a circulation radius of about 5.96.
   vmd.HullBound.Verts[0] = new Vector3(3.14f, 0, 0);
   vmd.HullBound.Verts[1] = new Vector3(-0.25f, 1.25f, 0);
   vmd.HullBound.Verts[2] = new Vector3(-4.8f, 0.76f, 0);
   vmd.HullBound.Verts[3] = new Vector3(-4.8f, -0.76f, 0);
   vmd.HullBound.Verts[4] = new Vector3(-0.25f, -1.25f, 0);
   vmd.HullStern.X = vmd.HullBound.Verts.Min(v => v.X);
   vmd.HullBow.X = vmd.HullBound.Verts.Max(v => v.X);

   return vmd;
  }
 }
}
