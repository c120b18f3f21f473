/*
 * Runs a boat race's rules over a shared World, one step per Update call. Each step reports queued
 * vessel-to-vessel rule changes to an optional EventsLog. While the race is prestarted or started,
 * each step then refreshes every racing vessel's penalties and mark progress, records when each
 * vessel gained right of way over each other vessel, and penalises hull contacts. The static
 * methods judge one ordered pair of vessels by testing rules in a fixed priority and report which
 * vessel holds right of way and which rule decided it. Penalties, mark progress and results are
 * all written into each vessel's RaceState.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Microsoft.Xna.Framework;

namespace JalroTo
{
    public class Race
    {
        /// <summary>
        /// Set-only. Setting it to null turns off every report, because each call site checks
        /// raceEvents for null before using it.
        /// </summary>
        public EventsLog EventsLog
        {
            set { raceEvents = value; }
        }

        /// <summary>
        /// Keeps references to the shared world and wind grid. raceMaxDuration is handed to
        /// World.StartRace once the start time is reached. The log may be null here and supplied
        /// later through EventsLog.
        /// </summary>
        public Race(World world, WindGrid wind, float raceMaxDuration, float raceResultsDuration, EventsLog raceEvents = null)
        {
            this.world = world;
            this.wind = wind;
            this.raceMaxDuration = raceMaxDuration;
            this.raceResultsDuration = raceResultsDuration;

            this.raceEvents = raceEvents;
        }

        /// <summary>
        /// Call once per simulation tick. The start, penalty deadlines, results and the end are all
        /// decided from world.WorldTime at the moment of the call.
        /// </summary>
        public void Update()
        {
            // Rule-state changes are reported before any other step, with SetupPriority sent as 1
            // or 0. Nothing is reported when no log is set.
            foreach (World.ChangeVesselToVesselState state in world.ChangeVesselToVesselStates)
            {
                if (raceEvents != null)
                    raceEvents.RuleStateChanged(state.VesselId, state.OponentId, state.Rule, state.SetupPriority ? 1 : 0);
            }

            switch (world.RaceState)
            {
                case RaceState.Prestarted:
                    {
                        // The order matters. Penalty completion and mark progress are updated
                        // first, which sets LastTimePenaltyCompletion, NextMark and the mark
                        // zones. The right-of-way timing and the collision judgement that follow
                        // read those values.
                        UpdateVesselsRaceState();
                        UpdateTimeBecameROW();
                        CheckVesselsCollisions();

                        // The race is started with the scheduled StartTime, not the current time.
                        // A tick that overshoots the start therefore does not shift the reference
                        // from which result times are measured.
                        if (world.WorldTime >= world.StartTime)
                        {
                            world.StartRace(world.StartTime, raceMaxDuration);
                            if (raceEvents != null)
                                raceEvents.RaceStarted(world.StartTime, raceMaxDuration);
                        }
                    }
                    break;

                case RaceState.Started:
                    {
                        UpdateVesselsRaceState();
                        UpdateTimeBecameROW();
                        CheckVesselsCollisions();
                        // The end is checked after mark validation. Finishes validated in this
                        // same tick are already in the results before the remaining racers are
                        // given DNF.
                        CheckEndRace();
                    }
                    break;

                case RaceState.Ended:
                    break;
            }
        }

        /// <summary>
        /// The race ends in one of two ways. At or past EndTime, every vessel still racing gets DNF
        /// at EndTime. Otherwise the race ends at the current time once no vessel is in the race.
        /// All() is true on an empty set, so a world with no vessels ends on the first started
        /// tick.
        /// </summary>
        private void CheckEndRace()
        {
            double? endRaceTime = null;

            if (world.WorldTime >= world.EndTime)
            {
                endRaceTime = world.EndTime;

                // DNF places are handed out one at a time from the bottom of the table. With 8
                // vessels and none yet out, the first gets place 8 and the next gets place 7 (see
                // AddToResultTable).
                foreach (var vp in world.GetVessels().Where(vp => vp.Value.RaceState.IsInRace))
                    AddToResultTable(vp.Value, EndRaceReason.DNF, endRaceTime.Value);

                world.EndRace(endRaceTime.Value);
                
                if (raceEvents != null)
                    raceEvents.RaceEnded(endRaceTime.Value);

                return;
            }

            if (world.GetVessels().All(v => !v.Value.RaceState.IsInRace))
            {
                endRaceTime = world.WorldTime;
                world.EndRace(endRaceTime.Value);

                if (raceEvents != null)
                    raceEvents.RaceEnded(endRaceTime.Value);

                return;
            }
        }

        public void UserAbandonRace(Vessel vessel)
        {
            // RemoveVessel takes a boat out only while waiting for racers; once prestarted it stays
            // in the world, so its result below takes the last free place.
            world.RemoveVessel(vessel.Id);

            // A vessel that leaves before the start gets DNS, and one that leaves after the start
            // gets DNF; once the race has ended nothing is recorded. The time used is the current
            // world time. Result times are measured from StartTime, so a DNS gets a negative
            // EndRaceTime.
            switch (world.RaceState)
            {
                case RaceState.Prestarted:
                    if (vessel.IsInRace)
                        AddToResultTable(vessel, EndRaceReason.DNS, world.WorldTime);
                    break;
                case RaceState.Started:
                    if (vessel.IsInRace)
                        AddToResultTable(vessel, EndRaceReason.DNF, world.WorldTime);
                    break;
            }
        }

        #region Static

        /// <summary>
        /// MASTER means the first vessel of the pair holds right of way, SLAVE means the second
        /// does, and UNDEFINED means no rule gave it to either. CheckVesselsCollisions penalises
        /// the SLAVE side of a contact.
        /// </summary>
        public enum enMatchResult { UNDEFINED, MASTER, SLAVE };

        /// <summary>
        /// Rule 12 is decided from IsClearAstern tested in both directions. If exactly one vessel
        /// is clear astern of the other, that vessel gives way, so the first argument is SLAVE when
        /// it is the one astern. If both or neither are clear astern, the result is UNDEFINED and
        /// rule and the flags are left untouched. On a decision check15 is cleared and check16 is
        /// left as it was.
        /// </summary>
        public static enMatchResult CheckRule12(Vessel vessel, Vessel oponent, World world, ref string rule, ref bool check15, ref bool check16)
        {
            bool clearAstern = IsClearAstern(vessel, oponent);
            bool isOposClearAstern = IsClearAstern(oponent, vessel);

            if (clearAstern == isOposClearAstern)
                return enMatchResult.UNDEFINED;
            
            rule = "12";
            check15 = false;

            if (clearAstern)
                return enMatchResult.SLAVE;

            if (isOposClearAstern)
                return enMatchResult.MASTER;

            return enMatchResult.UNDEFINED;
        }

        /// <summary>
        /// Takes the raw result and names myVessel as the vessel holding right of way and oponRacer
        /// as the one keeping clear. The rule 15 and rule 16.1 overrides may then hand right of way
        /// to the other side. Every option flag here is read from the first vessel's Settings only.
        /// </summary>
        public static enMatchResult MatchVessels(Vessel vessel, Vessel oponent, World world, ref string rule)
        {
            bool check15 = true;
            bool check16 = true;

            var matchResult = MatchVesselsRaw(vessel, oponent, world, ref rule, ref check15, ref check16);

            // With no right-of-way holder there is nothing for rules 15 or 16 to reverse, so both
            // checks are switched off.
            if (matchResult == enMatchResult.UNDEFINED)
                check15 = check16 = false;

            var myVessel = vessel;
            var oponRacer = oponent;
            if (matchResult == enMatchResult.SLAVE)
            {
                myVessel = oponent;
                oponRacer = vessel;
            }

            // Rule 15 reverses the result when the right-of-way vessel changed tack within its
            // RaceRule15timeout. The give-way vessel must meet three conditions: it has not
            // exceeded its course-change limit (when rule 16 is on), its Tack is not 0, and it has
            // not itself tacked within its window. IsRule15 is false unless that vessel's
            // RaceRule15OnlyFor10 is set, so this branch needs that flag on the right-of-way
            // vessel.
            if (check15 && vessel.Settings.RaceRule15)
            {
                bool RuleChangeOfMind = check16 && vessel.Settings.RaceRule16 && IsExeededCourseChangingLimit(oponRacer, world);
                bool RuleTackChangeOfMind = oponRacer.Tack == 0;
                bool Expl_RuleChangeOfMind = IsRule15(oponRacer, world);

                bool Rule_10_BecameROW = IsRule15(myVessel, world);

                if (Rule_10_BecameROW && !RuleChangeOfMind && !RuleTackChangeOfMind && !Expl_RuleChangeOfMind)
                {
                    rule = "15";
                    // MASTER and SLAVE swap here. UNDEFINED cannot reach this line, because
                    // check15 was cleared for it above.
                    return (matchResult == enMatchResult.MASTER) ? enMatchResult.SLAVE : enMatchResult.MASTER;
                }
            }

            // Rule 16.1: a right-of-way vessel that turned past RaceRule16angleLimit loses right
            // of way. It keeps it only when the give-way vessel also exceeded its limit and
            // RaceRule16checkSlave is on. Example: limit 20°, right-of-way vessel CourseChanging
            // 0.5 rad (28.6°), give-way vessel 0.1 rad; the result is reversed with rule 16.1.
            if (check16 && vessel.Settings.RaceRule16 && IsExeededCourseChangingLimit(myVessel, world))
            {
                if (!IsExeededCourseChangingLimit(oponRacer, world) || !vessel.Settings.RaceRule16checkSlave)
                {
                    rule = "16.1";
                    return (matchResult == enMatchResult.MASTER) ? enMatchResult.SLAVE : enMatchResult.MASTER;
                }
            }

            return matchResult;
        }

        /// <summary>
        /// Rules are tried in priority order: 22.2, 22.1, 98, 22.3, 18.2b, 18.2a, then 13, then
        /// 17/17e/11 or 12 on the same tack, and 12 then 10 on opposite tacks. The first rule that
        /// decides sets rule and returns. check15 and check16 tell MatchVessels whether its
        /// overrides may touch this result, and most of the early rules clear both.
        /// </summary>
        public static enMatchResult MatchVesselsRaw(Vessel vessel, Vessel oponent, World world, ref string rule, ref bool check15, ref bool check16)
        {
            // A vessel still inside the 22.2 window after completing a penalty gives way. The
            // first vessel is tested first, so when both are in their windows the first argument
            // is SLAVE.
            if (IsRule222(vessel, world))
            {
                rule = "22.2";
                check15 = check16 = false;
                return enMatchResult.SLAVE;
            }
            if (IsRule222(oponent, world))
            {
                rule = "22.2";
                check15 = check16 = false;
                return enMatchResult.MASTER;
            }

            // Only a difference matters. The vessel that false-started gives way; if both or
            // neither did, judging continues with the next rules.
            bool IsFalseStarts = IsFalseStart(vessel, world);
            bool IsOposFalseStarts = IsFalseStart(oponent, world);
            if (IsFalseStarts != IsOposFalseStarts)
            {
                rule = "22.1";
                check15 = check16 = false;
                return (IsOposFalseStarts) ? enMatchResult.MASTER : enMatchResult.SLAVE;
            }

            // Rule 98 ranks the pair by course progress: the vessel with the higher NextMark holds
            // right of way. Two cases are excluded: both vessels are still at NextMark 1 or below,
            // or the lagging vessel is inside the zone of its next mark. Example: NextMark 3
            // against 2 with the lagging vessel's InsideMarkZone 0 gives the first vessel MASTER.
            // A gap of more than one mark forces markZone to 0, so 4 against 2 is always decided
            // by rule 98.
            if (vessel.Settings.RaceRule98)
            {
                int nextMarkDif = vessel.RaceState.NextMark - oponent.RaceState.NextMark;

                if (nextMarkDif != 0)
                {
                    bool IsStartArea = Math.Max(vessel.RaceState.NextMark, oponent.RaceState.NextMark) <= 1;

                    int markZone = (nextMarkDif > 0) ? oponent.RaceState.InsideMarkZone : vessel.RaceState.InsideMarkZone;

                    if (Math.Abs(nextMarkDif) > 1)
                        markZone = 0;

                    if (!IsStartArea && markZone == 0)
                    {
                        rule = "98";
                        check15 = check16 = false;
                        return vessel.RaceState.NextMark > oponent.RaceState.NextMark ? enMatchResult.MASTER : enMatchResult.SLAVE;
                    }
                }
            }

            // If either vessel has negative velocity, the lower velocity gives way. Example: -0.5
            // against 2 makes the first vessel SLAVE. When both velocities are equal and negative,
            // the comparison is false and the first vessel gets MASTER.
            if (Math.Min(vessel.Velocity, oponent.Velocity) < 0)
            {
                rule = "22.3";
                check15 = check16 = false;
                return (vessel.Velocity < oponent.Velocity) ? enMatchResult.SLAVE : enMatchResult.MASTER;
            }

            Mark mark;
            int markZone1;

            // Rule 18.2 needs IsRule182_apply to find a shared mark and zone, and a null world
            // skips it. With RaceRule182HaveToMoveAround off, both vessels count as going round
            // the mark.
            if (world != null && IsRule182_apply(vessel, oponent, world, out mark, out markZone1))
            {
                bool vesselMoveAroundMark = true;
                bool oponentMoveAroundMark = true;

                if (vessel.Settings.RaceRule182HaveToMoveAround)
                {
                    vesselMoveAroundMark = vessel.IsMoveAroundMark(mark, markZone1);
                    oponentMoveAroundMark = oponent.IsMoveAroundMark(mark, markZone1);
                }

                // 18.2b applies when exactly one vessel has rule 18 priority over the other
                // according to its RaceState. That vessel holds right of way if it is going round
                // the mark. check16 stays on only while it is not rotating around the mark, so a
                // turn made during rotation is not judged under 16.1.
                if (vessel.Settings.RaceRule182b)
                {
                    bool IsPriorityRule18 = vessel.RaceState.IsRule18priority(oponent.Id);
                    bool IsPriorityRule18_oponent = oponent.RaceState.IsRule18priority(vessel.Id);

                    if (IsPriorityRule18_oponent != IsPriorityRule18)
                    {
                        if (IsPriorityRule18_oponent)
                        {
                            if (oponentMoveAroundMark)
                            {
                                rule = "18.2b";
                                check15 = false;
                                check16 = !oponent.IsRotateAroundMark(mark, markZone1);
                                return enMatchResult.SLAVE;
                            }
                        }
                        if (IsPriorityRule18)
                        {
                            if (vesselMoveAroundMark)
                            {
                                rule = "18.2b";
                                check15 = false;
                                check16 = !vessel.IsRotateAroundMark(mark, markZone1);
                                return enMatchResult.MASTER;
                            }
                        }
                    }
                }

                // 18.2a covers overlapped vessels: the vessel IsInside says is inside gets right
                // of way if it is going round the mark. If that vessel is not going round, judging
                // falls through with rule set to 18.2a and both flags cleared. Later rules may
                // overwrite rule, and if none decides, 18.2a remains beside an UNDEFINED result.
                if (vessel.Settings.RaceRule182a && IsOverlapped(vessel, oponent))
                {
                    rule = "18.2a";
                    check15 = check16 = false;

                    if (IsInside(vessel, oponent, mark, markZone1))
                    {
                        if (vesselMoveAroundMark)
                        {
                            check16 = !vessel.IsRotateAroundMark(mark, markZone1);
                            return enMatchResult.MASTER;
                        }
                    }
                    else
                    {
                        if (oponentMoveAroundMark)
                        {
                            check16 = !oponent.IsRotateAroundMark(mark, markZone1);
                            return enMatchResult.SLAVE;
                        }
                    }
                }
            }

            // Rule 13: a vessel at Tack 0 gives way to one on a tack. When both are at Tack 0 the
            // result is UNDEFINED and rule keeps whatever an earlier step wrote.
            if (vessel.Tack == 0 || oponent.Tack == 0)
            {
                if (vessel.Tack == oponent.Tack)
                    return enMatchResult.UNDEFINED;

                rule = "13";
                return (vessel.Tack == 0) ? enMatchResult.SLAVE : enMatchResult.MASTER;
            }

            // On the same tack, overlapped vessels are judged by 17, 17e and finally 11. Vessels
            // that are not overlapped are judged by rule 12 alone.
            if (vessel.Tack == oponent.Tack)
            {
                if (IsOverlapped(vessel, oponent))
                {
                    // Rule 17 applies only after the start. A leeward vessel for which
                    // IsRule17apply holds loses right of way while it sails above its proper
                    // course; otherwise the opponent is tested the same way. When neither case
                    // returns, the "17" written to rule is overwritten with "11" below.
                    if (world != null && vessel.Settings.RaceRule17 && world.RaceState == RaceState.Started)
                    {
                        bool isRule17applyMy = IsRule17apply(vessel, oponent, world);
                        bool isRule17applyOpos = IsRule17apply(oponent, vessel, world);
                        
                        rule = "17";
                        bool IsLeewardMy = IsLeeward(vessel, oponent);
                        if (IsLeewardMy)
                        {
                            if (isRule17applyMy && IsAboveProperCourse(vessel, world))
                                return enMatchResult.SLAVE;
                        }
                        else
                        {
                            if (isRule17applyOpos && IsAboveProperCourse(oponent, world))
                                return enMatchResult.MASTER;
                        }
                    }
                    
                    // Rule 17e applies when both vessels head for the same lower mark and exactly
                    // one of them is above its proper course. That vessel gives way.
                    if (vessel.Settings.RaceRule17e && vessel.RaceState.NextMark == oponent.RaceState.NextMark)
                    {
                        var currentMark = world.GetMark(vessel.RaceState.NextMark);

                        if (currentMark != null && currentMark.IsLowerMark)
                        {
                            var IsAboveCourse = IsAboveProperCourse(vessel, world);
                            var oposIsAboveCourse = IsAboveProperCourse(oponent, world);

                            if (IsAboveCourse != oposIsAboveCourse)
                            {
                                rule = "17e";
                                return (oposIsAboveCourse) ? enMatchResult.MASTER : enMatchResult.SLAVE;
                            }
                        }
                    }

                    // Default for overlapped vessels on the same tack: the leeward vessel holds
                    // right of way.
                    rule = "11";
                    return IsLeeward(vessel, oponent) ? enMatchResult.MASTER : enMatchResult.SLAVE;
                }
                return CheckRule12(vessel, oponent, world, ref rule, ref check15, ref check16);
            }
            
            // On opposite tacks, clear astern (rule 12) decides first. Otherwise rule 10 gives
            // right of way to the vessel with negative Tack.
            var myResult = CheckRule12(vessel, oponent, world, ref rule, ref check15, ref check16);
            if (myResult != enMatchResult.UNDEFINED)
                return myResult;

            rule = "10";
            return (vessel.Tack < 0) ? enMatchResult.MASTER : enMatchResult.SLAVE;
        }

        /// <summary>
        /// Gated by the first vessel's RaceRule17 flag, then answered by that vessel's RaceState
        /// record for the opponent's id.
        /// </summary>
        public static bool IsRule17apply(Vessel vessel, Vessel oponent, World world)
        {
            if (!vessel.Settings.RaceRule17)
                return false;

            return vessel.RaceState.IsRule17apply(oponent.Id);
        }

        /// <summary>
        /// Finds the mark the less-advanced vessel is heading for; with no such mark the answer is
        /// false. If the next marks differ, they must be adjacent and that mark must be an upper
        /// mark, and the zone comes from the vessel still heading for it, which must be nonzero. If
        /// the next marks match, opposite tacks at an upper mark are excluded unless both vessels
        /// sail downwind, and at least one vessel must be in a zone.
        /// </summary>
        public static bool IsRule182_apply(Vessel vessel, Vessel oponent, World world, out Mark mark, out int markZone)
        {
            mark = null;
            markZone = 0;
            int minNextMark = Math.Min(vessel.RaceState.NextMark, oponent.RaceState.NextMark);
            mark = world.GetMark(minNextMark);
            if (mark == null)
                return false;
            
            switch (vessel.RaceState.NextMark.CompareTo(oponent.RaceState.NextMark))
            {
                case -1: //<
                case 1: //>
                    if (Math.Abs(vessel.RaceState.NextMark - oponent.RaceState.NextMark) != 1)
                        return false;

                    if (!mark.IsUpperMark)
                        return false;

                    if (vessel.RaceState.NextMark == minNextMark)
                        markZone = vessel.RaceState.InsideMarkZone;

                    if (oponent.RaceState.NextMark == minNextMark)
                        markZone = oponent.RaceState.InsideMarkZone;

                    if (markZone == 0)
                        return false;

                    return true;

                case 0: //=
                    bool bothDownwind = vessel.DownwindCourse && oponent.DownwindCourse;
                    if (mark.IsUpperMark && !bothDownwind && vessel.Tack != oponent.Tack)
                        return false;

                    if (vessel.RaceState.InsideMarkZone == 0 && oponent.RaceState.InsideMarkZone == 0)
                        return false;

                    // When both vessels are in zones, the zones must match. Example: zones 0 and 2
                    // give markZone 2 and true; zones 1 and 2 give false.
                    markZone = Math.Max(vessel.RaceState.InsideMarkZone, oponent.RaceState.InsideMarkZone);
                    if (vessel.RaceState.InsideMarkZone == 0 || oponent.RaceState.InsideMarkZone == 0)
                        return true;

                    if (vessel.RaceState.InsideMarkZone != oponent.RaceState.InsideMarkZone)
                        return false;
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Builds a negative copy of the course, by subtracting 2π when it is not already negative,
        /// and a positive copy, by adding 2π when it is not already positive. The course counts as
        /// above when the negative copy exceeds ProperCourseInterval.X or the positive copy is
        /// below its Y. Example with X = -1, Y = 1: course 0.5 gives copies -5.78 and 0.5, and 0.5
        /// &lt; 1 is above. Course 3.0 gives -3.28 and 3.0, which is neither.
        /// </summary>
        public static bool IsAboveProperCourse(Vessel vessel, World world)
        {
            float courseAngle = vessel.GetCourse();

            float leftCourseAngle = courseAngle < 0 ? courseAngle : courseAngle - MathHelper.TwoPi;
            if (leftCourseAngle > vessel.ProperCourseInterval.X)
                return true; //IsAbove

            float rightCourseAngle = courseAngle > 0 ? courseAngle : courseAngle + MathHelper.TwoPi;
            if (rightCourseAngle < vessel.ProperCourseInterval.Y)
                return true; //IsAbove

            return false;
        }

        /// <summary>
        /// Returns the shortest-arc quaternion that turns the direction of from onto the direction
        /// of to; their lengths do not matter. Each input is normalised unless its squared length
        /// is within 1e-7 of 1. The first square root is reused when both squared lengths match.
        /// </summary>
        public static Quaternion makeRotate(Vector3 from, Vector3 to)
        {
            Quaternion q = new Quaternion();

            Vector3 sourceVector = from;
            Vector3 destVector = to;

            float f = from.LengthSquared();
            float s;

            if (f < 0.9999999 || f > 1.0000001)
            {
                s = (float)Math.Sqrt(f);
                sourceVector = sourceVector / s;
            }
            else
            {
                s = 1;
            }

            float f2 = to.LengthSquared();

            if (f2 < 0.9999999 || f2 > 1.0000001)
            {
                float s2;
                if (f2 > f - 0.0000001 && f2 < f + 0.0000001)
                {
                    s2 = s;
                }
                else
                {
                    s2 = (float)Math.Sqrt(f2);
                }
                destVector = destVector / s2;
            }

            // dot is 1 plus the cosine of the angle between the vectors. Near zero the vectors
            // point opposite ways and their cross product vanishes, so a perpendicular axis has to
            // be built instead.
            var dot = 1.0 + Vector3.Dot(sourceVector, destVector);

            if (dot < 0.0000001)
            {
                // For opposite vectors, the code picks a component smaller than 0.6 in magnitude
                // and builds a unit axis perpendicular to the source, with W = 0, which is a half
                // turn. Example (1,0,0) to (-1,0,0): X fails the test and Y = 0 passes, so norm is
                // 1 and q = (0,0,1,0), a half turn about Z.
                if (Math.Abs(sourceVector.X) < 0.6)
                {
                    var norm = Math.Sqrt(1.0 - sourceVector.X * sourceVector.X);
                    q.X = 0.0f;
                    q.Y = (float)(sourceVector.Z / norm);
                    q.Z = (float)(-sourceVector.Y / norm);
                    q.W = 0.0f;
                }
                else if (Math.Abs(sourceVector.Y) < 0.6)
                {
                    var norm = Math.Sqrt(1.0 - sourceVector.Y * sourceVector.Y);
                    q.X = (float)(-sourceVector.Z / norm);
                    q.Y = 0.0f;
                    q.Z = (float)(sourceVector.X / norm);
                    q.W = 0.0f;
                }
                else
                {
                    var norm = Math.Sqrt(1.0 - sourceVector.Z * sourceVector.Z);
                    q.X = (float)(sourceVector.Y / norm);
                    q.Y = (float)(-sourceVector.X / norm);
                    q.Z = 0.0f;
                    q.W = 0.0f;
                }
            }
            else
            {
                // w = sqrt((1+cos)/2) is cos(θ/2), and the cross product divided by 2w has length
                // sin(θ/2) along the rotation axis. Example (1,0,0) to (0,1,0): w = 0.7071 and v =
                // (0,0,0.7071), a quarter turn about Z.
                double w = Math.Sqrt(0.5 * dot);
                Vector3 v = Vector3.Cross(sourceVector, destVector) / (float)(2.0 * w);

                q.X = v.X;
                q.Y = v.Y;
                q.Z = v.Z;
                q.W = (float)w;
            };

            return q;
        }

        /// <summary>
        /// IEEERemainder returns a value in [-π, π], and non-positive results get 2π added, giving
        /// a range of (0, 2π]. Example: -π/2 becomes 3π/2; both 0 and exactly 2π come out as 2π,
        /// never 0.
        /// </summary>
        public static float WrapAngle2PI(float angle)
        {
            angle = (float)Math.IEEERemainder(angle, MathHelper.TwoPi);
            if (angle <= 0)
                angle += MathHelper.TwoPi;
            return angle;
        }

        /// <summary>
        /// For zone 2 the secondary mark position is used and both side values are negated, which
        /// reverses the comparison below.
        /// </summary>
        public static bool IsInside(Vessel vessel, Vessel oponent, Mark mark, int markZone)
        {
            bool parallelVectors = true;
            Vector3 markPosition = mark.Position;
            if (markZone == 2)
            {
                markPosition = mark.PositionSecondary;
                parallelVectors = false;
            }

            var myVec = vessel.GetDirection();
            var myPos = vessel.GetPosition();
            var oponVec = oponent.GetDirection();
            var oponPos = oponent.GetPosition();

            Vector3 vesselToMarkVec = Vector3.Cross(myVec, (markPosition - myPos));
            var mySinAngle = vesselToMarkVec.Length();

            Vector3 oponentToMarkVec = Vector3.Cross(oponVec, (markPosition - oponPos));
            var oponSinAngle = oponentToMarkVec.Length();

            // The Z of a×b is positive when b lies counterclockwise of a in the XY plane. These
            // two values say on which side of each vessel's heading the other vessel lies.
            var vesselToOponVec = Vector3.Cross(myVec, (oponPos - myPos));
            var vesselToOponSinAngle = vesselToOponVec.Z;
            var oponentToVesselVec = Vector3.Cross(oponVec, (myPos - oponPos));
            var oponentToVesselVecSinAngle = oponentToVesselVec.Z;

            if (parallelVectors == false)
            {
                vesselToOponSinAngle = -vesselToOponSinAngle;
                oponentToVesselVecSinAngle = -oponentToVesselVecSinAngle;
            }

            // The first vessel is inside unless its value exceeds the opponent's, so equal values
            // count as inside.
            if (vesselToOponSinAngle > oponentToVesselVecSinAngle)
                return false;

            return true;
        }

        /// <summary>
        /// Different tacks always give false, so IsWindward is then true. The side test with the
        /// larger magnitude decides: either the first vessel's view of the opponent's hull centre
        /// or the opponent's view of the first vessel. For negative Tack both signs are flipped, so
        /// one test serves both tacks.
        /// </summary>
        public static bool IsLeeward(Vessel vessel, Vessel oponent)
        {
            if (vessel.Tack != oponent.Tack)
                return false;

            // note that IsLeeward() usually means whether |vessel| is on leeward of |oponent|

            VesselModelDeclaration decl = World.VesselModelDeclaration;
            var relativeOponPosition = Vector3.Transform(decl.HullCenter, oponent.Position) - vessel.Position.Translation;
            var relativeMyPosition = Vector3.Transform(decl.HullCenter, vessel.Position) - oponent.Position.Translation;

            float sinB = Vector3.Cross(vessel.GetDirection(), relativeOponPosition).Z;
            float sinA = Vector3.Cross(oponent.GetDirection(), relativeMyPosition).Z;
            if (vessel.Tack < 0)
            {
                sinB = -sinB;
                sinA = -sinA;
            }

            if (Math.Abs(sinB) > Math.Abs(sinA))
                return (sinB > 0);

            return (sinA < 0);
        }

        /// <summary>
        /// The exact negation of IsLeeward, so vessels on opposite tacks count as windward.
        /// </summary>
        public static bool IsWindward(Vessel vessel, Vessel oponent)
        {
            return !IsLeeward(vessel, oponent);
        }

        /// <summary>
        /// Overlapped means neither vessel is clear astern of the other. Two vessels each behind
        /// the other's stern line are therefore not overlapped either.
        /// </summary>
        public static bool IsOverlapped(Vessel vessel, Vessel oponent)
        {
            bool clearAstern = IsClearAstern(vessel, oponent);
            bool isOposClearAstern = IsClearAstern(oponent, vessel);
            return !clearAstern && !isOposClearAstern;
        }

        /// <summary>
        /// True when both the first vessel's bow and its stern lie behind the line through the
        /// opponent's stern square to the opponent's heading. The opponent's bow is not used.
        /// </summary>
        public static bool IsClearAstern(Vessel vessel, Vessel oponent)
        {
            VesselModelDeclaration decl = World.VesselModelDeclaration;

            float extrapolationTime = 0.25f;
            // my position
            var myBow = Vector3.Transform(decl.HullBow, vessel.Position);
            // Each point is moved back along its own heading by Velocity × 0.25. Example: velocity
            // 4 moves the points 1 unit back.
            myBow -= (float)vessel.Velocity * extrapolationTime * vessel.GetDirection();
            var myStern = Vector3.Transform(decl.HullStern, vessel.Position);
            myStern -= (float)vessel.Velocity * extrapolationTime * vessel.GetDirection();

            // oponent position
            var opponentDir = oponent.GetDirection();
            var oponStern = Vector3.Transform(decl.HullStern, oponent.Position);
            oponStern -= (float)oponent.Velocity * extrapolationTime * oponent.GetDirection();
            var oponNormal = new Vector3(-opponentDir.Y, opponentDir.X, 0 /*z*/);

            // oponNormal is the heading turned 90°, so Cross(oponNormal, d).Z equals -(heading ·
            // d). A value above zero means d points backward relative to the opponent's heading,
            // and only the XY components count.
            bool stern = Vector3.Cross(oponNormal, myStern - oponStern).Z > 0; 
            bool bow = Vector3.Cross(oponNormal, myBow - oponStern).Z > 0;

            if (stern)
                return (bow);

            return false;
        }

        /// <summary>
        /// Checked only before and during the race, and only for a vessel that has not yet passed
        /// the start mark (NextMark ≤ 0). Without a start mark the answer is false.
        /// </summary>
        public static bool IsFalseStart(Vessel vessel, World world)
        {
            if (world.RaceState == RaceState.Prestarted || world.RaceState == RaceState.Started)
            {
                if (vessel.RaceState.NextMark <= 0)
                {
                    Mark startMark = world.GetMark(0);
                    if (startMark != null)
                        return !startMark.IsBelowMark(world, vessel.Position);
                }
            }

            return false;
        }

        #endregion

        #region privates

        /// <summary>
        /// Only racing vessels are processed. For each one, penalty deadlines and penalty
        /// completion are handled first, then contact with marks, then validation of the next mark.
        /// </summary>
        private void UpdateVesselsRaceState()
        {
            VesselModelDeclaration decl = World.VesselModelDeclaration;

            foreach (var vp in world.GetVessels())
            {
                var racer = vp.Value;

                if (!racer.IsInRace)
                    continue;

                if (racer.RaceState.IsPenalted)
                {
                    // Once the newest penalty's CompleteTime has passed, another rule 99 penalty
                    // is added. If two or more penalties were already outstanding, the vessel is
                    // also disqualified and placed through AddToResultTable.
                    double lastPenaltyEndTime = racer.RaceState.Penalties.Last().CompleteTime;
                    if (lastPenaltyEndTime < world.WorldTime)
                    {
                        if (racer.RaceState.Penalties.Count >= 2)
                        {
                            AssignVesselPenalty(racer, null, "99");
                            if (raceEvents != null)
                                raceEvents.RacerDisqualified(world.WorldTime, racer.Id);
                            AddToResultTable(racer, EndRaceReason.DSQ, world.WorldTime);
                        }
                        else
                        {
                            AssignVesselPenalty(racer, null, "99");
                        }
                    }

                    // Only the oldest penalty can be worked off, and at most one per tick, so
                    // penalties are cleared in the order they were imposed.
                    Penalty firstPenalty = racer.RaceState.Penalties.First();
                    if (firstPenalty.CheckCompletion((float)racer.AngleToWind, racer.Tack, racer.Position.Translation, racer.GetDirection(), racer.Settings))
                    {
                        // This time opens the IsRule222 window, during which the vessel gives way
                        // to every other vessel.
                        racer.LastTimePenaltyCompletion = world.WorldTime;
                        racer.RaceState.Penalties.RemoveAt(0);

                        if (raceEvents != null)
                            raceEvents.PenaltyRescinded(world.WorldTime, racer.Id, firstPenalty.Rule);

                        // After clearing a penalty, a hull still touching a non-penalised racing
                        // vessel earns a fresh 22.2 penalty for each such vessel.
                        foreach (var ve in world.Vessels)
                        {
                            var oponent = ve.Value;
                            if (!oponent.IsInRace)
                                continue;
                            if (object.ReferenceEquals(racer, oponent) == true)
                                continue;
                            if (oponent.RaceState.IsPenalted)
                                continue;

                            bool hasCollision = Utils.PolylinePolylineIntersection2d(decl.HullBound, racer.Position, decl.HullBound, oponent.Position);
                            if (hasCollision)
                                AssignVesselPenalty(racer, null, "22.2");
                        }
                    }
                }

                #region MarkValidation

                // Marks that GetVisibleMarks returns for the current NextMark act as obstacles,
                // including the second position of a gate. Touching one stops the vessel and
                // imposes rule 31 unless it is already penalised. Touching the mark that is next,
                // with role NORMAL, also counts as passing it. RaceState.Reset runs after every
                // touch.
                Mark mark = null;
                foreach (var vm in world.GetVisibleMarks(racer.RaceState.NextMark))
                {
                    var markId = vm.Key;
                    mark = vm.Value;

                    bool hasCollision = Utils.PolylinePolylineIntersection2d(decl.HullBound, racer.Position, World.MarkBound, Matrix.CreateTranslation(mark.Position));
                    if (hasCollision == false && mark.Type == Mark.enType.GATE)
                        hasCollision = Utils.PolylinePolylineIntersection2d(decl.HullBound, racer.Position, World.MarkBound, Matrix.CreateTranslation(mark.PositionSecondary));

                    if (!hasCollision)
                        continue;

                    racer.StopVessel();
                    if (!racer.RaceState.IsPenalted)
                        AssignVesselPenalty(racer, null, "31");

                    if (markId == racer.RaceState.NextMark && mark.RuleRole == Mark.enRuleRole.NORMAL)
                    {
                        if (raceEvents != null)
                            raceEvents.MarkValidated(world.WorldTime, racer.Id, racer.RaceState.NextMark);
                        racer.RaceState.NextMark++;
                    }
                    racer.RaceState.Reset();
                }


                // Normal mark validation happens only after the start. A penalised vessel cannot
                // validate a FINISH mark. Validating a FINISH mark writes the result, and
                // validating any mark advances NextMark and resets RaceState.
                mark = world.GetMark(racer.RaceState.NextMark);

                if (mark != null && world.RaceState == RaceState.Started)
                {
                    bool canValidate = true;
                    if (racer.RaceState.IsPenalted && mark.RuleRole == Mark.enRuleRole.FINISH)
                    {
                        racer.RaceState.MarkSide = 0; // Auto penalty
                        canValidate = false;
                    }
                    
                    if (canValidate && mark.CheckValidate(world, racer))
                    {
                        if (mark.RuleRole != Mark.enRuleRole.START)
                        {
                            if (mark.RuleRole == Mark.enRuleRole.FINISH)
                                AddToResultTable(racer, EndRaceReason.FINISH, world.WorldTime);
                        }

                        if (raceEvents != null)
                            raceEvents.MarkValidated(world.WorldTime, racer.Id, racer.RaceState.NextMark);
                        racer.RaceState.NextMark++;
                        racer.RaceState.Reset();
                    }
                }

                #endregion
            }
        }

        /// <summary>
        /// Tests each unordered pair of racing vessels once, because j starts at i + 1. The hull
        /// bounds are taken at their current positions.
        /// </summary>
        private void CheckVesselsCollisions()
        {
            VesselModelDeclaration decl = World.VesselModelDeclaration;

            var vesselAndIndexes = world.GetVessels().ToArray();
            for (int i = 0; i < vesselAndIndexes.Length; i++)
            {
                var myVessel = vesselAndIndexes[i].Value;

                if (!myVessel.IsInRace)
                    continue;

                for (int j = i + 1; j < vesselAndIndexes.Length; j++)
                {
                    var oponentVessel = vesselAndIndexes[j].Value;

                    if (!oponentVessel.IsInRace)
                        continue;

                    List<Utils.IntersectionPoint> pts = new List<Utils.IntersectionPoint>();
                    bool hasCollision = Utils.PolylinePolylineIntersection2d(decl.HullBound, myVessel.Position, decl.HullBound, oponentVessel.Position, pts);
                    if (!hasCollision)
                        continue;

                    // Penalised vessels collect no further penalties from contact: if one side is
                    // penalised it is stopped instead, and if both are, nothing happens. Otherwise
                    // a lasting overlap would impose a new penalty every tick, and two outstanding
                    // penalties at a deadline lead to DSQ.
                    if (myVessel.RaceState.IsPenalted && oponentVessel.RaceState.IsPenalted)
                        continue;


                    if (myVessel.RaceState.IsPenalted)
                    {
                        myVessel.StopVessel();
                        continue;
                    }
                    else if (oponentVessel.RaceState.IsPenalted)
                    {
                        oponentVessel.StopVessel();
                        continue;
                    }

                    // Judged with MatchVessels, including the 15 and 16.1 overrides. An UNDEFINED
                    // result imposes no penalty. After a rule 98 decision, the vessel holding
                    // right of way is not stopped.
                    string rule = "unknown";
                    enMatchResult collisionResult = Race.MatchVessels(myVessel, oponentVessel, world, ref rule);

                    bool stopIfCollision = rule != "98";

                    if (collisionResult == enMatchResult.MASTER)
                    {
                        // The second argument is the vessel holding right of way. It is stopped
                        // only if its own RaceVesselStopIfCollision is set.
                        AssignVesselPenalty(oponentVessel, stopIfCollision ? myVessel : null, rule);
                    }
                    if (collisionResult == enMatchResult.SLAVE)
                    {
                        AssignVesselPenalty(myVessel, stopIfCollision ? oponentVessel : null, rule);
                    }
                }
            }
        }

        /// <summary>
        /// Records, for each pair of racing vessels, the world time at which right of way moved to
        /// a vessel. It uses the raw result, before the 15 and 16.1 reversals. The static Rule15
        /// reads these timestamps.
        /// </summary>
        private void UpdateTimeBecameROW()
        {
            float worldTime = (float)world.WorldTime;

            var vesselAndIndexes = world.GetVessels().ToArray();
            for (int i = 0; i < vesselAndIndexes.Length; i++)
            {
                var myVessel = vesselAndIndexes[i].Value;

                if (!myVessel.IsInRace)
                    continue;

                // This returns rather than skipping the vessel. The first racing vessel with
                // RaceRule15OnlyFor10 set ends the update for all later vessels too.
                if (myVessel.Settings.RaceRule15OnlyFor10)
                    return;
                
                for (int j = i + 1; j < vesselAndIndexes.Length; j++)
                {
                    var oponentVessel = vesselAndIndexes[j].Value;

                    if (!oponentVessel.IsInRace)
                        continue;

                    string rule = "unknown";
                    bool check15 = true;
                    bool check16 = true;

                    var matchResult = Race.MatchVesselsRaw(myVessel, oponentVessel, world, ref rule, ref check15, ref check16);

                    float myBecameROW = myVessel.RaceState.GetTimeBecameROW(oponentVessel.Id);
                    float oposBecameROW = oponentVessel.RaceState.GetTimeBecameROW(myVessel.Id);
                    // A stored 0 means no time recorded yet. Example: own 12, opponent's 20,
                    // result MASTER; own is not later, so it becomes now (say 25). It then stays
                    // 25 while right of way holds, since 25 > 20.
                    bool myBecameROWLater = myBecameROW > oposBecameROW;
                    
                    if (matchResult == enMatchResult.MASTER)
                    {
                        if (myBecameROW == 0 || myBecameROWLater == false)
                            myVessel.RaceState.SetTimeBecameROW(oponentVessel.Id, worldTime);
                    }

                    if (matchResult == enMatchResult.SLAVE)
                    {
                        if (oposBecameROW == 0 || myBecameROWLater)
                            oponentVessel.RaceState.SetTimeBecameROW(myVessel.Id, worldTime);
                    }
                }
            }
        }

        /// <summary>
        /// Appends the penalty to the vessel's list, so First is the oldest and Last the newest.
        /// The fixed 45 and the current angle to wind go to both the Penalty and the log.
        /// </summary>
        private void AssignVesselPenalty(Vessel vessel, Vessel oponent, string rule)
        {
            if (oponent != null)
                if (oponent.Settings.RaceVesselStopIfCollision)
                    oponent.StopVessel();

            vessel.RaceState.Penalties.Add(new Penalty(world.WorldTime, rule, 45, vessel.AngleToWind));
            if (raceEvents != null)
                raceEvents.PenaltyImposed(world.WorldTime, vessel.Id, rule, 45, vessel.AngleToWind);
        }

        /// <summary>
        /// Finishers are numbered from the top and every other ending from the bottom. Example with
        /// 10 vessels: after 3 finishers, the next finisher is 4th. The first DNF, DSQ or DNS gets
        /// 10 and the next gets 9. For a vessel still IN_RACE the counts exclude itself, because
        /// its reason is written afterwards.
        /// </summary>
        private void AddToResultTable(Vessel vessel, EndRaceReason reason, double worldTime)
        {
            int myFinalRacePosition = 0;
            if (reason == EndRaceReason.FINISH)
            {
                myFinalRacePosition = world.Vessels.Count(v => v.Value.RaceState.EndRaceReason == EndRaceReason.FINISH) + 1;
            }
            else
            {
                myFinalRacePosition = world.Vessels.Count(v => v.Value.RaceState.EndRaceReason != EndRaceReason.FINISH && v.Value.RaceState.EndRaceReason != EndRaceReason.IN_RACE);
                myFinalRacePosition = world.Vessels.Count - myFinalRacePosition;
            }

            // The time is measured from StartTime. Place, reason and time are cast to uint, byte
            // and float for the log.
            vessel.RaceState.EndRaceTime = worldTime - world.StartTime;
            vessel.RaceState.EndRaceReason = reason;
            vessel.RaceState.EndRacePosition = myFinalRacePosition;

            if (raceEvents != null)
                raceEvents.UpdateResults(worldTime, vessel.Id, (uint)myFinalRacePosition, (byte)reason, (float)vessel.RaceState.EndRaceTime);
        }

        #endregion

        #region Rule15 & Rule16 & Rule98

        /// <summary>
        /// True while less than RaceRule222timeout has passed since the vessel last completed a
        /// penalty.
        /// </summary>
        public static bool IsRule222(Vessel vessel, World world)
        {
            return (world.WorldTime - vessel.LastTimePenaltyCompletion < vessel.Settings.RaceRule222timeout);
        }

        /// <summary>
        /// Compares the absolute CourseChanging, in radians, with RaceRule16angleLimit converted
        /// from degrees. Inside a mark zone, when the mark lies on the side GetMarkLeft asks for,
        /// turns of one sign are clamped to 0. Example: limit 30° (0.524 rad) and change -0.6 with
        /// the mark required and lying to the left gives 0, not exceeded. Outside a zone the same
        /// change exceeds the limit.
        /// </summary>
        public static bool IsExeededCourseChangingLimit(Vessel vessel, World world)
        {
            double CourseChanging = vessel.CourseChanging;
            if (vessel.RaceState.InsideMarkZone != 0)
            {
                Mark nextMark = world.GetMark(vessel.RaceState.NextMark);
                if (nextMark != null)
                {
                    var currentMarkPosition = nextMark.GetMarkPosition(vessel.RaceState.InsideMarkZone);
                    var currentMarkLeft = nextMark.GetMarkLeft(vessel.RaceState.InsideMarkZone);
                    var toMarkCross = Vector3.Cross(currentMarkPosition - vessel.GetPosition(), vessel.GetDirection()).Z;
                    var toMarkLeft = toMarkCross < 0;
                    if (currentMarkLeft == toMarkLeft)
                    {
                        if (toMarkLeft)
                            CourseChanging = Math.Max(CourseChanging, 0);
                        else
                            CourseChanging = Math.Min(CourseChanging, 0);
                    }
                }
            }
            return Math.Abs(CourseChanging) > MathHelper.ToRadians((float)vessel.Settings.RaceRule16angleLimit);
        }

        /// <summary>
        /// Only when RaceRule15OnlyFor10 is set. True while less than RaceRule15timeout has passed
        /// since LastTimeTackChanging.
        /// </summary>
        public static bool IsRule15(Vessel vessel, World world)
        {
            if (!vessel.Settings.RaceRule15OnlyFor10)
                return false;

            return world.WorldTime - vessel.LastTimeTackChanging < vessel.Settings.RaceRule15timeout;
        }

        /// <summary>
        /// Works only when RaceRule15OnlyFor10 is off, the opposite case to IsRule15. A vessel that
        /// gained right of way within the timeout, according to the UpdateTimeBecameROW timestamps,
        /// gives way. If both did, the result is UNDEFINED.
        /// </summary>
        public static enMatchResult Rule15(Vessel vessel, Vessel oponent, World world)
        {
            if (vessel.Settings.RaceRule15OnlyFor10)
                return enMatchResult.UNDEFINED;

            bool IsVesselBecameROW15 = world.WorldTime - vessel.RaceState.GetTimeBecameROW(oponent.Id) < vessel.Settings.RaceRule15timeout;
            bool IsOponBecameROW15 = world.WorldTime - oponent.RaceState.GetTimeBecameROW(vessel.Id) < vessel.Settings.RaceRule15timeout;
            if (IsVesselBecameROW15 && IsOponBecameROW15)
                return enMatchResult.UNDEFINED;

            if (IsVesselBecameROW15)
                return enMatchResult.SLAVE;

            if (IsOponBecameROW15)
                return enMatchResult.MASTER;

            return enMatchResult.UNDEFINED;
        }

        #endregion

        #region Fields
        private readonly World world;
        private readonly WindGrid wind;
        /// <summary>
        /// Passed to World.StartRace as the race length when the start time is reached.
        /// </summary>
        private readonly float raceMaxDuration;
        private readonly float raceResultsDuration;
        /// <summary>
        /// Null means nothing is reported. Set by the constructor or through the EventsLog
        /// property.
        /// </summary>
        private EventsLog raceEvents = null;
        #endregion
    }
}
