/*
 * Phases of saving a moving van, from Idle at zero to SavingLog.
 */
namespace Elretra.Pcmover.Contracts
{
  public enum SaveMovingVanActivityPhase
  {
    Idle,
    StartingTransfer,
    FinishedTransfer,
    FinishedTransferWithError,
    SavingLog
  }
}
