namespace Elretra.Pcmover.Contracts
{
  /// <summary>
  /// Idle is 0; Init through ScanOthers follow ENUM_APPSEL_STAGE's stage order.
  /// </summary>
  public enum AppInventoryActivityPhase
  {
    Idle,
    Init,
    GetInfo,
    ScanShortcuts,
    ScanOthers,
    /// <summary>Inventories the user accounts.</summary>
    InventoryUsers = 5,
    /// <summary>Inventories the data of the applications.</summary>
    InventoryAppData = 6,
    AddApplication = 7,
    /// <summary>Inventories the system settings, the last step of a full inventory.</summary>
    InventorySystemSettings = 8
  }
}
