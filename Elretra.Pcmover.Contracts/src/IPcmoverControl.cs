/*
 * Adds the control operations of a PCmover service to those of IPcmoverMonitor, over a WCF
 * contract that requires a session and pairs it with an IPcmoverControlCallback channel. Most work
 * follows one pattern: Create calls return an int handle or an ActivityInfo for a transfer method,
 * task or activity. Later calls configure or query that object by its handle, StartActivity and
 * StopActivity run an activity, and a Delete call removes the object. Task calls read and change a
 * task's customization, mostly answering with CustomizationData, and the list queries take a
 * RequestedPage.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Elretra.Service.Contracts;
using Elretra.Tools.Helpers;

namespace Elretra.Pcmover.Contracts
{
    /// <summary>
    /// Drives a PCmover service. One client at a time is the controller: the others' control calls
    /// fail, and the engine's prompts (ui*) go to the controller, which answers them through
    /// SendCallbackReply.
    /// </summary>
    [ServiceContract(Namespace = "http://elretra.com/services/contracts/v2.0041", CallbackContract = typeof(IPcmoverControlCallback), SessionMode = SessionMode.Required)]
    public interface IPcmoverControl : IPcmoverMonitor
    {
        /// <summary>
        /// The machine is one returned by GetConnectableMachines, and discoveryId shares its name
        /// and type with the parameter of CreateDiscoveryActivity and CreateListenActivity.
        /// </summary>
        [OperationContract]
        bool AddRemoteMachine(ConnectableMachine machine, string discoveryId, bool bSecure);

        [OperationContract]
        bool ApplyDataUpdate();

        /// <summary>
        /// Makes the calling session the controller, so a client makes this call before the other
        /// control calls. StopBeingController gives control up, and ConfigureControlCallbacks takes
        /// the same kind of CallbackState later.
        /// </summary>
        [OperationContract]
        bool BecomeController(CallbackState controlCallbackState);

        [OperationContract]
        AppUpdateData CheckForUpdate();

        [OperationContract]
        RebootPendingReasons CheckRebootPending();

        [OperationContract]
        void ClearAllProperties();

        /// <summary>
        /// Takes an activity handle, such as the Handle of the ActivityInfo from
        /// CreateAppInventoryActivity. The AppInventoryAmount set here is the type
        /// AppInventoryStatus reports as Configuration.
        /// </summary>
        [OperationContract]
        bool ConfigureAppInventoryActivity(int appInventoryActivityHandle, AppInventoryAmount amount);

        [OperationContract]
        void ConfigureControlCallbacks(CallbackState controlCallbackState);

        [OperationContract]
        ActivityInfo CreateAppInventoryActivity(int machineHandle, AppInventoryAmount amount);

        /// <summary>
        /// fillTaskHandle, here and in the Task calls that name it, is the int CreateFillTask
        /// returns.
        /// </summary>
        [OperationContract]
        ActivityInfo CreateBuildChangeListsActivity(int fillTaskHandle);

        [OperationContract]
        uint CreateCertificate(string serialNumber, string email, string caServer);

        /// <summary>
        /// transferMethodHandles are handles of the kind CreateTransferMethod returns, whereas
        /// GetDiscoveryTransferMethods lists TransferMethodEnum kinds, not handles.
        /// </summary>
        [OperationContract]
        ActivityInfo CreateDiscoveryActivity(IEnumerable<int> transferMethodHandles, int timeout, string discoveryId);

        [OperationContract]
        ActivityInfo CreateExpandSnapshotActivity(ExpandSnapshotActivityParameters esaParameters);

        /// <summary>
        /// Unlike the activity creators, this returns a bare int: a task handle built from two
        /// machine handles and one transfer method handle, which DeleteTask removes.
        /// </summary>
        [OperationContract]
        int CreateFillTask(int oldMachineHandle, int newMachineHandle, int transferMethodHandle, string selectionRoots);

        [OperationContract]
        ActivityInfo CreateGenerateReportsActivity(int taskHandle, IEnumerable<ReportData> reports);

        [OperationContract]
        ActivityInfo CreateGetSnapshotActivity(int transferMethodHandle);

        [OperationContract]
        ActivityInfo CreateListenActivity(IEnumerable<int> transferMethodHandles, string discoveryId);

        [OperationContract]
        ActivityInfo CreateLoadMovingJournalActivity(int transferMethodHandle);

        /// <summary>
        /// Takes a file transfer method handle, the sort SetFileTransferMethodInfo configures,
        /// together with a fill task handle.
        /// </summary>
        [OperationContract]
        ActivityInfo CreateSaveMovingVanActivity(int fileTransferMethodHandle, int fillTaskHandle);

        [OperationContract]
        ActivityInfo CreateSaveSnapshotActivity(int fileTransferMethodHandle, int machineHandle);

        [OperationContract]
        ActivityInfo CreateTransferActivity(TransferActivityParameters transferActivityParameters);

        /// <summary>
        /// Returns the handle that the Set...TransferMethodInfo calls, GetSslInfo, the discovery
        /// and listen activities and DeleteTransferMethod take; the enum picks the kind.
        /// </summary>
        [OperationContract]
        int CreateTransferMethod(TransferMethodEnum tm);

        [OperationContract]
        ActivityInfo CreateUndoActivity();

        /// <summary>
        /// Each handle kind has its own Delete call: activity, machine, task and transfer method.
        /// </summary>
        [OperationContract]
        bool DeleteActivity(int activityHandle);

        [OperationContract]
        bool DeleteMachine(int machineHandle);

        [OperationContract]
        bool DeleteTask(int taskHandle);

        [OperationContract]
        bool DeleteTransferMethod(int transferMethodHandle);

        [OperationContract]
        IDictionary<string, string> GetAllControllerProperties();

        /// <summary>
        /// discoveryActivityHandle is an activity handle such as CreateDiscoveryActivity's
        /// ActivityInfo carries, and the results feed AddRemoteMachine and SetDirection.
        /// </summary>
        [OperationContract]
        IEnumerable<ConnectableMachine> GetConnectableMachines(int discoveryActivityHandle);

        [OperationContract]
        ConnectionPolicyMethods GetConnectionPolicyMethods();

        [OperationContract]
        string GetControllerProperty(string key);

        [OperationContract]
        string GetDefaultCertificateName();

        [OperationContract]
        IEnumerable<TransferMethodEnum> GetDiscoveryTransferMethods();

        [OperationContract]
        EngineLogData GetEngineLogData();

        [OperationContract]
        string GetLastSerialNumber();

        [OperationContract]
        SslInfo GetLocalSslInfo();

        [OperationContract]
        IEnumerable<NetworkInfo> GetNetworkInfos();

        [OperationContract]
        string GetPolicy(RequestedPage page);

        [OperationContract]
        SecurityProductsData GetSecurityProducts();

        [OperationContract]
        SerialNumberInfo GetSerialNumberInfo(string serialNumber);

        [OperationContract]
        SslInfo GetSslInfo(int networkTransferMethodHandle);

        [OperationContract]
        DateTime GetUndoTime();

        [OperationContract]
        uint GetValidNetworkAdapterCount();

        [OperationContract]
        string GetWindowsOld();

        /// <summary>
        /// InitPcmoverApp and ShutdownPcmoverApp both answer with a PcmoverState.
        /// </summary>
        [OperationContract]
        PcmoverState InitPcmoverApp(InitPcmoverData data);

        [OperationContract]
        bool LaunchStartupAutoRun();

        /// <summary>
        /// Machine queries take a machine handle and task queries a task handle, and the list
        /// queries of both take a RequestedPage.
        /// </summary>
        [OperationContract]
        IEnumerable<ApplicationData> MachineGetApplications(int machineHandle, GetApplicationsParameters parameters, RequestedPage page);

        [OperationContract]
        IEnumerable<CategoryDefinition> MachineGetCategories(int machineHandle, CategoryParameters categoryParameters, RequestedPage page);

        [OperationContract]
        MachineDriveInfo MachineGetDriveInfo(int machineHandle);

        [OperationContract]
        IEnumerable<DriveSpaceData> MachineGetDriveSpace(int machineHandle);

        [OperationContract]
        IEnumerable<ApplicationData> MachineGetMicrosoftOfficeTrialApps(int machineHandle, GetApplicationsParameters parameters);

        [OperationContract]
        bool MarkUserDeferredComplete(string userName, string userSid);

        [OperationContract]
        bool Reboot(uint delay);

        [OperationContract]
        bool RefreshNetworkAdapters();

        [OperationContract]
        TestResultData RunTest(TestParameterData p);

        /// <summary>
        /// replyHandle and reply are both ints, and the prompts being answered arrive over the
        /// IPcmoverControlCallback channel.
        /// </summary>
        [OperationContract]
        void SendCallbackReply(int replyHandle, int reply);

        [OperationContract]
        void SetControllerProperty(string key, string value);

        [OperationContract]
        bool SetDirection(ConnectableMachine remoteMachine);

        [OperationContract]
        void SetEngineLogData(EngineLogData data);

        /// <summary>
        /// Each transfer method kind has its own setter, each taking the handle
        /// CreateTransferMethod returned.
        /// </summary>
        [OperationContract]
        bool SetFileTransferMethodInfo(int fileTransferMethodHandle, FileTransferMethodInfo info);

        [OperationContract]
        bool SetImageTransferMethodInfo(int imageTransferMethodHandle, ImageMapData imageMapData);

        [OperationContract]
        bool SetNetworkTransferMethodInfo(int networkTransferMethodHandle, NetworkTransferMethodInfo info);

        [OperationContract]
        bool SetPolicy(string p, int fullSize, bool firstPage, bool lastPage);

        [OperationContract]
        void SetProductCulture(string language, string country);

        [OperationContract]
        bool SetProxyAuth(string proxy, string username, string Password);

        [OperationContract]
        void SetPublicProperty(string key, string value);

        [OperationContract]
        bool SetWinUpgradeTransferMethodInfo(int winUpgradeTransferMethodHandle, WinUpgradeTransferMethodInfo info);

        [OperationContract]
        PcmoverState ShutdownPcmoverApp(bool terminateService);

        /// <summary>
        /// StartActivity and StopActivity answer with an ActivityInfo for the activity, as the
        /// Create calls do.
        /// </summary>
        [OperationContract]
        ActivityInfo StartActivity(int activityHandle);

        [OperationContract]
        ActivityInfo StopActivity(int activityHandle);

        [OperationContract]
        void StopBeingController();

        [OperationContract]
        bool SuspendSleep(bool suspend);

        [OperationContract]
        CustomizationData TaskChangeApplicationData(int taskHandle, ApplicationData data);

        /// <summary>
        /// userSelected is a bool?, so a caller can pass null as a third value besides true and
        /// false.
        /// </summary>
        [OperationContract]
        CustomizationData TaskChangeContainerData(int taskHandle, ItemType type, string containerPath, string itemName, bool isContainer, bool? userSelected, string target, bool containerAllAppsOnly);

        [OperationContract]
        CustomizationData TaskChangeDriveMapping(int taskHandle, DrivePair drivePair);

        /// <summary>
        /// index is a position in the list TaskGetItemFilters returns for the same ItemType, and
        /// TaskSwapItemFilters takes two such positions.
        /// </summary>
        [OperationContract]
        CustomizationData TaskChangeItemFilter(int taskHandle, ItemType type, int index, ItemFilterData filter);

        [OperationContract]
        CustomizationData TaskChangeMigrationItems(int fillTaskHandle, MigrationItems items);

        [OperationContract]
        CustomizationData TaskChangeMiscSetting(int fillTaskHandle, MiscSettingData setting);

        [OperationContract]
        CustomizationData TaskChangeUserMapping(int taskHandle, UserMapping userMapping);

        [OperationContract]
        ApplicationData TaskGetApplicationData(int taskHandle, ulong applicationId);

        [OperationContract]
        IEnumerable<ApplicationData> TaskGetApplications(int taskHandle, GetApplicationsParameters parameters, RequestedPage page);

        [OperationContract]
        AuthorizationInfo TaskGetAuthorizationInfo(int taskHandle);

        [OperationContract]
        IEnumerable<TransferrableCategoryDefinition> TaskGetCategories(int taskHandle, CategoryParameters categoryParameters, RequestedPage page);

        [OperationContract]
        DriveData TaskGetDriveData(int taskHandle);

        [OperationContract]
        IEnumerable<ItemFilterData> TaskGetItemFilters(int taskHandle, ItemType type);

        [OperationContract]
        MigrationItems? TaskGetMigrationItems(int fillTaskHandle);

        [OperationContract]
        MiscSettingsData TaskGetMiscSettings(int fillTaskHandle);

        [OperationContract]
        IEnumerable<string> TaskGetRedistPackages(int unloadTaskHandle);

        [OperationContract]
        TaskStats TaskGetStats(int taskHandle, bool includeDriveSpace);

        /// <summary>
        /// Both container queries are paged, and the transferrable one adds withinBranch,
        /// includeTargets and allAppsOnly.
        /// </summary>
        [OperationContract]
        TransferContainerData TaskGetTransferContainerData(int taskHandle, ItemType type, CategoryDefinition category, string path, CountDetail countDetail, RequestedPage page);

        [OperationContract]
        TransferrableContainerData TaskGetTransferrableContainerData(int taskHandle, ItemType type, string path, bool withinBranch, CountDetail countDetail, bool includeTargets, bool allAppsOnly, RequestedPage page);

        [OperationContract]
        UserMappings TaskGetUserMappings(int taskHandle, bool regularUsersOnly);

        [OperationContract]
        FinishTransferData TaskPerformPostTransferActions(int taskHandle, bool dlmgrReboot);

        [OperationContract]
        bool TaskPrepareAuthorization(int taskHandle, AuthorizationRequestData authRequest);

        /// <summary>
        /// Names an item by the same type, containerPath, itemName, isContainer and
        /// containerAllAppsOnly that TaskChangeContainerData takes.
        /// </summary>
        [OperationContract]
        CustomizationData TaskRemoveRedirection(int taskHandle, ItemType type, string containerPath, string itemName, bool isContainer, bool containerAllAppsOnly);

        [OperationContract]
        bool TaskSendAlert(int taskHandle, TaskAlertData alertData);

        [OperationContract]
        CustomizationData TaskSetUserPassword(int taskHandle, UserDetail user, string password);

        [OperationContract]
        bool TaskSetVanPassword(int taskHandle, string password);

        /// <summary>
        /// Swaps two filters by their positions in TaskGetItemFilters' list for type, and like the
        /// other customization calls returns CustomizationData.
        /// </summary>
        [OperationContract]
        CustomizationData TaskSwapItemFilters(int taskHandle, ItemType type, int index1, int index2);

        /// <summary>
        /// Returns only a bool, like TaskSendAlert and TaskSetVanPassword, rather than
        /// CustomizationData.
        /// </summary>
        [OperationContract]
        bool TaskUploadApplicationReport(int taskHandle);
    }
}
