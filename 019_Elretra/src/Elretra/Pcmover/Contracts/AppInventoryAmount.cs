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
    OldComputer
  }
}
