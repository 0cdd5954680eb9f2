/*
 * Phases of an undo, from Idle at zero through SavingLog.
 */
namespace Elretra.Pcmover.Contracts
{
  public enum UndoActivityPhase
  {
    Idle,
    Initializing,
    ReadingHeader,
    ProcessingHeader,
    ProcessingData,
    SavingLog
  }
}
