namespace Elretra.Pcmover.Contracts
{
	/// <summary>
	/// Values 0–7 match ConnectingActivityFailureReason; CreateTask through ProcessData are 9 to 13
	/// here.
	/// </summary>
	public enum TransferActivityFailureReason
	{
		None,
		Unknown,
		Cancelled,
		Exception,
		FailedToConnect,
		CommunicationError,
		VersionVerificationFailed,
		BadPassword,
		SendJournalFailed,
		CreateTask,
		ReadHeader,
		ProcessHeader,
		SerialNumberRequired,
		ProcessData
	}
}
