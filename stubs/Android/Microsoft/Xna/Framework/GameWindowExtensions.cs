// Stand-in for MonoGame for Android's GameWindow.SetResumer. DesktopGL never loses its graphics device, so the
// resumer is not needed; the window is kept for the device's keys and touch screen (Android.Device.WindowInput).
namespace Microsoft.Xna.Framework
{
    /// <summary>MonoGame for Android's members of GameWindow.</summary>
    public static class GameWindowExtensions
    {
        /// <summary>The game's window, once the game has set its resumer.</summary>
        internal static GameWindow Window { get; private set; }

        /// <summary>Sets what is drawn while the graphics device is restored after a resume.</summary>
        public static void SetResumer(this GameWindow window, ResumeManager resumer)
        {
            Window = window;
        }
    }
}
