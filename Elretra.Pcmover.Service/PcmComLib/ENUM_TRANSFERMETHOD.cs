/*
 * Transfer method character codes; F, N and U equal TransferMethodEnum's File, Network and Usb.
 */
namespace PcmComLib
{
	[System.Runtime.InteropServices.TypeIdentifier( "014D1DE2-7A0B-457C-8B9C-A20AD2BF0977", "PcmComLib.ENUM_TRANSFERMETHOD" )]
	public enum ENUM_TRANSFERMETHOD : int
	{
		TM_NONE = 0,
		TM_FILE = 'F',
		TM_NETWORK = 'N',
		TM_USB = 'U',
		TM_LIVE = 'L',
	}
}
