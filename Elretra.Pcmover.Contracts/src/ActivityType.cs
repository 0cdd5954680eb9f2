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
    LoadMovingJournal,
    /// <summary>Downloads of the download service.</summary>
    Download = 13,
    /// <summary>Expands a moving van, not a snapshot.</summary>
    ExpandVan = 14,
    /// <summary>Loads a van of the older format; not LoadMovingJournal.</summary>
    LoadLegacyVan = 15,

    /// <summary>Same as AppInventory: the application inventory of one machine.</summary>
    Inventory = AppInventory,
    TransferActivity = Transfer,
    /// <summary>Same as Listen: the activity that waits for the other machine to connect.</summary>
    TransferListen = Listen
  }
}
