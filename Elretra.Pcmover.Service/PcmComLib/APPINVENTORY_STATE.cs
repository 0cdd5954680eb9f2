/*
 * Inventory states of the COM type that TypeIdentifier matches by library id and name; values rise
 * from 0 to 5 in the order of the stages.
 */
namespace PcmComLib {
    [System.Runtime.InteropServices.TypeIdentifier("014D1DE2-7A0B-457C-8B9C-A20AD2BF0977", "PcmComLib.APPINVENTORY_STATE")]
    public enum APPINVENTORY_STATE : int {
        APPINV_UNINITIALIZED = 0,
        APPINV_INITIALIZED = 1,
        APPINV_FOUNDAPPS = 2,
        APPINV_GETINFO_DONE = 3,
        APPINV_SCANSHORTCUTS_DONE = 4,
        APPINV_SCANOTHERS_DONE = 5,
    }
}
