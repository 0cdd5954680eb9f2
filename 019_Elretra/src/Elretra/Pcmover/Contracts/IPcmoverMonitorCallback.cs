namespace Elretra.Pcmover.Contracts
{
    /// <summary>
    /// IPcmoverControlCallback extends this, so its implementers must also handle these three
    /// calls.
    /// </summary>
    public interface IPcmoverMonitorCallback
    {
        void UpdateServiceState(PcmoverState newState);
        void Progress(ActivityInfo activityInfo, ProgressInfo progressInfo);
        void ActivityChanged(ActivityInfo activityInfo, MonitorChangeType change);
    }
}
