/*
 * Player settings (name, auth token, fullscreen flag, master volume, server address and
 * mouse-wheel mode) with a Save method. The wheel mode selects between zoom and rudder.
 */
namespace JalroTo.MG.Platform
{
    public interface IPreferencesService
    {
        string PlayerName { get; set; }

        string AuthToken { get; set; }

        bool IsFullscreen { get; set; }

        float MasterVolume { get; set; }

        string ServerAddress { get; set; }

        enMouseWheelMode MouseWheelMode { get; set; }

        void Save();
    }

    public enum enMouseWheelMode
    {
        MWM_ZOOM,
        MWM_RUDDER,
    }
}
