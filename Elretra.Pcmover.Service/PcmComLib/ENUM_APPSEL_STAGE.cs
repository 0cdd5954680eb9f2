/*
 * Stage bits of application selection; stages combine with |, and AS_ALL is 1|2|4|8 = 15.
 */
namespace PcmComLib {
    [System.Runtime.InteropServices.TypeIdentifier("014D1DE2-7A0B-457C-8B9C-A20AD2BF0977", "PcmComLib.ENUM_APPSEL_STAGE")]
    public enum ENUM_APPSEL_STAGE : int {
        AS_INIT = 1 << 0,
        AS_GETINFO = 1 << 1,
        AS_SCANSHORTCUTS = 1 << 2,
        AS_SCANOTHERS = 1 << 3,
        AS_ALL = ((((AS_INIT | AS_GETINFO) | AS_SCANSHORTCUTS) | AS_SCANOTHERS))
    }
}
