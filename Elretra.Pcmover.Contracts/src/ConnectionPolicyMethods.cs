using System;

namespace Elretra.Pcmover.Contracts
{
  /// <summary>
  /// Single-bit flags; File's 0x08 equals 1 &lt;&lt; 3.
  /// </summary>
  [Flags]
  public enum ConnectionPolicyMethods
  {
    None = 0,
    Network = 1 << 0,
    Udp = 1 << 1,
    TcpOrUdp = Network | Udp,
    Usb = 1 << 2,
    File = 0x08,
    Image = 1 << 4,
    Self = 1 << 5,
    /// <summary>
    /// All = 1 + 2 + 4 + 8 + 16 + 32 = 63.
    /// </summary>
    All = TcpOrUdp | Usb | Image | File | Self,

    /// <summary>Same as TcpOrUdp: any local network method; test with &amp; and != 0.</summary>
    LAN = TcpOrUdp,
    USB = Usb
  }
}
