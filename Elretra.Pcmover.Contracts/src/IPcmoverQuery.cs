/*
 * Declares the read-only WCF operations that a client calls to inspect a PCmover service; the
 * monitor contract extends it. Objects are named by int handles. List calls such as
 * GetAllActivityInfo or GetAllTaskData return the records, and per-handle calls then fetch details
 * or follow a link from one handle space to another, for example from an activity to its machine
 * or task. No operation sets IsOneWay, so each is a request-reply call, and its result or fault
 * comes back to the caller.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Elretra.Service.Contracts;

namespace Elretra.Pcmover.Contracts
{
    /// <summary>
    /// Read-only queries of a PCmover service: its state, and the activities, machines, tasks and
    /// transfer methods it holds, each known by an int handle.
    /// </summary>
    [ServiceContract(Namespace = "http://elretra.com/services/contracts/v2.0041")]
    public interface IPcmoverQuery
    {
        [OperationContract]
        ActivityInfo GetActivityInfo(int activityHandle);

        /// <summary>
        /// The argument is an activity handle and the result is a machine handle. Both are plain
        /// ints, so mixing up the two spaces compiles. The result is the kind of handle that
        /// GetMachineData and GetMachineAppInventoryAmount take.
        /// </summary>
        [OperationContract]
        int GetActivityMachineHandle(int machineActivityHandle);

        [OperationContract]
        ProgressInfo GetActivityProgressInfo(int activityHandle);

        [OperationContract]
        int GetActivityTaskHandle(int taskActivityHandle);

        [OperationContract]
        int GetActivityTransferMethodHandle(int transferMethodActivityHandle);

        /// <summary>
        /// The sequence is serialized by the data contract serializer, so the client receives the
        /// handles already materialized, not a lazy query.
        /// </summary>
        [OperationContract]
        IEnumerable<int> GetActivityTransferMethodHandles(int transferMethodsActivityHandle);

        [OperationContract]
        IEnumerable<ActivityInfo> GetAllActivityInfo();

        [OperationContract]
        IEnumerable<MachineData> GetAllMachineData();

        [OperationContract]
        IDictionary<string, string> GetAllPublicProperties();

        [OperationContract]
        IEnumerable<PcmTaskData> GetAllTaskData();

        [OperationContract]
        IEnumerable<TransferMethodData> GetAllTransferMethodData();

        [OperationContract]
        AppInventoryStatus GetAppInventoryActivityStatus(int appInventoryActivityHandle);

        [OperationContract]
        string GetDownloadManagerEndpointAddress(ServiceType serviceType);

        [OperationContract]
        ExpandSnapshotActivityParameters GetExpandSnapshotActivityParameters(int expandSnapshotActivityHandle);

        [OperationContract]
        FileTransferMethodInfo GetFileTransferMethodInfo(int fileTransferMethodHandle);

        [OperationContract]
        IEnumerable<ReportData> GetGenerateReportsActivityData(int generateReportsActivityHandle);

        [OperationContract]
        ImageMapData GetImageTransferMethodInfo(int imageTransferMethodHandle);

        [OperationContract]
        InitPcmoverData GetInitPcmoverData();

        /// <summary>
        /// The nullable return lets the service answer with no amount at all. Callers must check
        /// HasValue to tell that reply apart from a real AppInventoryAmount.
        /// </summary>
        [OperationContract]
        AppInventoryAmount? GetMachineAppInventoryAmount(int machineHandle);

        [OperationContract]
        MachineData GetMachineData(int machineHandle);

        [OperationContract]
        NetworkStatsData GetNetworkStats();

        [OperationContract]
        NetworkTransferMethodInfo GetNetworkTransferMethodInfo(int networkTransferMethodHandle);

        [OperationContract]
        PcmoverStatusInfo GetPcmoverStatus();

        [OperationContract]
        Version GetPcmoverVersion();

        [OperationContract]
        string GetPublicProperty(string key);

        [OperationContract]
        PcmTaskData GetTaskData(int taskHandle);

        /// <summary>
        /// regularUsersOnly is sent as given. TaskGetUserMappings on the control contract takes a
        /// flag of the same name.
        /// </summary>
        [OperationContract]
        TaskSummaryData GetTaskSummaryData(int taskHandle, bool regularUsersOnly);

        [OperationContract]
        TransferProcessResult GetTaskTransferResult(int taskHandle);

        [OperationContract]
        MachineData GetThisMachine();

        [OperationContract]
        TransferActivityParameters GetTransferActivityParameters(int transferActivityHandle);

        [OperationContract]
        TransferMethodData GetTransferMethodData(int transferMethodHandle);

        [OperationContract]
        TransferSpeeds GetTransferSpeeds(int transferActivityHandle);

        [OperationContract]
        WinUpgradeTransferMethodInfo GetWinUpgradeTransferMethodInfo(int winUpgradeTransferMethodHandle);
    }
}
