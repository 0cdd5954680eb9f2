namespace PCmover.Infrastructure.Events
{
    /// <summary>
    /// How a transfer stands for the wizard: its end as the engine reports it (completed_ok, failed,
    /// terminated), or the user's choice on closing it (Restart leaves the engine running, Cancelled
    /// stops it, which ends the transfer as terminated).
    /// </summary>
    public enum TransferStateEnum
    {
        /// <summary> Nothing reported yet. </summary>
        None,
        completed_ok,
        failed,
        terminated,
        Restart,

        // The same state under the name the transfer manager's close uses.
        Cancelled = terminated
    }
}
