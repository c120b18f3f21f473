/*
 * Pairs a gesture type with the touch event that reports it. A null event means nothing was
 * recognized, and NotRecognized is a shared instance of that case.
 */
using System;

namespace JalroTo.MG.Hud.Gestures.Recognize
{

    public class RecognizeGestureResult
    {
        public static RecognizeGestureResult NotRecognized = new RecognizeGestureResult(null, GestureType.Unknown);

        private readonly TouchEventArgs touchEventArgs;
        private readonly GestureType gestureType;

        public RecognizeGestureResult(TouchEventArgs touchEventArgs, GestureType gestureType)
        {
            this.touchEventArgs = touchEventArgs;
            this.gestureType = gestureType;
        }

        public Boolean IsRecognized
        {
            get
            {
                // Recognition depends only on the event, not on the gesture type.
                return touchEventArgs != null;
            }
        }

        public TouchEventArgs TouchEventArgs
        {
            get
            {
                return touchEventArgs;
            }
        }

        public GestureType GestureType
        {
            get
            {
                return gestureType;
            }
        }
    }

}
