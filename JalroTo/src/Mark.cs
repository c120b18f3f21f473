using System;
using Microsoft.Xna.Framework;

namespace JalroTo
{
    /// <summary>
    /// A course mark: a single buoy or a two-buoy gate (start, finish or a gate to pass through).
    /// </summary>
    /// <remarks>
    /// The mark is passed by crossing the line from Position toward PositionSecondary in one
    /// direction: with LeftDistanceMark, from its right-hand side (seen from Position) to its
    /// left-hand side, i.e. keeping Position to port. A gate's line is its two buoys; a single
    /// buoy's line is the ray from the buoy toward PositionSecondary, so the boat must go around
    /// the buoy on the side it is rounded.
    /// </remarks>
    public class Mark
    {
        public enum enType { singleMark, GATE }

        public enum enRuleRole { NORMAL = 0, START, FINISH }

        public enType Type;
        /// <summary>Rounded (gate: crossed) keeping Position to port.</summary>
        public bool LeftDistanceMark;
        public string Name;
        public Vector3 Position;
        /// <summary>A gate's second buoy; for a single buoy, a point on its rounding ray.</summary>
        public Vector3 PositionSecondary;
        public float ZoneRadius;
        public enRuleRole RuleRole;

        public Mark(enType type, bool leftDistanceMark, string name, Vector3 position, Vector3 positionSecondary, float zoneRadius, enRuleRole role = enRuleRole.NORMAL)
        {
            Type = type;
            LeftDistanceMark = leftDistanceMark;
            Name = name;
            Position = position;
            PositionSecondary = positionSecondary;
            ZoneRadius = zoneRadius;
            RuleRole = role;
        }

        /// <summary>
        /// Single buoy whose rounding ray points angleDeg clockwise from +Y (the wind's eye): 45 or
        /// -45 for the upper marks, 180 for a lower mark.
        /// </summary>
        public Mark(bool leftDistanceMark, string name, Vector3 position, float angleDeg, float zoneRadius)
            : this(enType.singleMark, leftDistanceMark, name, position,
                  position + new Vector3((float)Math.Sin(MathHelper.ToRadians(angleDeg)), (float)Math.Cos(MathHelper.ToRadians(angleDeg)), 0) * Math.Max(zoneRadius, 1),
                  zoneRadius)
        {
        }

        /// <summary>Name with the rounding side of a single buoy.</summary>
        public string Description
        {
            get
            {
                if (Type == enType.GATE)
                    return Name;
                return Name + (LeftDistanceMark ? " (port)" : " (starboard)");
            }
        }

        /// <summary>Reached sailing downwind: a buoy rounded from above, or a gate other than the start.</summary>
        public bool IsLowerMark
        {
            get
            {
                if (Type == enType.GATE)
                    return RuleRole != enRuleRole.START;
                return PositionSecondary.Y < Position.Y;
            }
        }

        /// <summary>A buoy reached sailing upwind.</summary>
        public bool IsUpperMark
        {
            get { return Type == enType.singleMark && !IsLowerMark; }
        }

        /// <summary>Buoy of a mark-zone number: 2 is a gate's second buoy, else the first.</summary>
        public Vector3 GetMarkPosition(int zone)
        {
            return zone == 2 ? PositionSecondary : Position;
        }

        /// <summary>Whether the buoy of that zone is left to port; a gate's second buoy is the mirror.</summary>
        public bool GetMarkLeft(int zone)
        {
            if (Type == enType.GATE && zone == 2)
                return !LeftDistanceMark;
            return LeftDistanceMark;
        }

