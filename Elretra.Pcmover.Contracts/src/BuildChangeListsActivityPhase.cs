namespace Elretra.Pcmover.Contracts
{
  /// <summary>
  /// Idle is 0; later phases are numbered 1 to 3 in declared order.
  /// </summary>
  public enum BuildChangeListsActivityPhase
  {
    Idle,
    Preparing,
    Building,
    SavingLog,
    /// <summary>Numbered after SavingLog: processes the items of the change lists.</summary>
    ProcessingItems = 4,

    BuildingChangeLists = Building
  }
}
