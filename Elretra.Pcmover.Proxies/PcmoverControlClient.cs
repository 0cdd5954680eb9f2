/*
 * Gives a caller one typed object for every IPcmoverControl operation. Each method passes its
 * arguments, unchanged and in the same order, to the base class's Channel and returns the reply as
 * is. Nothing is validated, cached or retried, and no exception is caught, so communication
 * failures and service faults surface at the call site. The handles returned by CreateFillTask and
 * CreateTransferMethod are the ints that the Task, Set and Delete methods take later. Keeping them
 * straight is the caller's job, because the client stores none of them.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Elretra.Pcmover.Contracts;
using Elretra.Service.Contracts;
using Elretra.Tools.Helpers;

namespace Elretra.Pcmover.Proxies
{
    /// <summary>
    /// Duplex client of a PCmover service's control endpoint. The control contract carries the
    /// monitor and query operations too, so this one channel serves all three; each member forwards
    /// to Channel, the query and monitor ones through the monitor client.
    /// </summary>
    public class PcmoverControlClient : PcmoverMonitorClient<IPcmoverControl>, IPcmoverControl
    {
        /// <summary>
        /// The callback instance receives the service's callbacks, so it must exist before the
        /// channel opens. Opens nothing: callers set credentials and behaviors first, then call Open.
        /// </summary>
        public PcmoverControlClient(InstanceContext callbackInstance, Binding binding, EndpointAddress remoteAddress)
            : base(callbackInstance, binding, remoteAddress)
        {
        }

        // IPcmoverControl
        public bool AddRemoteMachine(ConnectableMachine machine, string discoveryId, bool bSecure)
        {
            // The bool reply comes straight from the service. A false result is passed on
            // unchanged and is not turned into an exception.
            return Channel.AddRemoteMachine(machine, discoveryId, bSecure);
        }

        public bool ApplyDataUpdate()
        {
            return Channel.ApplyDataUpdate();
        }

        public bool BecomeController(CallbackState controlCallbackState)
        {
            // Paired with StopBeingController. The CallbackState is forwarded untouched, as in
            // ConfigureControlCallbacks and the monitor contract's ConfigureMonitorCallbacks.
            return Channel.BecomeController(controlCallbackState);
        }

        public AppUpdateData CheckForUpdate()
        {
            return Channel.CheckForUpdate();
        }

        public RebootPendingReasons CheckRebootPending()
        {
            return Channel.CheckRebootPending();
        }

        public void ClearAllProperties()
        {
            Channel.ClearAllProperties();
        }

        public bool ConfigureAppInventoryActivity(int appInventoryActivityHandle, AppInventoryAmount amount)
        {
            return Channel.ConfigureAppInventoryActivity(appInventoryActivityHandle, amount);
        }

        public void ConfigureControlCallbacks(CallbackState controlCallbackState)
        {
            Channel.ConfigureControlCallbacks(controlCallbackState);
        }

        public ActivityInfo CreateAppInventoryActivity(int machineHandle, AppInventoryAmount amount)
        {
            return Channel.CreateAppInventoryActivity(machineHandle, amount);
        }

        public ActivityInfo CreateBuildChangeListsActivity(int fillTaskHandle)
        {
            return Channel.CreateBuildChangeListsActivity(fillTaskHandle);
        }

        /// <summary>
        /// The uint result is returned without interpretation; the client does not map it to
        /// success or failure.
        /// </summary>
        public uint CreateCertificate(string serialNumber, string email, string caServer)
        {
            return Channel.CreateCertificate(serialNumber, email, caServer);
        }

        /// <summary>
        /// timeout is an int passed through unchecked, so zero or negative values reach the service
        /// as they are. Each entry of transferMethodHandles is an int of the kind
        /// CreateTransferMethod returns.
        /// </summary>
        public ActivityInfo CreateDiscoveryActivity(IEnumerable<int> transferMethodHandles, int timeout, string discoveryId)
        {
            return Channel.CreateDiscoveryActivity(transferMethodHandles, timeout, discoveryId);
        }

        public ActivityInfo CreateExpandSnapshotActivity(ExpandSnapshotActivityParameters esaParameters)
        {
            return Channel.CreateExpandSnapshotActivity(esaParameters);
        }

        /// <summary>
        /// Returns the new task's handle as a bare int. This value is what
        /// TransferActivityParameters.FillTaskHandle, CreateBuildChangeListsActivity,
        /// CreateSaveMovingVanActivity and the Task methods with a fillTaskHandle parameter take.
        /// selectionRoots is sent untouched, null included.
        /// </summary>
        public int CreateFillTask(int oldMachineHandle, int newMachineHandle, int transferMethodHandle, string selectionRoots)
        {
            return Channel.CreateFillTask(oldMachineHandle, newMachineHandle, transferMethodHandle, selectionRoots);
        }

        public ActivityInfo CreateGenerateReportsActivity(int taskHandle, IEnumerable<ReportData> reports)
        {
            return Channel.CreateGenerateReportsActivity(taskHandle, reports);
        }

        public ActivityInfo CreateGetSnapshotActivity(int transferMethodHandle)
        {
            return Channel.CreateGetSnapshotActivity(transferMethodHandle);
        }

        public ActivityInfo CreateListenActivity(IEnumerable<int> transferMethodHandles, string discoveryId)
        {
            return Channel.CreateListenActivity(transferMethodHandles, discoveryId);
        }

        public ActivityInfo CreateLoadMovingJournalActivity(int transferMethodHandle)
        {
            return Channel.CreateLoadMovingJournalActivity(transferMethodHandle);
        }

        public ActivityInfo CreateSaveMovingVanActivity(int fileTransferMethodHandle, int fillTaskHandle)
        {
            return Channel.CreateSaveMovingVanActivity(fileTransferMethodHandle, fillTaskHandle);
        }

        public ActivityInfo CreateSaveSnapshotActivity(int fileTransferMethodHandle, int machineHandle)
        {
            return Channel.CreateSaveSnapshotActivity(fileTransferMethodHandle, machineHandle);
        }

        /// <summary>
        /// The client fills in nothing. A freshly built TransferActivityParameters therefore sends
        /// 0 for both handles and false for AllowUndo unless the caller sets them.
        /// </summary>
        public ActivityInfo CreateTransferActivity(TransferActivityParameters transferActivityParameters)
        {
            return Channel.CreateTransferActivity(transferActivityParameters);
        }

        /// <summary>
        /// Returns the new transfer method's handle. The same int is what the
        /// Set...TransferMethodInfo methods, GetSslInfo, CreateGetSnapshotActivity and
        /// TransferActivityParameters.TransferMethodHandle take.
        /// </summary>
        public int CreateTransferMethod(TransferMethodEnum tm)
        {
            return Channel.CreateTransferMethod(tm);
        }

        public ActivityInfo CreateUndoActivity()
        {
            return Channel.CreateUndoActivity();
        }

        /// <summary>
        /// Each handle space (activity, machine, task, transfer method) has its own Delete method.
        /// None of them checks which kind of handle it was given, and each reports only through its
        /// bool reply.
        /// </summary>
        public bool DeleteActivity(int activityHandle)
        {
            return Channel.DeleteActivity(activityHandle);
        }

        public bool DeleteMachine(int machineHandle)
        {
            return Channel.DeleteMachine(machineHandle);
        }

        public bool DeleteTask(int taskHandle)
        {
            return Channel.DeleteTask(taskHandle);
        }

        public bool DeleteTransferMethod(int transferMethodHandle)
        {
            return Channel.DeleteTransferMethod(transferMethodHandle);
        }

        /// <summary>
        /// The dictionary arrives already deserialized. Changing it on the client sends nothing
        /// back; SetControllerProperty does that, one key at a time.
        /// </summary>
        public IDictionary<string, string> GetAllControllerProperties()
        {
            return Channel.GetAllControllerProperties();
        }

        public IEnumerable<ConnectableMachine> GetConnectableMachines(int discoveryActivityHandle)
        {
            return Channel.GetConnectableMachines(discoveryActivityHandle);
        }

        public ConnectionPolicyMethods GetConnectionPolicyMethods()
        {
            return Channel.GetConnectionPolicyMethods();
        }

        public string GetControllerProperty(string key)
        {
            return Channel.GetControllerProperty(key);
        }

        public string GetDefaultCertificateName()
        {
            return Channel.GetDefaultCertificateName();
        }

        public IEnumerable<TransferMethodEnum> GetDiscoveryTransferMethods()
        {
            return Channel.GetDiscoveryTransferMethods();
        }

        public EngineLogData GetEngineLogData()
        {
            return Channel.GetEngineLogData();
        }

        public string GetLastSerialNumber()
        {
            return Channel.GetLastSerialNumber();
        }

        public SslInfo GetLocalSslInfo()
        {
            return Channel.GetLocalSslInfo();
        }

        public IEnumerable<NetworkInfo> GetNetworkInfos()
        {
            return Channel.GetNetworkInfos();
        }

        /// <summary>
        /// The policy is read and written in pages. GetPolicy takes a RequestedPage, and SetPolicy
        /// sends one piece at a time with the full size and first and last flags. The client keeps
        /// no paging state, so any order between pages rests with the caller.
        /// </summary>
        public string GetPolicy(RequestedPage page)
        {
            return Channel.GetPolicy(page);
        }

        public SecurityProductsData GetSecurityProducts()
        {
            return Channel.GetSecurityProducts();
        }

        public SerialNumberInfo GetSerialNumberInfo(string serialNumber)
        {
            return Channel.GetSerialNumberInfo(serialNumber);
        }

        public SslInfo GetSslInfo(int networkTransferMethodHandle)
        {
            return Channel.GetSslInfo(networkTransferMethodHandle);
        }

        public DateTime GetUndoTime()
        {
            return Channel.GetUndoTime();
        }

        public uint GetValidNetworkAdapterCount()
        {
            return Channel.GetValidNetworkAdapterCount();
        }

        public string GetWindowsOld()
        {
            return Channel.GetWindowsOld();
        }

        /// <summary>
        /// InitPcmoverData carries the edition and the policy file. The PcmoverState reply is
        /// returned as is; ShutdownPcmoverApp returns the same type.
        /// </summary>
        public PcmoverState InitPcmoverApp(InitPcmoverData data)
        {
            return Channel.InitPcmoverApp(data);
        }

        public bool LaunchStartupAutoRun()
        {
            return Channel.LaunchStartupAutoRun();
        }

        /// <summary>
        /// Each call returns one page, selected by RequestedPage, exactly as received. The client
        /// never fetches further pages, and the same holds for MachineGetCategories,
        /// TaskGetApplications and TaskGetCategories.
        /// </summary>
        public IEnumerable<ApplicationData> MachineGetApplications(int machineHandle, GetApplicationsParameters parameters, RequestedPage page)
        {
            return Channel.MachineGetApplications(machineHandle, parameters, page);
        }

        public IEnumerable<CategoryDefinition> MachineGetCategories(int machineHandle, CategoryParameters categoryParameters, RequestedPage page)
        {
            return Channel.MachineGetCategories(machineHandle, categoryParameters, page);
        }

        public MachineDriveInfo MachineGetDriveInfo(int machineHandle)
        {
            return Channel.MachineGetDriveInfo(machineHandle);
        }

        public IEnumerable<DriveSpaceData> MachineGetDriveSpace(int machineHandle)
        {
            return Channel.MachineGetDriveSpace(machineHandle);
        }

        public IEnumerable<ApplicationData> MachineGetMicrosoftOfficeTrialApps(int machineHandle, GetApplicationsParameters parameters)
        {
            return Channel.MachineGetMicrosoftOfficeTrialApps(machineHandle, parameters);
        }

        public bool MarkUserDeferredComplete(string userName, string userSid)
        {
            return Channel.MarkUserDeferredComplete(userName, userSid);
        }

        /// <summary>
        /// delay is a uint, so a negative delay cannot be passed.
        /// </summary>
        public bool Reboot(uint delay)
        {
            return Channel.Reboot(delay);
        }

        public bool RefreshNetworkAdapters()
        {
            return Channel.RefreshNetworkAdapters();
        }

        public TestResultData RunTest(TestParameterData p)
        {
            return Channel.RunTest(p);
        }

        /// <summary>
        /// Answers a callback that the service is waiting on. replyHandle and reply are plain ints
        /// forwarded unchanged. PcmoverStatusInfo.NumCallbacksPending, read through
        /// GetPcmoverStatus, holds the count of callbacks that wait for an answer.
        /// </summary>
        public void SendCallbackReply(int replyHandle, int reply)
        {
            Channel.SendCallbackReply(replyHandle, reply);
        }

        /// <summary>
        /// The matching reads are GetControllerProperty and GetAllControllerProperties. Public
        /// properties have their own pair: SetPublicProperty here and GetPublicProperty on the
        /// query contract.
        /// </summary>
        public void SetControllerProperty(string key, string value)
        {
            Channel.SetControllerProperty(key, value);
        }

        public bool SetDirection(ConnectableMachine remoteMachine)
        {
            return Channel.SetDirection(remoteMachine);
        }

        public void SetEngineLogData(EngineLogData data)
        {
            Channel.SetEngineLogData(data);
        }

        public bool SetFileTransferMethodInfo(int fileTransferMethodHandle, FileTransferMethodInfo info)
        {
            return Channel.SetFileTransferMethodInfo(fileTransferMethodHandle, info);
        }

        public bool SetImageTransferMethodInfo(int imageTransferMethodHandle, ImageMapData imageMapData)
        {
            return Channel.SetImageTransferMethodInfo(imageTransferMethodHandle, imageMapData);
        }

        public bool SetNetworkTransferMethodInfo(int networkTransferMethodHandle, NetworkTransferMethodInfo info)
        {
            return Channel.SetNetworkTransferMethodInfo(networkTransferMethodHandle, info);
        }

        /// <summary>
        /// firstPage and lastPage are adjacent bools, so swapping them at a call site compiles
        /// without any warning.
        /// </summary>
        public bool SetPolicy(string p, int fullSize, bool firstPage, bool lastPage)
        {
            return Channel.SetPolicy(p, fullSize, firstPage, lastPage);
        }

        public void SetProductCulture(string language, string country)
        {
            Channel.SetProductCulture(language, country);
        }

        public bool SetProxyAuth(string proxy, string username, string Password)
        {
            return Channel.SetProxyAuth(proxy, username, Password);
        }

        /// <summary>
        /// The keys for this call are the constants in PublicProperties, and
        /// PcmoverProperties.TrueFalseValue writes boolean values. For example,
        /// SetPublicProperty(PublicProperties.IsSingleMachineModeProperty,
        /// PcmoverProperties.TrueFalseValue(true)) sends the key with the string "true".
        /// </summary>
        public void SetPublicProperty(string key, string value)
        {
            Channel.SetPublicProperty(key, value);
        }

        public bool SetWinUpgradeTransferMethodInfo(int winUpgradeTransferMethodHandle, WinUpgradeTransferMethodInfo info)
        {
            return Channel.SetWinUpgradeTransferMethodInfo(winUpgradeTransferMethodHandle, info);
        }

        /// <summary>
        /// terminateService is forwarded as given. This method does not close the client channel,
        /// so the proxy stays open on this side after the call returns.
        /// </summary>
        public PcmoverState ShutdownPcmoverApp(bool terminateService)
        {
            return Channel.ShutdownPcmoverApp(terminateService);
        }

        public ActivityInfo StartActivity(int activityHandle)
        {
            return Channel.StartActivity(activityHandle);
        }

        public ActivityInfo StopActivity(int activityHandle)
        {
            return Channel.StopActivity(activityHandle);
        }

        /// <summary>
        /// Ends what BecomeController started. It returns nothing, unlike BecomeController's bool,
        /// so only a fault would signal a problem.
        /// </summary>
        public void StopBeingController()
        {
            Channel.StopBeingController();
        }

        public bool SuspendSleep(bool suspend)
        {
            return Channel.SuspendSleep(suspend);
        }

        /// <summary>
        /// This method, the other TaskChange methods, TaskRemoveRedirection, TaskSetUserPassword
        /// and TaskSwapItemFilters all return the service's CustomizationData reply untouched. The
        /// client merges none of it into state of its own.
        /// </summary>
        public CustomizationData TaskChangeApplicationData(int taskHandle, ApplicationData data)
        {
            return Channel.TaskChangeApplicationData(taskHandle, data);
        }

        /// <summary>
        /// All eight arguments are forwarded by position with no checks. userSelected is a bool?,
        /// so a null is sent as null and is not turned into false. isContainer and
        /// containerAllAppsOnly are both plain bools, so swapping them at a call site still
        /// compiles.
        /// </summary>
        public CustomizationData TaskChangeContainerData(int taskHandle, ItemType type, string containerPath, string itemName, bool isContainer, bool? userSelected, string target, bool containerAllAppsOnly)
        {
            return Channel.TaskChangeContainerData(taskHandle, type, containerPath, itemName, isContainer, userSelected, target, containerAllAppsOnly);
        }

        public CustomizationData TaskChangeDriveMapping(int taskHandle, DrivePair drivePair)
        {
            return Channel.TaskChangeDriveMapping(taskHandle, drivePair);
        }

        public CustomizationData TaskChangeItemFilter(int taskHandle, ItemType type, int index, ItemFilterData filter)
        {
            return Channel.TaskChangeItemFilter(taskHandle, type, index, filter);
        }

        /// <summary>
        /// MigrationItems is a Flags enum, so several kinds combine into one value by bitwise OR.
        /// MigrationItems.None, which is 0, sends no kind at all.
        /// </summary>
        public CustomizationData TaskChangeMigrationItems(int fillTaskHandle, MigrationItems items)
        {
            return Channel.TaskChangeMigrationItems(fillTaskHandle, items);
        }

        public CustomizationData TaskChangeMiscSetting(int fillTaskHandle, MiscSettingData setting)
        {
            return Channel.TaskChangeMiscSetting(fillTaskHandle, setting);
        }

        public CustomizationData TaskChangeUserMapping(int taskHandle, UserMapping userMapping)
        {
            return Channel.TaskChangeUserMapping(taskHandle, userMapping);
        }

        /// <summary>
        /// applicationId is a ulong, unlike the int handles used everywhere else.
        /// </summary>
        public ApplicationData TaskGetApplicationData(int taskHandle, ulong applicationId)
        {
            return Channel.TaskGetApplicationData(taskHandle, applicationId);
        }

        public IEnumerable<ApplicationData> TaskGetApplications(int taskHandle, GetApplicationsParameters parameters, RequestedPage page)
        {
            return Channel.TaskGetApplications(taskHandle, parameters, page);
        }

        public AuthorizationInfo TaskGetAuthorizationInfo(int taskHandle)
        {
            return Channel.TaskGetAuthorizationInfo(taskHandle);
        }

        public IEnumerable<TransferrableCategoryDefinition> TaskGetCategories(int taskHandle, CategoryParameters categoryParameters, RequestedPage page)
        {
            return Channel.TaskGetCategories(taskHandle, categoryParameters, page);
        }

        public DriveData TaskGetDriveData(int taskHandle)
        {
            return Channel.TaskGetDriveData(taskHandle);
        }

        public IEnumerable<ItemFilterData> TaskGetItemFilters(int taskHandle, ItemType type)
        {
            return Channel.TaskGetItemFilters(taskHandle, type);
        }

        /// <summary>
        /// The nullable reply lets the service answer with no value. null is not the same as
        /// MigrationItems.None, which is a real value of 0, so callers must test HasValue before
        /// reading the flags.
        /// </summary>
        public MigrationItems? TaskGetMigrationItems(int fillTaskHandle)
        {
            return Channel.TaskGetMigrationItems(fillTaskHandle);
        }

        public MiscSettingsData TaskGetMiscSettings(int fillTaskHandle)
        {
            return Channel.TaskGetMiscSettings(fillTaskHandle);
        }

        public IEnumerable<string> TaskGetRedistPackages(int unloadTaskHandle)
        {
            return Channel.TaskGetRedistPackages(unloadTaskHandle);
        }

        public TaskStats TaskGetStats(int taskHandle, bool includeDriveSpace)
        {
            return Channel.TaskGetStats(taskHandle, includeDriveSpace);
        }

        public TransferContainerData TaskGetTransferContainerData(int taskHandle, ItemType type, CategoryDefinition category, string path, CountDetail countDetail, RequestedPage page)
        {
            return Channel.TaskGetTransferContainerData(taskHandle, type, category, path, countDetail, page);
        }

        /// <summary>
        /// The arguments are forwarded by position. includeTargets and allAppsOnly are adjacent
        /// bools, so a transposed pair compiles but sends a different request to the service.
        /// </summary>
        public TransferrableContainerData TaskGetTransferrableContainerData(int taskHandle, ItemType type, string path, bool withinBranch, CountDetail countDetail, bool includeTargets, bool allAppsOnly, RequestedPage page)
        {
            return Channel.TaskGetTransferrableContainerData(taskHandle, type, path, withinBranch, countDetail, includeTargets, allAppsOnly, page);
        }

        /// <summary>
        /// regularUsersOnly is forwarded as given, like the flag of the same name on the query
        /// contract's GetTaskSummaryData.
        /// </summary>
        public UserMappings TaskGetUserMappings(int taskHandle, bool regularUsersOnly)
        {
            return Channel.TaskGetUserMappings(taskHandle, regularUsersOnly);
        }

        public FinishTransferData TaskPerformPostTransferActions(int taskHandle, bool dlmgrReboot)
        {
            return Channel.TaskPerformPostTransferActions(taskHandle, dlmgrReboot);
        }

        public bool TaskPrepareAuthorization(int taskHandle, AuthorizationRequestData authRequest)
        {
            return Channel.TaskPrepareAuthorization(taskHandle, authRequest);
        }

        /// <summary>
        /// Identifies the item with the same arguments as TaskChangeContainerData, minus
        /// userSelected and target.
        /// </summary>
        public CustomizationData TaskRemoveRedirection(int taskHandle, ItemType type, string containerPath, string itemName, bool isContainer, bool containerAllAppsOnly)
        {
            return Channel.TaskRemoveRedirection(taskHandle, type, containerPath, itemName, isContainer, containerAllAppsOnly);
        }

        public bool TaskSendAlert(int taskHandle, TaskAlertData alertData)
        {
            return Channel.TaskSendAlert(taskHandle, alertData);
        }

        public CustomizationData TaskSetUserPassword(int taskHandle, UserDetail user, string password)
        {
            return Channel.TaskSetUserPassword(taskHandle, user, password);
        }

        public bool TaskSetVanPassword(int taskHandle, string password)
        {
            return Channel.TaskSetVanPassword(taskHandle, password);
        }

        /// <summary>
        /// index1 and index2 are forwarded unchecked, so equal or out-of-range positions are left
        /// to the service. They index the filters of the given ItemType, the list that
        /// TaskGetItemFilters returns and TaskChangeItemFilter addresses by index.
        /// </summary>
        public CustomizationData TaskSwapItemFilters(int taskHandle, ItemType type, int index1, int index2)
        {
            return Channel.TaskSwapItemFilters(taskHandle, type, index1, index2);
        }

        /// <summary>
        /// Like every member above, this method returns the channel's reply without catching
        /// faults.
        /// </summary>
        public bool TaskUploadApplicationReport(int taskHandle)
        {
            return Channel.TaskUploadApplicationReport(taskHandle);
        }
    }
}
