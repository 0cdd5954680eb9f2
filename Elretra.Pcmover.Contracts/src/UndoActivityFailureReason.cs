/*
 * Why an undo failed; values 0 to 3 match ActivityFailureReason's first four.
 */
namespace Elretra.Pcmover.Contracts
{
	public enum UndoActivityFailureReason
	{
		None,
		Unknown,
		Cancelled,
		Exception,
		CreateTask,
		ReadHeader,
		ProcessHeader,
		SerialNumberRequired,
		ProcessData
	}
}
