/*
 * Phone or tablet layout, as reported by the device info service.
 */
namespace JalroTo.MG.Platform
{
    public enum DeviceLayoutType
    {
        Phone,

        Tablet
    }
}
