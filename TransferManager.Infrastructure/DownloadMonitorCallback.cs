/*
 * Forwards each download status that the download service reports through its callback to the
 * Prism event aggregator, so subscribers receive it as an event.
 */
using Elretra.Download.Contracts;
using Elretra.Tools.Helpers;
using Prism.Events;

namespace TransferManager.Infrastructure
{
    /// <summary>
    /// The download service's monitor callback: publishes the status as
    /// <see cref="PcmServiceEvents.DownloadMonitorUpdateStatusInfo"/>.
    /// </summary>
    public class DownloadMonitorCallback : IDownloadMonitorCallback
    {
        private readonly IEventAggregator _eventAggregator;

        public DownloadMonitorCallback(IEventAggregator eventAggregator, LlTraceSource ts)
        {
            _eventAggregator = eventAggregator;
        }

        /// <summary>
        /// With no aggregator, the null-conditional call drops the status silently instead of
        /// throwing.
        /// </summary>
        public void DownloadStatusChanged(DownloadStatusInfo statusInfo) =>
            _eventAggregator?.GetEvent<PcmServiceEvents.DownloadMonitorUpdateStatusInfo>().Publish(statusInfo);
    }
}