        /// <summary>
        /// Point to steer at from 'from'. A gate: just across its line (either way, so a boat over it
        /// comes back), abreast of the boat but clear of the buoys. A buoy: first a
        /// point abeam of it on the passing side, then, once level with that, a point past its ray.
        /// </summary>
        public Vector3 GetAutopilotTarget(Vector3 from)
        {
            Vector3 line = PositionSecondary - Position;
            float length = line.Length();
            line /= length;
            Vector3 across = new Vector3(-line.Y, line.X, 0) * (LeftDistanceMark ? 1 : -1);

            if (Type == enType.GATE)
            {
                // Cross only between the buoys; from outside, first come abreast of the gap on this side.
                float margin = Math.Min(length / 4, 15);
                float along = Vector3.Dot(from - Position, line);
                float side = Side(from) < 0 ? -1 : 1;
                bool abreast = along > margin / 2 && along < length - margin / 2;
                return Position + line * MathHelper.Clamp(along, margin, length - margin) + across * 10 * (abreast ? -side : side);
            }

            float offset = Math.Max(ZoneRadius / 2, 5);
            Vector3 abeam = Position - across * offset * 1.5f + line * offset;
            if (Vector3.Dot(from - Position, line) < Vector3.Dot(abeam - Position, line) * 0.9f)
                return abeam;
            return Position + line * offset + across * offset / 2;
        }

        /// <summary>
        /// The vessel's bow is on the side the line is crossed from (for the start line: the
        /// pre-start side).
        /// </summary>
        public bool IsBelowMark(World world, Matrix vesselPos)
        {
            return Side(Vector3.Transform(World.VesselModelDeclaration.HullBow, vesselPos)) < 0;
        }

        /// <summary>
        /// True once, on the step the vessel's bow crosses the mark's line the right way; the
        /// side it was on is kept in its race state (MarkSide, reset after each validation).
        /// </summary>
        public bool CheckValidate(World world, Vessel vessel)
        {
            Vector3 bowLocal = World.VesselModelDeclaration.HullBow;
            Vector3 bow = Vector3.Transform(bowLocal, vessel.Position);
            float side = Side(bow);
            int previous = vessel.RaceState.MarkSide;
            vessel.RaceState.MarkSide = side < 0 ? -1 : 1;
            if (previous != -1 || side < 0)
                return false;

            // Where the bow's path crossed the line, as a fraction t along the mark's line.
            Vector3 prevBow = Vector3.Transform(bowLocal, vessel.PositionPrevious);
            float prevSide = Side(prevBow);
            Vector3 at = bow;
            if (prevSide < 0)
                at = prevBow + (bow - prevBow) * (prevSide / (prevSide - side));
            Vector3 line = PositionSecondary - Position;
            float t = Vector3.Dot(at - Position, line) / line.LengthSquared();
            if (Type == enType.GATE)
                return t >= 0 && t <= 1;
            return t >= 0;
        }

        /// <summary>
        /// InsideMarkZone = 1 within ZoneRadius of the first buoy, 2 of a gate's second buoy, else 0.
        /// </summary>
        public void UpdateMarkZoneInside(World world, Matrix vesselPos, VesselRaceState rs)
        {
            Vector3 p = vesselPos.Translation;
            if ((p - Position).Length() < ZoneRadius)
                rs.InsideMarkZone = 1;
            else if (Type == enType.GATE && (p - PositionSecondary).Length() < ZoneRadius)
                rs.InsideMarkZone = 2;
            else
                rs.InsideMarkZone = 0;
        }

        /// <summary>
        /// Course (radians, clockwise from +Y) from the stern that passes the buoy one hull length
        /// off on its rounding side, turned a further biasRad away from it.
        /// </summary>
        public float GetProperCourse(Vector3 stern, double hullLength, float biasRad)
        {
            Vector3 d = Position - stern;
            float dist = d.Length();
            float bearing = (float)Math.Atan2(d.X, d.Y);
            float offset = dist > hullLength ? (float)Math.Asin(hullLength / dist) : MathHelper.PiOver2;
            float sign = LeftDistanceMark ? 1 : -1;
            return MathHelper.WrapAngle(bearing + sign * (offset + biasRad));
        }

        /// <summary>Metres to the buoy, or to a gate's line.</summary>
        public double DistanceToMark(Vector3 p)
        {
            if (Type == enType.GATE)
                return (Utils.SegmentClosestPoint2d(Position, PositionSecondary, p) - new Vector3(p.X, p.Y, 0)).Length();
            return (p - Position).Length();
        }

        /// <summary>Cross product of the mark's line with p: negative on the side it is crossed from.</summary>
        private float Side(Vector3 p)
        {
            Vector3 line = PositionSecondary - Position;
            float cross = line.X * (p.Y - Position.Y) - line.Y * (p.X - Position.X);
            return LeftDistanceMark ? cross : -cross;
        }
    }
}
