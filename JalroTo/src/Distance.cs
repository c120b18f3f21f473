/*
 * Builds up-and-down race courses as a list of marks plus a list of indices into that list giving
 * the order in which the marks are visited. Both generators fill the two out lists together,
 * appending each Mark and pushing its index onto marksIterations. The first generator picks a
 * rounding side at random for each lap and lays every lap further along the X axis. The second
 * uses fixed sides and positions, and repeats laps by revisiting the same indices.
 */
using System;
using System.Collections.Generic;

namespace JalroTo
{
    public class Distance
    {
        /// <summary>
        /// Generates marks for an UpNDown course
        /// </summary>
        /// <param name="raceLeftMarkProbability">probability of rounding the marks to the left: 1 - always left, 0 - always right</param>
        /// <remarks> startLineOffset != 0 - the start line is not completely perpendicular to the boat </remarks>
        public static void GenerateDistance_upNdown(
            out List<Mark> marks, out List<int> marksIterations, 
            float raceLeftMarkProbability = 1, 
            float startLineLen = 100, float upperMarksHeight = 200, float upperMarksDist = 40, 
            float lowerMarkHeight = 50, float zoneRadius = 20, int laps = 1, 
            float lowerMarksDist = 0, float upperMarksHeightDist = 10, float startLineOffset = 0)
        {
            // An unseeded Random is created on every call, so repeated calls can pick different
            // sides.
            Random rand = new Random();
            float firstUpperMarkAngle = 45f;
            float secondUpperMarkAngle = -45f;

            // A raceLeftMarkProbability of 1 or more always gives left, and 0 or less always gives
            // right, because NextDouble returns a value in [0,1).
            bool bMarkLeft = rand.NextDouble() < raceLeftMarkProbability;

            // Negating the X distances and the angles mirrors the course across the Y axis; for
            // example, Upper Mark 2 moves from X 40 to X -40 with default values.
            if (!bMarkLeft) /* flip sides */
            {
                upperMarksDist = - upperMarksDist;
                startLineOffset = -startLineOffset;
                firstUpperMarkAngle = -firstUpperMarkAngle;
                secondUpperMarkAngle = -secondUpperMarkAngle;
            }

            // Every mark is shifted by this offset; with the default upperMarksDist of 40 on the
            // left it is (80,0,0).
            Microsoft.Xna.Framework.Vector3 offset = new Microsoft.Xna.Framework.Vector3(upperMarksDist * 2, 0, 0);            
            marks = new List<Mark>();
            marksIterations = new List<int>();

            // The start gate is startLineLen wide and centred at startLineOffset; defaults give
            // ends at (30,0) and (130,0).
            Mark startGateLeft = new Mark(Mark.enType.GATE, true, "Start line", offset + new Microsoft.Xna.Framework.Vector3(startLineOffset - (startLineLen / 2), 0, 0), offset + new Microsoft.Xna.Framework.Vector3(startLineOffset + (startLineLen / 2), 0, 0), 0, Mark.enRuleRole.START);
            marks.Add(startGateLeft);
            // The two upper marks are staggered vertically by upperMarksHeightDist; defaults give
            // (80,195) and (40,205).
            Mark upperMarkOfStart = new Mark(bMarkLeft, "Upper Mark 1", offset + new Microsoft.Xna.Framework.Vector3(0, upperMarksHeight - upperMarksHeightDist / 2, 0), firstUpperMarkAngle, zoneRadius);
            marks.Add(upperMarkOfStart);
            Mark upperMarkLeg1End = new Mark(bMarkLeft, "Upper Mark 2", offset + new Microsoft.Xna.Framework.Vector3(-upperMarksDist, upperMarksHeight + upperMarksHeightDist / 2, 0), secondUpperMarkAngle, zoneRadius);
            marks.Add(upperMarkLeg1End);

            // These indices match the three marks just added: start, Upper Mark 1, Upper Mark 2.
            marksIterations.Add(0);
            marksIterations.Add(1);
            marksIterations.Add(2);

            int currentStartIndex = marks.Count; // index of the first mark added for the current lap
            float currentOffsetX = 0;
            
            // Runs once for each lap beyond the first, so laps of 1 or less skips it; each pass
            // adds exactly three marks.
            for (int i = 1; i < laps; i++)
            {
                currentStartIndex = marks.Count;
                // The step uses upperMarksDist with the sign of the previous lap's side, because
                // any flip for this lap happens below.
                currentOffsetX -= upperMarksDist;

                // A zero lowerMarksDist gives a single mark with angle 180; otherwise a gate with
                // ends lowerMarksDist apart, centred on currentOffsetX. Either way it keeps the
                // previous lap's side.
                if (lowerMarksDist == 0)
                    marks.Add(new Mark(bMarkLeft, "Lower Mark", offset + new Microsoft.Xna.Framework.Vector3(currentOffsetX, lowerMarkHeight, 0), 180, zoneRadius));
                else
                    marks.Add(new Mark(Mark.enType.GATE, true, "Lower Mark",
                        offset + new Microsoft.Xna.Framework.Vector3(currentOffsetX + lowerMarksDist / 2, lowerMarkHeight, 0),
                        offset + new Microsoft.Xna.Framework.Vector3(currentOffsetX - lowerMarksDist / 2, lowerMarkHeight, 0), 
                        zoneRadius));

                // The side is re-drawn per lap, and the values are negated only when it changes,
                // so their sign always follows bMarkLeft.
                bool bMarkLeftLap = rand.NextDouble() < raceLeftMarkProbability;
                if (bMarkLeft != bMarkLeftLap)
                { // flip upper marks
                    upperMarksDist = -upperMarksDist;
                    startLineOffset = -startLineOffset;
                    firstUpperMarkAngle = -firstUpperMarkAngle;
                    secondUpperMarkAngle = -secondUpperMarkAngle;
                }
                bMarkLeft = bMarkLeftLap;

                marks.Add(new Mark(bMarkLeft, "Upper Mark 3", offset + new Microsoft.Xna.Framework.Vector3(currentOffsetX, upperMarksHeight + upperMarksHeightDist / 2, 0), firstUpperMarkAngle, zoneRadius));
                // Upper Mark 4 sits one upperMarksHeightDist above Upper Mark 3 and one
                // upperMarksDist across from it.
                marks.Add(new Mark(bMarkLeft, "Upper Mark 4", offset + new Microsoft.Xna.Framework.Vector3(currentOffsetX - upperMarksDist, upperMarksHeight + 3 * upperMarksHeightDist / 2, 0), secondUpperMarkAngle, zoneRadius));

                // These are the lower mark and the two upper marks added in this pass.
                marksIterations.Add(currentStartIndex);
                marksIterations.Add(currentStartIndex + 1);
                marksIterations.Add(currentStartIndex + 2);
            }

            currentStartIndex = marks.Count;
            // The finish takes one more step along X. With laps=1 and defaults, currentOffsetX is
            // -40, giving ends at (90,0) and (-10,0) and iterations [0,1,2,3]. With laps=2, they
            // are [0,1,2,3,4,5,6].
            currentOffsetX -= upperMarksDist;

            Mark lastGate = new Mark(Mark.enType.GATE, true, "Finish line", offset + new Microsoft.Xna.Framework.Vector3(startLineLen / 2 + currentOffsetX, 0, 0), offset + new Microsoft.Xna.Framework.Vector3( -startLineLen / 2 + currentOffsetX, 0, 0), zoneRadius, Mark.enRuleRole.FINISH);
            marks.Add(lastGate);

            marksIterations.Add(currentStartIndex);
        }

