/*
 * Contract between the client shell and a game mode. The shell sends control input and frame time
 * and reads back the world, wind, race and player vessel.
 */
using System;

namespace JalroTo.Client.Logic
{
    public interface IGameMode
    {
        void SetControls(VesselControlState controlState);
        void Update(double dt);
        /// <summary>
        /// In `MultiplayerMode`, `Init` only stores the collaborators, and `ContentLoaded` builds
        /// `World` and `Wind`, so it must run before `Update`.
        /// </summary>
        bool Init(ISailSounds sailSounds, IClientGameEvents clientGameEvents, IPolars polars);
        void Exit();

        GameLoadingState GameLoadingState { get; }
        bool LeaveRace();
        void ContentLoaded();
        ushort PlayerVesselId { get; }
        bool PlayerHasVessel { get; }
        ClientWorldState World { get; }
        WindGrid Wind { get; }
        Race Race { get; }
        String RaceName { get; }

        bool IsTimeLine { get; }

        WindHelpersMode WindHelpersMode { get; }
    }
}
