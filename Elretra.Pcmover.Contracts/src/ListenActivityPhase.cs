namespace Elretra.Pcmover.Contracts
{
    /// <summary>
    /// Idle is 0, the phase before the activity starts; Listening is the wait for the other
    /// machine, and each Processing phase serves one request of that machine.
    /// </summary>
    public enum ListenActivityPhase
    {
        Idle,
        Listening,
        ProcessingTakeSnapshot,
        ProcessingTakeSnapshotStartObservation,
        ProcessingTakeSnapshotFinishObservation,
        ProcessingAcceptJournal,
        ProcessingFill,
        ProcessingFillFinish,
        /// <summary>The fill failed; the activity keeps running until it is ended or cancelled.</summary>
        Failure
    }

    /// <summary>
    /// Tests on <see cref="ListenActivityPhase"/>.
    /// </summary>
    public static class ListenActivityPhaseExtensions
    {
        /// <summary>
        /// True while the activity only waits: not started yet (Idle) or Listening. Any other phase
        /// serves, or has served, a request of the other machine.
        /// </summary>
        public static bool IsIdle(this ListenActivityPhase phase) =>
            phase == ListenActivityPhase.Idle || phase == ListenActivityPhase.Listening;
    }
}
