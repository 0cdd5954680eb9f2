namespace PCmover.Infrastructure.Events
{
    /// <summary> The payload of <see cref="ProcessShutdownRequest"/>: how the wizard is to end. </summary>
    public class ShutdownEventArgs
    {
        public ShutdownEventArgs(TransferStateEnum transferState)
        {
            TransferState = transferState;
        }

        /// <summary> Restart leaves the engine running; Cancelled stops it. </summary>
        public TransferStateEnum TransferState { get; }
    }
}
