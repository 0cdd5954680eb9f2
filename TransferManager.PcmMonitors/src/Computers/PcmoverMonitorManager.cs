/*
 * Holds the shared behaviour for managers that watch a PCmover monitor interface, however that
 * interface was reached. After a connection is made, InitializeProperties clears earlier monitor
 * data, registers callbacks and replays the current status, activities, machines, tasks, transfer
 * methods and public properties as events on the aggregator, with each record marked New. It then
 * asks for one analysis. On later updates RefreshStatus republishes only the status. Subclasses
 * supply the interface and the connection handling.
 */
using Elretra.Pcmover.Contracts;
using Elretra.Service.Contracts;
using Elretra.Tools.Helpers;
using TransferManager.Infrastructure;
using static TransferManager.Infrastructure.PcmServiceEvents;

namespace TransferManager.PcmMonitors.Computers
{
    abstract class PcmoverMonitorManager:ServiceMonitorManager
    {
        public abstract IPcmoverMonitor MonitorInterface { get; }
        /// <summary>
        /// True, so ServiceMonitorManager.Update leaves the connection open after
        /// InitializeProperties, and the callbacks registered there stay active.
        /// </summary>
        protected override bool KeepConnectionOpen => true;

        public PcmoverMonitorManager(PcmMonitor mon) : base(mon)
        {
        }

        protected override void InitializeProperties()
        {
            // Clear is published before the null check, so subscribers drop old data even when no
            // interface is available.
            PcmServiceEventAggregator.GetEvent<PcmMonitor.ClearMonitorData>().Publish();
            var monitorInterface = MonitorInterface;
            if (monitorInterface != null)
            {
                _mon._analyzeAfterChange = false;
                monitorInterface.ConfigureMonitorCallbacks(CallbackState.Register);
                PcmServiceEventAggregator.GetEvent<PcmoverMonitorUpdateStatusInfo>()
                    .Publish(monitorInterface.GetPcmoverStatus());
                var activityInfo = monitorInterface.GetAllActivityInfo();
                // Each Get call may return null; a null collection is skipped rather than treated
                // as an error.
                if (activityInfo != null)
                {
                    foreach(var act in activityInfo)
                    {
                        PcmServiceEventAggregator.GetEvent<MonitorActivityChanged>().Publish(new DataChangeInfo<ActivityInfo>(act, MonitorChangeType.New));
                    }
                }
                var machineData = monitorInterface.GetAllMachineData();
                if (machineData != null)
                {
                    foreach (var machine in machineData)
                    {
                        PcmServiceEventAggregator.GetEvent<MonitorMachineChanged>().Publish(new DataChangeInfo<MachineData>(machine, MonitorChangeType.New));
                    }
                }
                var taskData = monitorInterface.GetAllTaskData();
                if (taskData != null)
                {
                    foreach (var task in taskData)
                    {
                        PcmServiceEventAggregator.GetEvent<MonitorTaskChanged>().Publish(new DataChangeInfo<PcmTaskData>(task, MonitorChangeType.New));
                    }
                }
                var methods = monitorInterface.GetAllTransferMethodData();
                if (methods != null)
                {
                    foreach (var method in methods)
                    {
                        PcmServiceEventAggregator.GetEvent<MonitorTransferMethodChanged>().Publish(new DataChangeInfo<TransferMethodData>(method, MonitorChangeType.New));
                    }
                }
                var properties = monitorInterface.GetAllPublicProperties();
                if (properties != null)
                {
                    foreach(var property in properties)
                    {
                        PcmServiceEventAggregator.GetEvent<MonitorPublicPropertyChanged>().Publish(property);
                    }
                }

                TraceInformation("Do initial analysis");
                // Published once, after every collection has been replayed.
                PcmServiceEventAggregator.GetEvent<PcmMonitor.PerformAnalysisEvent>().Publish();
            }
        }

        protected override void RefreshStatus()
        {
            // With no interface the status is null, and null is still published.
            var status = MonitorInterface?.GetPcmoverStatus();
            PcmServiceEventAggregator.GetEvent<PcmoverMonitorUpdateStatusInfo>().Publish(status);
        }

        protected override void SetMonitorFailedState()
        {
            _mon.MonitorState.State = PcmMonitorState.MonitorState.MonitorFailed;
        }
    }
}
