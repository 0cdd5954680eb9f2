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
    UpdateTransferMethodHandle,
    /// <summary>Numbered after UpdateTransferMethodHandle (15).</summary>
    Authenticating = 16,
    Connected = 17,
    AppsInventoried = 18,
    PluginAdded = 19,
    Updated = 20,
    UpdatedDirected = 21,
    Transferring = 22,
    TransferFailed = 23,
    Rejected = 24,
    RejectedDirected = 25,
    UserDirected = 26,
    Ended = 27,

    /// <summary>Same as MachineFound.</summary>
    Discovered = MachineFound,
    /// <summary>Same as MachineLost: the machine is gone and should be discarded.</summary>
    Removed = MachineLost
  }
}
