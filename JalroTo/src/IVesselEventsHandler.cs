namespace JalroTo
{
    /// <summary>
    /// Receives a vessel's sail and horn events (sounds).
    /// </summary>
    public interface IVesselEventsHandler
    {
        /// <summary>The spinnaker winch starts hoisting (isUp) or dropping.</summary>
        void OnStartWinchMove(ushort id, bool isUp);
        /// <summary>The spinnaker winch stops.</summary>
        void OnStopWinchMove(ushort id);
        /// <summary>The sails were let free or sheeted in.</summary>
        void OnFreeSailsStateChanged(ushort id, bool freeSails);
        /// <summary>The horn was switched on or off.</summary>
        void OnHornStateChanged(ushort id, bool on);
    }
}
