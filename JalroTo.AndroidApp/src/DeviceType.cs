namespace JalroTo.AndroidApp
{
    /// <summary>
    /// Kinds of device reported to the server in ClientInfo.DeviceType.
    /// </summary>
    public static class DeviceType
    {
        /// <summary>
        /// A phone or tablet.
        /// </summary>
        public const int Handheld = 1;
    }
}
