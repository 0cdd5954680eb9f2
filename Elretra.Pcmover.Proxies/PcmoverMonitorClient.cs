/*
 * Exposes the PCmover monitor operations as ordinary method calls. Each query and
 * ConfigureMonitorCallbacks passes its arguments unchanged to the typed WCF channel and returns
 * the reply unchanged, with no caching, retries or checks. An integer handle returned by one query
 * can be passed to another: the int from GetActivityMachineHandle goes to GetMachineData, so
 * getting from an activity to its machine, task or transfer method takes several round trips. The
 * client holds no state of its own beyond the channel and the callback instance given at
 * construction. Because T may be a derived contract, a subclass can reach that contract's extra
 * operations through the same Channel.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Elretra.Pcmover.Contracts;
using Elretra.Service.Contracts;

namespace Elretra.Pcmover.Proxies
{
    /// <summary>
    /// Duplex client of a PCmover monitor endpoint (or of any contract derived from IPcmoverMonitor):
    /// the queries, plus the monitor events delivered to the callback instance. Each member forwards
    /// to Channel. It is a DuplexClientBase: under Mono a plain ClientBase given a callback instance
    /// takes an event that arrives between calls for the next reply.
    /// </summary>
    public class PcmoverMonitorClient<T> : DuplexClientBase<T>, IPcmoverMonitor
        where T : class, IPcmoverMonitor
    {
        /// <summary>
        /// The callback instance receives the service's callbacks, so it must exist before the
        /// channel opens. Opens nothing: callers set credentials and behaviors first, then call Open.
        /// </summary>
        public PcmoverMonitorClient(InstanceContext callbackInstance, Binding binding, EndpointAddress remoteAddress)
            : base(callbackInstance, binding, remoteAddress)
        {
        }

        // IPcmoverQuery
        public ActivityInfo GetActivityInfo(int activityHandle)
        {
            // Each call below blocks until the service replies. No member catches anything, so a
            // service fault or a communication failure reaches the caller as the WCF exception.
            return Channel.GetActivityInfo(activityHandle);
        }

        public int GetActivityMachineHandle(int machineActivityHandle)
        {
            // The int returned is the kind of value that GetMachineData and
            // GetMachineAppInventoryAmount take as machineHandle.
            return Channel.GetActivityMachineHandle(machineActivityHandle);
        }

        public ProgressInfo GetActivityProgressInfo(int activityHandle)
        {
            return Channel.GetActivityProgressInfo(activityHandle);
        }

        public int GetActivityTaskHandle(int taskActivityHandle)
        {
            // The task handle returned here is what GetTaskData, GetTaskSummaryData and
            // GetTaskTransferResult take.
            return Channel.GetActivityTaskHandle(taskActivityHandle);
        }

        public int GetActivityTransferMethodHandle(int transferMethodActivityHandle)
        {
            return Channel.GetActivityTransferMethodHandle(transferMethodActivityHandle);
        }

        public IEnumerable<int> GetActivityTransferMethodHandles(int transferMethodsActivityHandle)
        {
            // The sequence is the reply already deserialized, so enumerating it, even more than
            // once, makes no further call to the service.
            return Channel.GetActivityTransferMethodHandles(transferMethodsActivityHandle);
        }

        public IEnumerable<ActivityInfo> GetAllActivityInfo()
        {
            return Channel.GetAllActivityInfo();
        }

        public IEnumerable<MachineData> GetAllMachineData()
        {
            return Channel.GetAllMachineData();
        }

        public IDictionary<string, string> GetAllPublicProperties()
        {
            // Fetches the whole map in one round trip, where GetPublicProperty costs one round
            // trip for each key.
            return Channel.GetAllPublicProperties();
        }

        public IEnumerable<PcmTaskData> GetAllTaskData()
        {
            return Channel.GetAllTaskData();
        }

        public IEnumerable<TransferMethodData> GetAllTransferMethodData()
        {
            return Channel.GetAllTransferMethodData();
        }

        public AppInventoryStatus GetAppInventoryActivityStatus(int appInventoryActivityHandle)
        {
            return Channel.GetAppInventoryActivityStatus(appInventoryActivityHandle);
        }

        public string GetDownloadManagerEndpointAddress(ServiceType serviceType)
        {
            return Channel.GetDownloadManagerEndpointAddress(serviceType);
        }

        public ExpandSnapshotActivityParameters GetExpandSnapshotActivityParameters(int expandSnapshotActivityHandle)
        {
            return Channel.GetExpandSnapshotActivityParameters(expandSnapshotActivityHandle);
        }

        public FileTransferMethodInfo GetFileTransferMethodInfo(int fileTransferMethodHandle)
        {
            return Channel.GetFileTransferMethodInfo(fileTransferMethodHandle);
        }

        public IEnumerable<ReportData> GetGenerateReportsActivityData(int generateReportsActivityHandle)
        {
            return Channel.GetGenerateReportsActivityData(generateReportsActivityHandle);
        }

        public ImageMapData GetImageTransferMethodInfo(int imageTransferMethodHandle)
        {
            return Channel.GetImageTransferMethodInfo(imageTransferMethodHandle);
        }

        public InitPcmoverData GetInitPcmoverData()
        {
            return Channel.GetInitPcmoverData();
        }

        public AppInventoryAmount? GetMachineAppInventoryAmount(int machineHandle)
        {
            // A null reply passes through as is, so callers must handle the case where no amount
            // is returned.
            return Channel.GetMachineAppInventoryAmount(machineHandle);
        }

        public MachineData GetMachineData(int machineHandle)
        {
            return Channel.GetMachineData(machineHandle);
        }

        public NetworkStatsData GetNetworkStats()
        {
            return Channel.GetNetworkStats();
        }

        public NetworkTransferMethodInfo GetNetworkTransferMethodInfo(int networkTransferMethodHandle)
        {
            return Channel.GetNetworkTransferMethodInfo(networkTransferMethodHandle);
        }

        public PcmoverStatusInfo GetPcmoverStatus()
        {
            return Channel.GetPcmoverStatus();
        }

        public Version GetPcmoverVersion()
        {
            return Channel.GetPcmoverVersion();
        }

        public string GetPublicProperty(string key)
        {
            return Channel.GetPublicProperty(key);
        }

        public PcmTaskData GetTaskData(int taskHandle)
        {
            return Channel.GetTaskData(taskHandle);
        }

        public TaskSummaryData GetTaskSummaryData(int taskHandle, bool regularUsersOnly)
        {
            // regularUsersOnly is sent exactly as given; any filtering by it happens on the
            // service side.
            return Channel.GetTaskSummaryData(taskHandle, regularUsersOnly);
        }

        public TransferProcessResult GetTaskTransferResult(int taskHandle)
        {
            return Channel.GetTaskTransferResult(taskHandle);
        }

        public MachineData GetThisMachine()
        {
            return Channel.GetThisMachine();
        }

        public TransferActivityParameters GetTransferActivityParameters(int transferActivityHandle)
        {
            return Channel.GetTransferActivityParameters(transferActivityHandle);
        }

        public TransferMethodData GetTransferMethodData(int transferMethodHandle)
        {
            return Channel.GetTransferMethodData(transferMethodHandle);
        }

        public TransferSpeeds GetTransferSpeeds(int transferActivityHandle)
        {
            // Takes an activity handle, not a transfer method handle, unlike GetTransferMethodData
            // below.
            return Channel.GetTransferSpeeds(transferActivityHandle);
        }

        public WinUpgradeTransferMethodInfo GetWinUpgradeTransferMethodInfo(int winUpgradeTransferMethodHandle)
        {
            return Channel.GetWinUpgradeTransferMethodInfo(winUpgradeTransferMethodHandle);
        }

        // IPcmoverMonitor
        public void ConfigureMonitorCallbacks(CallbackState monitorCallbackState)
        {
            // Goes over the same duplex channel as the queries, so the service's callbacks reach
            // the callback instance fixed at construction; this method does not touch that
            // instance.
            Channel.ConfigureMonitorCallbacks(monitorCallbackState);
        }
    }
}
