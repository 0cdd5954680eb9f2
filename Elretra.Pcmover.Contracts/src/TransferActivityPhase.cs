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
    ApplicationAutoRun,
    /// <summary>Numbered after ApplicationAutoRun: both services are connected.</summary>
    ServicesConnected = 13,
    /// <summary>Waits while the other machine accepts the journal.</summary>
    JournalWait = 14,
    /// <summary>FillCreate to FillWaitCreateDone create the fill task and wait for its end.</summary>
    FillCreate = 15,
    FillCreateSent = 16,
    FillCreateDone = 17,
    FillWaitCreateDone = 18,
    TransferStatusWait = 19,
    TransferStatusDone = 20,

    /// <summary>Same as Connecting.</summary>
    ConnectTo = Connecting,
    JournalSend = SendingJournal,
    VanReceive = ReceivingVan
  }
}
