/*
 * Event data that adds a mark id to the vessel-id event data.
 */
namespace JalroTo.GameEvents
{
    public class MarkValidatedEventData : VesselIdEventData
    {
        public short MarkId;
    }
}
