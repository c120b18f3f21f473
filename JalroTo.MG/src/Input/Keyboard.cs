/*
 * Wraps the framework keyboard behind an Active switch and adds edge detection for key presses.
 */
using Microsoft.Xna.Framework.Input;

namespace JalroTo.MG.Input
{
    public static class Keyboard
    {
        private static KeyboardState inactiveValue;
        private static KeyboardState lastState;

        public static KeyboardState GetState()
        {
            if (Active)
            {
                return Microsoft.Xna.Framework.Input.Keyboard.GetState();
            }

            // inactiveValue is never assigned here, so while inactive callers get a default state
            // with no keys down.
            return inactiveValue;
        }

        public static void UpdateLastState()
        {
            lastState = GetState();
        }

        public static bool IsPressKey(Keys key)
        {
            if (!Active)
            {
                return false;
            }

            // A press counts only when the key is down now and was not down in lastState. This
            // depends on UpdateLastState being called once per frame after the checks.
            if (GetState().IsKeyDown(key) && !lastState.IsKeyDown(key))
            {
                return true;
            }

            return false;
        }

        public static bool Active { get; set; }

        public static KeyboardState LastState
        {
            get
            {
                return lastState;
            }
        }
    }
}
