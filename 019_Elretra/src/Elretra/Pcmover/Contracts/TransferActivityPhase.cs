namespace Elretra.Pcmover.Contracts
{
  /// <summary>
  /// Idle is 0; ApplicationAutoRun is 12, the last member.
  /// </summary>
  public enum TransferActivityPhase
  {
    Idle,
    Connecting,
    CheckingVersion,
    AuthorizingTransfer,
    SendingJournal,
    ReceivingVan,
    Initializing,
    ReadingHeader,
    ProcessingHeader,
    ProcessingData,
    SavingLog,
    SendingEnd,
    ApplicationAutoRun
  }
}
