namespace Elretra.Pcmover.Contracts
{
  /// <summary>
  /// MachineFound is 0; members are numbered implicitly, so reordering shifts every later value.
  /// </summary>
  public enum DiscoveredMachineStatus
  {
    MachineFound,
    MachineLost,
    AddressSpecified,
    Connecting,
    GetUserData,
    DataReceived,
    SettingDirection,
    DirectionSet,
    ManualConnection,
    RemoteManualConnection,
    ConnectFailed,
    CommunicationError,
    Exception,
    FindingRemoteComputer,
    MachineNotFound,
    UpdateTransferMethodHandle
  }
}
