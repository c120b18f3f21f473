namespace JalroTo
{
 using System.Globalization;
 
 public class DistanceToFinish
 {
  public int Marks; // штук до метки
  public float Distance; // в метрах до буя если Marks = 0 иначе в метрах до стартовой линии

  public override string ToString()
  {
   if (Marks == 0)
    return string.Format(CultureInfo.InvariantCulture, "{0:N0}m", Distance);

   return string.Format(CultureInfo.InvariantCulture, "{0}+{1:N0}m", Marks, Distance);
  }

  /// <summary>
  /// Orders by remaining marks first, then by distance; a smaller result means closer to finish.
  /// </summary>
  public static int Compare(DistanceToFinish a, DistanceToFinish b)
  {
   if (a.Marks < b.Marks)
    return -1;
   else if (a.Marks > b.Marks)
    return 1;
   else if (a.Distance < b.Distance)
    return -1;
   else if (a.Distance > b.Distance)
    return 1;
   else
    return 0;
  }
 }
}
