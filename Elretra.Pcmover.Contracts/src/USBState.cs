/*
 * USB link states; Invalid is zero, so an unset value reads Invalid.
 */
namespace Elretra.Pcmover.Contracts
{
  public enum USBState
  {
    Invalid,
    Idle,
    PluggedIn,
    Connected
  }
}
