// Stand-in for MonoGame for Android's GameWindow.SetResumer. DesktopGL never loses its graphics device, so the
// resumer is only kept.
namespace Microsoft.Xna.Framework
{
    /// <summary>MonoGame for Android's members of GameWindow.</summary>
    public static class GameWindowExtensions
    {
        private static ResumeManager resumer;

        /// <summary>Sets what is drawn while the graphics device is restored after a resume.</summary>
        public static void SetResumer(this GameWindow window, ResumeManager resumer)
        {
            GameWindowExtensions.resumer = resumer;
        }
    }
}
