/*
 * Reports the running device's screen density, phone or tablet layout, pixel size and mouse cursor
 * visibility.
 */
namespace JalroTo.MG.Platform
{
    public interface IDeviceInfoService
    {
        ScreenDensity ScreenDensity { get; }

        DeviceLayoutType DeviceLayoutType { get; }

        /// <summary>
        /// Только для Windows.
        /// </summary>
        bool IsMouseVisible { get; }

        int WidthPixels { get; }

        int HeightPixels { get; }
    }
}
