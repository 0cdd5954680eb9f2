namespace Elretra.Pcmover.Contracts
{
  /// <summary>
  /// Character codes; F, N and U equal ENUM_TRANSFERMETHOD's TM_FILE, TM_NETWORK and TM_USB.
  /// </summary>
  public enum TransferMethodEnum
  {
    None,
    File = 'F',
    Image = 'I',
    Network = 'N',
    SSL = 'S',
    Usb = 'U',
    WinUpgrade = 'W'
  }
}
