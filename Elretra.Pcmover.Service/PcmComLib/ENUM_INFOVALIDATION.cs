/*
 * Info check result matched by TypeIdentifier; zero, INFO_OK, means no error.
 */
namespace PcmComLib {
    [System.Runtime.InteropServices.TypeIdentifier("014D1DE2-7A0B-457C-8B9C-A20AD2BF0977", "PcmComLib.ENUM_INFOVALIDATION")]
    public enum ENUM_INFOVALIDATION : int {
        INFO_OK = 0,
        INFO_COMMUNICATION_ERROR = 1,
        INFO_VERSION_MISMATCH = 2,
    }
}