        /// <summary>
        /// Creates an up-and-down distance with a lower gate and a pre-finish mark
        /// </summary>
        public static void GenerateDistance_upNdown2(out List<Mark> marks, out List<int> marksIterations,
            float startLineLen = 100, float upperMarksHeight = 200, float upperMarksDist = 40,
            float lowerMarkHeight = 50, float zoneRadius = 20, int laps = 1)
        {             
            // Always left, with no random choice.
            bool bMarkLeft = true;

            marks = new List<Mark>();
            marksIterations = new List<int>();

            Mark startGateLeft = new Mark(Mark.enType.GATE, true, "Start line", new Microsoft.Xna.Framework.Vector3(- (startLineLen / 2), 0, 0), new Microsoft.Xna.Framework.Vector3(+ (startLineLen / 2), 0, 0), 0, Mark.enRuleRole.START);
            marks.Add(startGateLeft);            
            // The vertical spread here is upperMarksDist/8; the default 40 gives (0,195) and
            // (-40,205).
            Mark upperMarkOfStart = new Mark(bMarkLeft, "Upper Mark 1", new Microsoft.Xna.Framework.Vector3(0, upperMarksHeight - upperMarksDist/8, 0), 45, zoneRadius);
            marks.Add(upperMarkOfStart);
            Mark upperMarkLeg1End = new Mark(bMarkLeft, "Upper Mark 2", new Microsoft.Xna.Framework.Vector3(- upperMarksDist, upperMarksHeight + upperMarksDist/8, 0), -45, zoneRadius);
            marks.Add(upperMarkLeg1End);
            // The lower gate ends are fixed at X ±30 whatever the parameters.
            Mark lowerGateMark = new Mark(Mark.enType.GATE, true, "Lower Mark", 
                new Microsoft.Xna.Framework.Vector3(30,
                    lowerMarkHeight, 0), 
                new Microsoft.Xna.Framework.Vector3(- 30,
                    lowerMarkHeight, 0), zoneRadius);
            // Placed below the start line, at Y equal to -lowerMarkHeight.
            Mark preFinishMark = new Mark(bMarkLeft, "PreFinish Mark", new Microsoft.Xna.Framework.Vector3(0, -lowerMarkHeight, 0), 180, zoneRadius);

            marks.Add(lowerGateMark);
            marks.Add(preFinishMark);
            // The finish gate has the same ends as the start gate.
            Mark lastGate = new Mark(Mark.enType.GATE, true, "Finish line",
                new Microsoft.Xna.Framework.Vector3(- (startLineLen / 2), 0, 0),
                new Microsoft.Xna.Framework.Vector3(+ (startLineLen / 2), 0, 0), zoneRadius, Mark.enRuleRole.FINISH);
            marks.Add(lastGate);

            // Indices are: 0 start, 1 and 2 upper marks, 3 lower gate, 4 pre-finish mark, 5
            // finish.
            marksIterations.Add(0);
            marksIterations.Add(1);
            marksIterations.Add(2);

            // Each extra lap revisits the lower gate and then the upper marks; laps=3 gives
            // [0,1,2,3,1,2,3,1,2,5].
            for (int i = 1; i < laps; i++)
            {
                marksIterations.Add(3);
                marksIterations.Add(1); // 1
                marksIterations.Add(2); // 2           
            }

            // Index 5 is the finish gate, added last.
            marksIterations.Add(5);            
        }
    }
}
