/*
 * Tracks a two-finger pinch across frames. Exactly two touches start it, and their ids and start
 * positions are recorded. Each later frame reports progress while both recorded ids are still
 * present. The first frame that lacks either one reports the finish from the last stored positions
 * and resets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace JalroTo.MG.Hud.Gestures.Recognize
{
    public class PinchGestureRecognizer
    {
        /// <summary>
        /// While true, prevStates holds two inputs, and their ids identify the pinch fingers.
        /// </summary>
        private bool isInPinch;
        private readonly List<GestureInput> prevStates; 
        private Vector2 finger1StartPos;
        private Vector2 finger2StartPos;

        public PinchGestureRecognizer()
        {
            prevStates = new List<GestureInput>();
        }

        public RecognizeGestureResult Process(GameTime gameTime, IList<GestureInput> inputs)
        {
            if (!isInPinch)
            {
                // Start pinch
                if (inputs.Count == 2)
                {
                    StartPinch(inputs);
                    return CreateResult(gameTime, inputs, TouchState.Start);
                }
            }
            else
            {
                // Change fingers
                if (IsSameTouches(inputs) == false)
                {
                    // Built from prevStates because the current inputs may lack one of the
                    // fingers. The finished event thus reports their last known positions.
                    var result =  CreateResult(gameTime, prevStates, TouchState.Finished);

                    // The call ends here after the finish. A new pair of fingers can only start a
                    // pinch on the next call.
                    StopPinch();

                    return result;
                }

                // Extra fingers do not end the pinch as long as both original ids are still
                // present. The two fingers' latest inputs are kept for the finished result.
                prevStates[0] = inputs.First(x => x.Id == prevStates[0].Id);
                prevStates[1] = inputs.First(x => x.Id == prevStates[1].Id);
                return CreateResult(gameTime, inputs, TouchState.InProgress);
            }

            return RecognizeGestureResult.NotRecognized;
        }

        private void StartPinch(IList<GestureInput> inputs)
        {
            isInPinch = true;
            prevStates.Clear();
            // prevStates keeps the two fingers' latest inputs, starting with these; the start
            // positions are kept apart.
            prevStates.Add(inputs[0]);
            prevStates.Add(inputs[1]);
            finger1StartPos = inputs[0].Position;
            finger2StartPos = inputs[1].Position;
        }

        private void StopPinch()
        {
            isInPinch = false;
            prevStates.Clear();
        }

        private RecognizeGestureResult CreateResult(GameTime gameTime, IList<GestureInput> inputs, TouchState touchState)
        {
            int finger1Id = prevStates[0].Id;
            int finger2Id = prevStates[1].Id;
            // First throws if an id is missing, which is why Process checks IsSameTouches
            // beforehand.
            var finger1 = inputs.First(x => x.Id == finger1Id);
            var finger2 = inputs.First(x => x.Id == finger2Id);

            // The event's touch id is whichever input comes first in the list passed in. With
            // extra fingers down, it need not be one of the pinch pair.
            var eventArgs = new PinchEventArgs(gameTime, inputs[0].Id, touchState, finger1StartPos, finger2StartPos, finger1.Position, finger2.Position);
            return new RecognizeGestureResult(eventArgs, GestureType.Pinch);

        }

        private bool IsSameTouches(IList<GestureInput> inputs)
        {
            // Fewer than two inputs always ends the pinch, before any id is checked.
            if (inputs.Count < 2)
            {
                return false;
            }

            if(inputs.Count(x => x.Id == prevStates[0].Id) == 0)
            {
                return false;
            }


            if (inputs.Count(x => x.Id == prevStates[1].Id) == 0)
            {
                return false;
            }

            return true;
        }
    }
}
