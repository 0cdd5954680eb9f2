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
    WinUpgrade = 'W',

    /// <summary>Same as Network: the plain network method.</summary>
    DirectWiFi = Network,
    /// <summary>Same as SSL: the encrypted network method.</summary>
    WiFiEncrypted = SSL,
    /// <summary>Same as Usb: the USB cable.</summary>
    DirectUsb = Usb,
    MethodCable = Usb
  }
}
