/*
 * Declares embedded COM interop enums, matched by type identifier to a type library, naming USB
 * states from Invalid through Connected.
 */
using System.Runtime.InteropServices;

namespace PcmComLib
{
[TypeIdentifier("014D1DE2-7A0B-457C-8B9C-A20AD2BF0977", "PcmComLib.USB_STATE")]
public enum USB_STATE
{
    Invalid = 0,
    Idle = 1,
    PluggedIn = 2,
    Connected = 3,
}

/// <summary>
/// Has the same four values as USB_STATE but is matched under a different type name in the same
/// library.
/// </summary>
[TypeIdentifier("014D1DE2-7A0B-457C-8B9C-A20AD2BF0977", "PcmComLib.__MIDL___MIDL_itf_PcmCom_0000_0000_0009")]
public enum __MIDL___MIDL_itf_PcmCom_0000_0000_0009
{
    Invalid = 0,
    Idle = 1,
    PluggedIn = 2,
    Connected = 3,
}
}
