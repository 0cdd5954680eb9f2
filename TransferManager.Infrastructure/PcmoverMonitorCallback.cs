/*
 * Turns each monitor callback from the service into a Prism event on the shared aggregator, so
 * views can subscribe without holding the service callback. Each method looks up its event type
 * and publishes one payload; callbacks with two arguments are first packed into a single object.
 * With a null aggregator every method returns without doing anything. The class keeps no state
 * beyond the two references set in the constructor.
 */
using System.Collections.Generic;
using Elretra.Pcmover.Contracts;
using Elretra.Tools.Helpers;
using Prism.Events;
using static TransferManager.Infrastructure.PcmServiceEvents;

namespace TransferManager.Infrastructure
{
    /// <summary>
    /// The PCmover service's monitor callback: publishes each event as the matching
    /// <see cref="PcmServiceEvents"/> event on the given aggregator; without one it only traces.
    /// </summary>
    public class PcmoverMonitorCallback : IPcmoverMonitorCallback
    {
        /// <summary>
        /// Either argument may be null; a null aggregator makes every callback a no-op.
        /// </summary>
        public PcmoverMonitorCallback(IEventAggregator eventAggregator, LlTraceSource ts)
        {
            EventAggregator = eventAggregator;
            Ts = ts;
        }

        protected IEventAggregator EventAggregator { get; }

        /// <summary>
        /// Not read by any method here; it is exposed to derived classes.
        /// </summary>
        protected LlTraceSource Ts { get; }

        public void PcmoverStatusChanged(PcmoverStatusInfo statusInfo) =>
            EventAggregator?.GetEvent<PcmoverMonitorUpdateStatusInfo>().Publish(statusInfo);

        /// <summary>
        /// A PubSubEvent carries one payload, so the activity and its progress travel together as
        /// an ActivityProgressInfo.
        /// </summary>
        public void ActivityProgress(ActivityInfo activityInfo, ProgressInfo progressInfo) =>
            EventAggregator?.GetEvent<MonitorProgress>().Publish(new ActivityProgressInfo(activityInfo, progressInfo));

        /// <summary>
        /// The changed activity and the kind of change (added, deleted and so on) are packed into
        /// one DataChangeInfo, as in the next three callbacks.
        /// </summary>
        public void ActivityChanged(ActivityInfo activityInfo, MonitorChangeType change) =>
            EventAggregator?.GetEvent<MonitorActivityChanged>().Publish(new DataChangeInfo<ActivityInfo>(activityInfo, change));

        public void MachineChanged(MachineData machineData, MonitorChangeType change) =>
            EventAggregator?.GetEvent<MonitorMachineChanged>().Publish(new DataChangeInfo<MachineData>(machineData, change));

        public void TaskChanged(PcmTaskData taskData, MonitorChangeType change) =>
            EventAggregator?.GetEvent<MonitorTaskChanged>().Publish(new DataChangeInfo<PcmTaskData>(taskData, change));

        public void TransferMethodChanged(TransferMethodData transferMethodData, MonitorChangeType change) =>
            EventAggregator?.GetEvent<MonitorTransferMethodChanged>().Publish(new DataChangeInfo<TransferMethodData>(transferMethodData, change));

        /// <summary>
        /// A null value is passed on unchanged; the simulated control service sends null when a
        /// property is removed.
        /// </summary>
        public void PublicPropertyChanged(string key, string value) =>
            EventAggregator?.GetEvent<MonitorPublicPropertyChanged>().Publish(new KeyValuePair<string, string>(key, value));
    }
}
