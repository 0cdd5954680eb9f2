/*
 * Why getting a snapshot failed; values 0 to 7 match ConnectingActivityFailureReason's, and 8 to
 * 12 are specific to snapshots.
 */
namespace Elretra.Pcmover.Contracts
{
	public enum GetSnapshotActivityFailureReason
	{
		None,
		Unknown,
		Cancelled,
		Exception,
		FailedToConnect,
		CommunicationError,
		VersionVerificationFailed,
		BadPassword,
		GetSnapshotRejected,
		GetSnapshotFailed,
		CreateMachineFailed,
		InitMachineFailed,
		HostNotFound,

		/// <summary>Same as FailedToConnect.</summary>
		ConnectionFailure = FailedToConnect
	}
}
