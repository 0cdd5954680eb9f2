namespace Elretra.Pcmover.Contracts
{
  /// <summary>
  /// None is 0, so an unset AppInventoryAmount reads as None.
  /// </summary>
  public enum AppInventoryAmount
  {
    None,
    Minimum,
    NewComputer,
    OldComputer,

    /// <summary>The same four depths under their other names, in the same order.</summary>
    NoInventory = None,
    InventoryUsers = Minimum,
    ApplicationInventory = NewComputer,
    FullInventory = OldComputer,
    /// <summary>Same as OldComputer: the deepest inventory, which the old machine needs.</summary>
    Full = OldComputer
  }
}
