using JalroTo.GameEvents;

namespace JalroTo.Client.Transport
{
    /// <summary>
    /// Receives the race events pushed by the server while listening. Called on the connection
    /// thread.
    /// </summary>
    public interface IGameEventsHandler
    {
        /// <summary>
        /// One received event with its data, in the server's order.
        /// </summary>
        void OnEventReceived(GameEventType type, GameEventData data);
    }
}
