namespace JalroTo.Dto
{
    /// <summary>
    /// A boat of a race as the join response lists it.
    /// </summary>
    public class VesselDto
    {
        public ushort Id;
        /// <summary>The boat has been put on the water (the race can be listened to).</summary>
        public bool IsOnWater;
    }
}
