/*
 * Item type ids; NULL_TTID is zero, and the other two name disk and registry.
 */
namespace PcmComLib
{
	[System.Runtime.InteropServices.TypeIdentifier( "014D1DE2-7A0B-457C-8B9C-A20AD2BF0977", "PcmComLib.ENUM_TTID" )]
	public enum ENUM_TTID : int
	{
		NULL_TTID = 0,
		DISK_TTID = 100,
		REG_TTID = 114,
	}
}
