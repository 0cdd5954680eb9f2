/*
 * Change processing results matched to the COM type by TypeIdentifier; numbers equal
 * TransferProcessResult's for 0 to 12, 3 to 7 are unused, and 8 has two names.
 */
namespace PcmComLib {
    [System.Runtime.InteropServices.TypeIdentifier("014D1DE2-7A0B-457C-8B9C-A20AD2BF0977", "PcmComLib.CHANGE_PROCESS_ERROR")]
    public enum CHANGE_PROCESS_ERROR : int {
        CPE_NONE = 0,
        CPE_USERSTOP = 1,
        CPE_EOF_INTENTIONAL = 2,
        CPE_BEGIN_UNEXPECTED = 8,
        CPE_EOF_UNEXPECTED = CPE_BEGIN_UNEXPECTED,
        CPE_DISKFULL = 9,
        CPE_CONNECTION = 10,
        CPE_INTERNAL = 11,
        CPE_OTHER = 12,
    }
}
