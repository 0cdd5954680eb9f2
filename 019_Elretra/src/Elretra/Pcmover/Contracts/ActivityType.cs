namespace Elretra.Pcmover.Contracts
{
  /// <summary>
  /// Unknown is 0; members are numbered implicitly, so inserting one renumbers later ones.
  /// </summary>
  public enum ActivityType
  {
    Unknown,
    AppInventory,
    Discovery,
    SaveSnapshot,
    GetSnapshot,
    BuildChangeLists,
    SaveMovingVan,
    Transfer,
    Listen,
    Undo,
    ExpandSnapshot,
    GenerateReports,
    LoadMovingJournal
  }
}
