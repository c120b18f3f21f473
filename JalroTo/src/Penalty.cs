namespace JalroTo
{
 using Microsoft.Xna.Framework;
 using System;
 
 /// <summary>
 ///  Штраф
 /// </summary>
 public class Penalty : ICloneable
 {
  public double WorldTime;
  public string Rule;
  public double Duration;
  private class Turn
  {
   public Vector3 Position; // позиция разворота

   public bool Clockwise; // по часовой, нет против

   public bool BowTack; // с какого борта был разворот
   // ветер приходил в этот бок до разворота

   public Turn(bool clockwise, bool bowTack, Vector3 Position)
   {
    this.Clockwise = clockwise;
    this.BowTack = bowTack;
    this.Position = Position;
   }
  }

  /// <summary>
  /// Sign of the angle to wind when the penalty was set; updated on every tack change.
  /// </summary>
  private int currentTack = 0;
  private Turn lastTurn = null;
  public Penalty(double WorldTime, string Rule, double Duration, double angleToWind)
  {
   this.WorldTime = WorldTime;
   this.Rule = Rule;
   this.Duration = Duration;
   this.currentTack = Math.Sign(angleToWind);
  }

  public object Clone()
  {
   return this.MemberwiseClone();
  }

  /// <summary>
  /// World time at which the penalty expires on its own.
  /// </summary>
  public double CompleteTime { get { return WorldTime + Duration; } }

  // Вызывать каждый тик для штрафа, который назанчается только за удар/отдаление от буя на большую Дистанцию
  // Возвращает true если штраф отработал
  // Возвращает false если штраф не дголжен заичитываться или он все еще присутствует
  // angleToWind - угол ветра в радианах от -Pi до Pi

  // ОПИСАНИЕ
  //   Получаем угол ветра в радианах от -Pi до Pi
  //   Нулевой угол = движение против ветра
  //   Pi, -Pi = движение по ветру.
  //   Знак угла ветра определяет какой бок "подвернут" ветром - veer вправо, back- влево.
  public bool CheckCompletion(float angleToWind, int tack, Vector3 Position, Vector3 Direction, Settings settings)
  {
   angleToWind = MathHelper.WrapAngle(angleToWind);

   if (tack == 0)
   {
    // штраф должен считаться отработанным только в случае галса- неопределенного- ущерба выдерживания штрафа
    return false;
   }

   if (tack != currentTack)
   {
    // Turn direction follows from which tack the boat leaves and flips when the turn passes
    // downwind.
    bool clockwise = currentTack < 0;

    // если выходим на сонаправленный с ветром курс - поворттеримся на другую сторону 
    bool bowTack = Math.Abs(angleToWind) < Math.PI / 2;

    if (!bowTack)
     clockwise = !clockwise;

    Vector3 toCenter = new Vector3(Direction.Y, -Direction.X, 0); // перпендикулярно вектору в ветер
    if (!clockwise)
     toCenter = -toCenter;

    VesselModelDeclaration vmd = World.VesselModelDeclaration;

    // Turn centre lies one circulation radius to the side, so two manoeuvres around the same
    // centre mean a full circle.
    Vector3 center = Position + toCenter * (float)vmd.CirculationRadius;

    Turn turn = new Turn(clockwise, bowTack, center);

    if (lastTurn != null)
    {
     float dist = (turn.Position - lastTurn.Position).Length();
     // Completion needs one tack and one gybe in the same direction whose centres are within
     // CirculationRadius × CheckPenaltyRadiusFactor.
     if (lastTurn.Clockwise == turn.Clockwise
      && lastTurn.BowTack == !turn.BowTack
        && dist < (float)vmd.CirculationRadius * settings.CheckPenaltyRadiusFactor)
     {
      return true;
     }
    }

    lastTurn = turn;
   }

   currentTack = tack;
   return false;
  }
 }
}
