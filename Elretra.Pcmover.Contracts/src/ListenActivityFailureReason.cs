/*
 * Why listening failed; values 0 to 3 match ActivityFailureReason's first four.
 */
namespace Elretra.Pcmover.Contracts
{
	public enum ListenActivityFailureReason
	{
		None,
		Unknown,
		Cancelled,
		Exception,
		FailedToAccept
	}
}
