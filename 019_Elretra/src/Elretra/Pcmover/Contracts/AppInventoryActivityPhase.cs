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
    ScanOthers
  }
}
