namespace Elretra.Pcmover.Contracts
{
  /// <summary>
  /// Idle is 0; GetSnapshotEnded is 6, the last member.
  /// </summary>
  public enum GetSnapshotActivityPhase
  {
    Idle,
    Connecting,
    CheckingVersion,
    RequestingSnapshot,
    WaitingForSnapshotReady,
    ReceivingSnapshot,
    GetSnapshotEnded
  }
}
