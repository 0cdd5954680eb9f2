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
		ProcessData,
		ServerErrorCreateFill = 14,
		NotReceivedFinalFillChecksum = 15,
		ExpectedFinalFillStatus = 16,

		/// <summary>Same as Exception.</summary>
		Unexpected = Exception,
		Cancel = Cancelled,
		/// <summary>Same as FailedToConnect: the other machine's listening service was not reached.</summary>
		ServiceNotFound = FailedToConnect
	}
}
