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
    GetSnapshotEnded,
    /// <summary>Numbered after GetSnapshotEnded: 7 to 9 prepare and wait for the snapshot.</summary>
    CreatingObservationPoints = 7,
    StartingObservations = 8,
    /// <summary>Waits until the other machine has finished its full inventory.</summary>
    WaitingForInventoryFinish = 9,

    /// <summary>Same as Connecting.</summary>
    ConnectingToTargetMachine = Connecting
  }
}
