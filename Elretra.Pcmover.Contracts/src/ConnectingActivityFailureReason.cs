/*
 * Why connecting failed; values 0 to 3 match ActivityFailureReason's first four.
 */
namespace Elretra.Pcmover.Contracts
{
	public enum ConnectingActivityFailureReason
	{
		None,
		Unknown,
		Cancelled,
		Exception,
		FailedToConnect,
		CommunicationError,
		VersionVerificationFailed,
		BadPassword
	}
}
