/*
 * Plain mark description holding primary and secondary points as separate X/Y floats, plus a zone
 * radius and byte-coded role and type.
 */
namespace JalroTo
{
 using Microsoft.Xna.Framework;
 using System;
 
 public class MarkInfo
 {
  public string Name;
  public float PositionX;
  public float PositionY;
  public float SecondaryPositionX;
  public float SecondaryPositionY;
  public byte RuleRole;
  public byte Type;
  public float ZoneRadius;
  public bool LeftDistanceMark;
 }
}
