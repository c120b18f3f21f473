/*
 * Sound cues for race milestones and penalties, on top of the vessel event sounds it inherits.
 */
namespace JalroTo.Client.Logic
{
    public interface ISailSounds : IVesselEventsHandler
    {
        void CountdownBeep();
        void RacePrestarted();
        void RaceStarted(bool bFalseStart);
        void MarkValidated();
        void PenaltyImposed();
        void PenaltyRescinded();
        void JoinRace();
        void RaceFinished();
    }
}
