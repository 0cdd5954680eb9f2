namespace Elretra.Pcmover.Contracts
{
	public enum TransferProcessResult
	{
		Success = 0,
		UserStop = 1,
		EofIntentional = 2,
		BeginUnexpected = 8,
		/// <summary>
		/// Shares 8 with BeginUnexpected; C# rejects both as separate case labels in one switch.
		/// </summary>
		EofUnexpected = 8,
		DiskFull = 9,
		ConnectionError = 10,
		InternalError = 11,
		OtherError = 12,
		InvalidTask = 13,
		TransferFailed = 14,
		/// <summary>
		/// Shares 13 with InvalidTask: no result for an unknown task handle.
		/// </summary>
		Error = InvalidTask
	}
}
