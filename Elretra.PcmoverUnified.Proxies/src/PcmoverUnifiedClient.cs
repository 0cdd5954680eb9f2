/*
 * Gathers the pcmover control, controller, monitor and query contracts, the download service's
 * control, monitor and query contracts, and the loader contract behind one client object built on
 * RelayClientBase<IPcmoverUnified>. Each member forwards its arguments unchanged to the inherited
 * Channel and returns the channel's result as is. The class therefore holds no state of its own:
 * no handles, no cached results, no validation. Private properties in each group only retype that
 * same Channel for the contract in use, so every call, whatever its group, goes through one
 * channel object. Exceptions thrown by the channel are not caught here and reach the caller.
 */
using Elretra.Download.Contracts;
using Elretra.Pcmover.Contracts;
using Elretra.PcmoverLoad.Contracts;
using Elretra.PcmoverUnified.Contracts;
using Elretra.Tools.Helpers;
using Elretra.Tools.Helpers.Wcf.AzureRelay;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace Elretra.PcmoverUnified.Proxies
{
    /// <summary>
    /// Members written as IX.Member are explicit interface implementations, callable only through a
    /// reference of that interface type and not on a PcmoverUnifiedClient variable. The five public
    /// methods (ConfigureMonitorCallbacksUnified, GetAvailableContracts, GetDefaultCertificateName,
    /// AddRemoteMachine, SetDirection) can be called directly on the class and also satisfy any
    /// interface member with the same signature.
    /// </summary>
    public class PcmoverUnifiedClient : RelayClientBase<IPcmoverUnified>, IPcmoverUnified
    {
        /// <summary>
        /// Adds no setup; the implicit call to the base class's parameterless constructor does all
        /// channel construction.
        /// </summary>
        public PcmoverUnifiedClient()
        { }
        /// <summary>
        /// Passes the callback InstanceContext, binding and address to the base constructor
        /// unchanged. In WCF the InstanceContext holds the object that receives service-to-client
        /// callbacks on a duplex channel.
        /// </summary>
        public PcmoverUnifiedClient(InstanceContext callbackInstance, System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress) : base(callbackInstance, binding, remoteAddress)
        { }

        /// <summary>
        /// Takes an endpoint configuration name instead of an explicit binding and address, and
        /// passes both arguments to the base constructor unchanged.
        /// </summary>
        public PcmoverUnifiedClient(InstanceContext callbackInstance, string endpointConfigurationName) : base(callbackInstance, endpointConfigurationName)
        { }

        // ITopUnified
        public void ConfigureMonitorCallbacksUnified(Elretra.Service.Contracts.CallbackState state)
        {
            ((ITopUnified)Channel).ConfigureMonitorCallbacksUnified(state);
        }
        /// <summary>
        /// Like ConfigureMonitorCallbacksUnified above, this reaches ITopUnified by casting Channel
        /// inline rather than through a typed property. Nothing is cached, so each call makes a
        /// fresh call on Channel.
        /// </summary>
        public AvailablePcmoverContracts GetAvailableContracts()
        {
            return ((ITopUnified)Channel).GetAvailableContracts();
        }

        //
        // methods for accessing PcmoverControl service
        //
        private IPcmoverControl PcmoverControlChannel { get { return Channel; } }

        /// <summary>
        /// PcmoverControlChannel returns Channel typed as IPcmoverControl without a cast, so
        /// Channel's static type already converts to IPcmoverControl and no second channel is made.
        /// This method returns void, so the channel can report a failure only by throwing.
        /// </summary>
        void IPcmoverControl.SendCallbackReply(int replyHandle, int reply)
        {
            PcmoverControlChannel.SendCallbackReply(replyHandle, reply);
        }
        TestResultData IPcmoverControl.RunTest(Elretra.Pcmover.Contracts.TestParameterData p)
        {
            return PcmoverControlChannel.RunTest(p);
        }
        /// <summary>
        /// The class neither splits nor joins the policy text. It passes p, fullSize and both page
        /// flags exactly as given, so any piecing together across calls is decided by the caller
        /// and the channel.
        /// </summary>
        bool IPcmoverControl.SetPolicy(string p, int fullSize, bool firstPage, bool lastPage)
        {
            return PcmoverControlChannel.SetPolicy(p, fullSize, firstPage, lastPage);
        }
        string IPcmoverControl.GetPolicy(Elretra.Pcmover.Contracts.RequestedPage page)
        {
            return PcmoverControlChannel.GetPolicy(page);
        }
        /// <summary>
        /// The returned PcmoverState is not kept here. Later state has to be read again through the
        /// channel, for example with GetPcmoverStatus in the query group.
        /// </summary>
        PcmoverState IPcmoverControl.InitPcmoverApp(InitPcmoverData data)
        {
            return PcmoverControlChannel.InitPcmoverApp(data);
        }
        /// <summary>
        /// terminateService is forwarded as given. This method does not close or dispose the
        /// client's channel; that is left to whoever owns the client.
        /// </summary>
        PcmoverState IPcmoverControl.ShutdownPcmoverApp(bool terminateService)
        {
            return PcmoverControlChannel.ShutdownPcmoverApp(terminateService);
        }
        /// <summary>
        /// Controller properties are read and written through IPcmoverControl in this group. Public
        /// properties are read through IPcmoverQuery further down, but SetPublicProperty is written
        /// through this control contract.
        /// </summary>
        IDictionary<string, string> IPcmoverControl.GetAllControllerProperties()
        {
            return PcmoverControlChannel.GetAllControllerProperties();
        }
        string IPcmoverControl.GetControllerProperty(string key)
        {
            return PcmoverControlChannel.GetControllerProperty(key);
        }
        void IPcmoverControl.SetControllerProperty(string key, string value)
        {
            PcmoverControlChannel.SetControllerProperty(key, value);
        }
        void IPcmoverControl.SetPublicProperty(string key, string value)
        {
            PcmoverControlChannel.SetPublicProperty(key, value);
        }
        /// <summary>
        /// Takes no arguments and returns nothing, so the caller cannot tell from this call which
        /// properties were cleared.
        /// </summary>
        void IPcmoverControl.ClearAllProperties()
        {
            PcmoverControlChannel.ClearAllProperties();
        }
        void IPcmoverControl.SetProductCulture(string language, string country)
        {
            PcmoverControlChannel.SetProductCulture(language, country);
        }
        string IPcmoverControl.GetLastSerialNumber()
        {
            return PcmoverControlChannel.GetLastSerialNumber();
        }
        /// <summary>
        /// The serial number string is forwarded without any format check; any rejection comes back
        /// in the returned SerialNumberInfo or as an exception from the channel.
        /// </summary>
        SerialNumberInfo IPcmoverControl.GetSerialNumberInfo(string serialNumber)
        {
            return PcmoverControlChannel.GetSerialNumberInfo(serialNumber);
        }
        /// <summary>
        /// The uint result is returned untouched; this class does not read it as a status code or
        /// turn it into an exception.
        /// </summary>
        uint IPcmoverControl.CreateCertificate(string serialNumber, string email, string caServer)
        {
            return PcmoverControlChannel.CreateCertificate(serialNumber, email, caServer);
        }
        /// <summary>
        /// This method has the same shape as its explicit neighbours, but because it is public it
        /// is also reachable on the concrete class.
        /// </summary>
        public string GetDefaultCertificateName()
        {
            return PcmoverControlChannel.GetDefaultCertificateName();
        }
        AppUpdateData IPcmoverControl.CheckForUpdate()
        {
            return PcmoverControlChannel.CheckForUpdate();
        }
        bool IPcmoverControl.ApplyDataUpdate()
        {
            return PcmoverControlChannel.ApplyDataUpdate();
        }
        void IPcmoverControl.SetEngineLogData(EngineLogData data)
        {
            PcmoverControlChannel.SetEngineLogData(data);
        }
        EngineLogData IPcmoverControl.GetEngineLogData()
        {
            return PcmoverControlChannel.GetEngineLogData();
        }
        /// <summary>
        /// DateTime is a value type, so this result is never null. Any "no undo time" condition has
        /// to be encoded in the value the channel returns.
        /// </summary>
        DateTime IPcmoverControl.GetUndoTime()
        {
            return PcmoverControlChannel.GetUndoTime();
        }
        string IPcmoverControl.GetWindowsOld()
        {
            return PcmoverControlChannel.GetWindowsOld();
        }
        SecurityProductsData IPcmoverControl.GetSecurityProducts()
        {
            return PcmoverControlChannel.GetSecurityProducts();
        }
        /// <summary>
        /// One method covers both directions: true and false are forwarded alike, and the bool
        /// result is the channel's.
        /// </summary>
        bool IPcmoverControl.SuspendSleep(bool suspend)
        {
            return PcmoverControlChannel.SuspendSleep(suspend);
        }
        /// <summary>
        /// delay is unsigned, so a negative delay cannot be expressed; its unit is whatever the
        /// service side applies.
        /// </summary>
        bool IPcmoverControl.Reboot(uint delay)
        {
            return PcmoverControlChannel.Reboot(delay);
        }
        bool IPcmoverControl.SetProxyAuth(string proxy, string username, string Password)
        {
            return PcmoverControlChannel.SetProxyAuth(proxy, username, Password);
        }
        /// <summary>
        /// The enumerable comes back exactly as the channel returns it; this class does not copy,
        /// enumerate or filter it.
        /// </summary>
        IEnumerable<NetworkInfo> IPcmoverControl.GetNetworkInfos()
        {
            return PcmoverControlChannel.GetNetworkInfos();
        }
        RebootPendingReasons IPcmoverControl.CheckRebootPending()
        {
            return PcmoverControlChannel.CheckRebootPending();
        }
        bool IPcmoverControl.LaunchStartupAutoRun()
        {
            return PcmoverControlChannel.LaunchStartupAutoRun();
        }
        bool IPcmoverControl.MarkUserDeferredComplete(string userName, string userSid)
        {
            return PcmoverControlChannel.MarkUserDeferredComplete(userName, userSid);
        }
        /// <summary>
        /// Machine, task, activity and transfer-method handles are plain ints here. This class
        /// neither checks nor tracks them, so a stale or unknown handle is sent as is and the
        /// outcome shows up only in the channel's result.
        /// </summary>
        bool IPcmoverControl.DeleteMachine(int machineHandle)
        {
            return PcmoverControlChannel.DeleteMachine(machineHandle);
        }
        /// <summary>
        /// Paged methods take a RequestedPage and pass it on. This class never loops over pages, so
        /// a caller wanting more results calls again with another page value.
        /// </summary>
        IEnumerable<CategoryDefinition> IPcmoverControl.MachineGetCategories(int machineHandle, CategoryParameters categoryParameters, RequestedPage page)
        {
            return PcmoverControlChannel.MachineGetCategories(machineHandle, categoryParameters, page);
        }
        IEnumerable<DriveSpaceData> IPcmoverControl.MachineGetDriveSpace(int machineHandle)
        {
            return PcmoverControlChannel.MachineGetDriveSpace(machineHandle);
        }
        MachineDriveInfo IPcmoverControl.MachineGetDriveInfo(int machineHandle)
        {
            return PcmoverControlChannel.MachineGetDriveInfo(machineHandle);
        }
        IEnumerable<ApplicationData> IPcmoverControl.MachineGetApplications(int machineHandle, GetApplicationsParameters parameters, RequestedPage page)
        {
            return PcmoverControlChannel.MachineGetApplications(machineHandle, parameters, page);
        }
        /// <summary>
        /// Unlike MachineGetApplications, this takes no RequestedPage and forwards only the machine
        /// handle and the parameters.
        /// </summary>
        IEnumerable<ApplicationData> IPcmoverControl.MachineGetMicrosoftOfficeTrialApps(int machineHandle, GetApplicationsParameters parameters)
        {
            return PcmoverControlChannel.MachineGetMicrosoftOfficeTrialApps(machineHandle, parameters);
        }
        ConnectionPolicyMethods IPcmoverControl.GetConnectionPolicyMethods()
        {
            return PcmoverControlChannel.GetConnectionPolicyMethods();
        }
        /// <summary>
        /// The int returned for the new transfer method is not stored. The caller keeps it for
        /// later calls, such as the Set*TransferMethodInfo methods or DeleteTransferMethod, that
        /// take a transfer method handle.
        /// </summary>
        int IPcmoverControl.CreateTransferMethod(TransferMethodEnum tm)
        {
            return PcmoverControlChannel.CreateTransferMethod(tm);
        }
        IEnumerable<TransferMethodEnum> IPcmoverControl.GetDiscoveryTransferMethods()
        {
            return PcmoverControlChannel.GetDiscoveryTransferMethods();
        }
        bool IPcmoverControl.DeleteTransferMethod(int transferMethodHandle)
        {
            return PcmoverControlChannel.DeleteTransferMethod(transferMethodHandle);
        }
        /// <summary>
        /// Each Set*TransferMethodInfo pairs a handle with its own info type. The matching readers
        /// (Get*TransferMethodInfo) live in the query group and go through IPcmoverQuery rather
        /// than IPcmoverControl.
        /// </summary>
        bool IPcmoverControl.SetNetworkTransferMethodInfo(int networkTransferMethodHandle, NetworkTransferMethodInfo info)
        {
            return PcmoverControlChannel.SetNetworkTransferMethodInfo(networkTransferMethodHandle, info);
        }
        SslInfo IPcmoverControl.GetSslInfo(int networkTransferMethodHandle)
        {
            return PcmoverControlChannel.GetSslInfo(networkTransferMethodHandle);
        }
        /// <summary>
        /// Unlike GetSslInfo, this takes no transfer method handle.
        /// </summary>
        SslInfo IPcmoverControl.GetLocalSslInfo()
        {
            return PcmoverControlChannel.GetLocalSslInfo();
        }
        bool IPcmoverControl.SetImageTransferMethodInfo(int imageTransferMethodHandle, ImageMapData imageMapData)
        {
            return PcmoverControlChannel.SetImageTransferMethodInfo(imageTransferMethodHandle, imageMapData);
        }
        bool IPcmoverControl.SetWinUpgradeTransferMethodInfo(int winUpgradeTransferMethodHandle, WinUpgradeTransferMethodInfo info)
        {
            return PcmoverControlChannel.SetWinUpgradeTransferMethodInfo(winUpgradeTransferMethodHandle, info);
        }
        bool IPcmoverControl.SetFileTransferMethodInfo(int fileTransferMethodHandle, FileTransferMethodInfo info)
        {
            return PcmoverControlChannel.SetFileTransferMethodInfo(fileTransferMethodHandle, info);
        }
        /// <summary>
        /// No ordering between this call and GetValidNetworkAdapterCount is enforced here; each is
        /// a separate, independent channel call.
        /// </summary>
        bool IPcmoverControl.RefreshNetworkAdapters()
        {
            return PcmoverControlChannel.RefreshNetworkAdapters();
        }
        uint IPcmoverControl.GetValidNetworkAdapterCount()
        {
            return PcmoverControlChannel.GetValidNetworkAdapterCount();
        }
        /// <summary>
        /// StartActivity, StopActivity and DeleteActivity each act on the handle given. The first
        /// two return a new ActivityInfo from the channel; an ActivityInfo obtained earlier from a
        /// Create*Activity call is not changed by this class.
        /// </summary>
        ActivityInfo IPcmoverControl.StartActivity(int activityHandle)
        {
            return PcmoverControlChannel.StartActivity(activityHandle);
        }
        ActivityInfo IPcmoverControl.StopActivity(int activityHandle)
        {
            return PcmoverControlChannel.StopActivity(activityHandle);
        }
        bool IPcmoverControl.DeleteActivity(int activityHandle)
        {
            return PcmoverControlChannel.DeleteActivity(activityHandle);
        }
        ActivityInfo IPcmoverControl.CreateAppInventoryActivity(int machineHandle, AppInventoryAmount amount)
        {
            return PcmoverControlChannel.CreateAppInventoryActivity(machineHandle, amount);
        }
        /// <summary>
        /// Takes the handle of an app inventory activity and a new amount, so the amount can be
        /// changed after CreateAppInventoryActivity without creating another activity.
        /// </summary>
        bool IPcmoverControl.ConfigureAppInventoryActivity(int appInventoryActivityHandle, AppInventoryAmount amount)
        {
            return PcmoverControlChannel.ConfigureAppInventoryActivity(appInventoryActivityHandle, amount);
        }
        /// <summary>
        /// The handle sequence is passed on as the same IEnumerable instance; this class does not
        /// enumerate or copy it. timeout and discoveryId are forwarded without range or format
        /// checks.
        /// </summary>
        ActivityInfo IPcmoverControl.CreateDiscoveryActivity(IEnumerable<int> transferMethodHandles, int timeout, string discoveryId)
        {
            return PcmoverControlChannel.CreateDiscoveryActivity(transferMethodHandles, timeout, discoveryId);
        }
        IEnumerable<ConnectableMachine> IPcmoverControl.GetConnectableMachines(int discoveryActivityHandle)
        {
            return PcmoverControlChannel.GetConnectableMachines(discoveryActivityHandle);
        }
        /// <summary>
        /// The ConnectableMachine argument has the element type GetConnectableMachines yields, so
        /// an item from that list can be handed straight back along with the discovery id.
        /// </summary>
        public bool AddRemoteMachine(ConnectableMachine machine, string discoveryId, bool bSecure)
        {
            return PcmoverControlChannel.AddRemoteMachine(machine, discoveryId, bSecure);
        }
        ActivityInfo IPcmoverControl.CreateSaveSnapshotActivity(int fileTransferMethodHandle, int machineHandle)
        {
            return PcmoverControlChannel.CreateSaveSnapshotActivity(fileTransferMethodHandle, machineHandle);
        }
        ActivityInfo IPcmoverControl.CreateGetSnapshotActivity(int transferMethodHandle)
        {
            return PcmoverControlChannel.CreateGetSnapshotActivity(transferMethodHandle);
        }
        ActivityInfo IPcmoverControl.CreateBuildChangeListsActivity(int fillTaskHandle)
        {
            return PcmoverControlChannel.CreateBuildChangeListsActivity(fillTaskHandle);
        }
        ActivityInfo IPcmoverControl.CreateSaveMovingVanActivity(int fileTransferMethodHandle, int fillTaskHandle)
        {
            return PcmoverControlChannel.CreateSaveMovingVanActivity(fileTransferMethodHandle, fillTaskHandle);
        }
        ActivityInfo IPcmoverControl.CreateTransferActivity(TransferActivityParameters transferActivityParameters)
        {
            return PcmoverControlChannel.CreateTransferActivity(transferActivityParameters);
        }
        /// <summary>
        /// Has the same shape as CreateDiscoveryActivity but without a timeout; the handle sequence
        /// is forwarded uncopied.
        /// </summary>
        ActivityInfo IPcmoverControl.CreateListenActivity(IEnumerable<int> transferMethodHandles, string discoveryId)
        {
            return PcmoverControlChannel.CreateListenActivity(transferMethodHandles, discoveryId);
        }
        /// <summary>
        /// Public, and takes a ConnectableMachine just as AddRemoteMachine does; the bool result is
        /// the channel's.
        /// </summary>
        public bool SetDirection(ConnectableMachine remoteMachine)
        {
            return PcmoverControlChannel.SetDirection(remoteMachine);
        }
        ActivityInfo IPcmoverControl.CreateUndoActivity()
        {
            return PcmoverControlChannel.CreateUndoActivity();
        }
        ActivityInfo IPcmoverControl.CreateExpandSnapshotActivity(ExpandSnapshotActivityParameters esaParameters)
        {
            return PcmoverControlChannel.CreateExpandSnapshotActivity(esaParameters);
        }
        ActivityInfo IPcmoverControl.CreateGenerateReportsActivity(int taskHandle, IEnumerable<ReportData> reports)
        {
            return PcmoverControlChannel.CreateGenerateReportsActivity(taskHandle, reports);
        }
        ActivityInfo IPcmoverControl.CreateLoadMovingJournalActivity(int transferMethodHandle)
        {
            return PcmoverControlChannel.CreateLoadMovingJournalActivity(transferMethodHandle);
        }
        /// <summary>
        /// The three int handles go positionally as old machine, new machine, then transfer method.
        /// Swapping the two machine handles compiles and is not caught here. The int returned is
        /// the new task handle, which this class does not keep.
        /// </summary>
        int IPcmoverControl.CreateFillTask(int oldMachineHandle, int newMachineHandle, int transferMethodHandle, string selectionRoots)
        {
            return PcmoverControlChannel.CreateFillTask(oldMachineHandle, newMachineHandle, transferMethodHandle, selectionRoots);
        }
        bool IPcmoverControl.DeleteTask(int taskHandle)
        {
            return PcmoverControlChannel.DeleteTask(taskHandle);
        }
        /// <summary>
        /// Returns a nullable value. A null from the channel reaches the caller unchanged, so
        /// callers must handle it before passing items to TaskChangeMigrationItems.
        /// </summary>
        MigrationItems? IPcmoverControl.TaskGetMigrationItems(int fillTaskHandle)
        {
            return PcmoverControlChannel.TaskGetMigrationItems(fillTaskHandle);
        }
        /// <summary>
        /// Every TaskChange* method, plus TaskSetUserPassword, TaskRemoveRedirection and
        /// TaskSwapItemFilters, returns CustomizationData from the channel. This class neither
        /// inspects nor merges these results.
        /// </summary>
        CustomizationData IPcmoverControl.TaskChangeMigrationItems(int fillTaskHandle, MigrationItems items)
        {
            return PcmoverControlChannel.TaskChangeMigrationItems(fillTaskHandle, items);
        }
        MiscSettingsData IPcmoverControl.TaskGetMiscSettings(int fillTaskHandle)
        {
            return PcmoverControlChannel.TaskGetMiscSettings(fillTaskHandle);
        }
        CustomizationData IPcmoverControl.TaskChangeMiscSetting(int fillTaskHandle, MiscSettingData setting)
        {
            return PcmoverControlChannel.TaskChangeMiscSetting(fillTaskHandle, setting);
        }
        IEnumerable<ApplicationData> IPcmoverControl.TaskGetApplications(int taskHandle, GetApplicationsParameters parameters, RequestedPage page)
        {
            return PcmoverControlChannel.TaskGetApplications(taskHandle, parameters, page);
        }
        /// <summary>
        /// applicationId is a ulong, unlike the int handles elsewhere, and goes through without
        /// conversion.
        /// </summary>
        ApplicationData IPcmoverControl.TaskGetApplicationData(int taskHandle, ulong applicationId)
        {
            return PcmoverControlChannel.TaskGetApplicationData(taskHandle, applicationId);
        }
        /// <summary>
        /// Takes the same ApplicationData type that TaskGetApplicationData and TaskGetApplications
        /// return, so an item read there can be changed and sent back whole.
        /// </summary>
        CustomizationData IPcmoverControl.TaskChangeApplicationData(int taskHandle, ApplicationData data)
        {
            return PcmoverControlChannel.TaskChangeApplicationData(taskHandle, data);
        }
        UserMappings IPcmoverControl.TaskGetUserMappings(int taskHandle, bool regularUsersOnly)
        {
            return PcmoverControlChannel.TaskGetUserMappings(taskHandle, regularUsersOnly);
        }
        CustomizationData IPcmoverControl.TaskChangeUserMapping(int taskHandle, UserMapping userMapping)
        {
            return PcmoverControlChannel.TaskChangeUserMapping(taskHandle, userMapping);
        }
        /// <summary>
        /// The password is a plain string argument forwarded with the UserDetail; this class does
        /// not hold or transform it.
        /// </summary>
        CustomizationData IPcmoverControl.TaskSetUserPassword(int taskHandle, UserDetail user, string password)
        {
            return PcmoverControlChannel.TaskSetUserPassword(taskHandle, user, password);
        }
        DriveData IPcmoverControl.TaskGetDriveData(int taskHandle)
        {
            return PcmoverControlChannel.TaskGetDriveData(taskHandle);
        }
        CustomizationData IPcmoverControl.TaskChangeDriveMapping(int taskHandle, DrivePair drivePair)
        {
            return PcmoverControlChannel.TaskChangeDriveMapping(taskHandle, drivePair);
        }
        /// <summary>
        /// Eight arguments are forwarded positionally in the declared order. Three of them are
        /// bools (withinBranch, includeTargets, allAppsOnly), and a reordering edit would still
        /// compile, so keep this list in step with IPcmoverControl.
        /// </summary>
        TransferrableContainerData IPcmoverControl.TaskGetTransferrableContainerData(int taskHandle, ItemType type, string path, bool withinBranch,
            CountDetail countDetail, bool includeTargets, bool allAppsOnly, RequestedPage page)
        {
            return PcmoverControlChannel.TaskGetTransferrableContainerData(taskHandle, type, path, withinBranch, countDetail, includeTargets, allAppsOnly, page);
        }
        /// <summary>
        /// userSelected is a bool?, so null, true and false are three distinct values forwarded as
        /// is. containerPath, itemName and target are all strings, so a mix-up among them would not
        /// be caught at compile time.
        /// </summary>
        CustomizationData IPcmoverControl.TaskChangeContainerData(int taskHandle, ItemType type, string containerPath, string itemName,
            bool isContainer, bool? userSelected, string target, bool containerAllAppsOnly)
        {
            return PcmoverControlChannel.TaskChangeContainerData(taskHandle, type, containerPath, itemName, isContainer, userSelected, target, containerAllAppsOnly);
        }
        /// <summary>
        /// Takes the same container and item arguments as TaskChangeContainerData, minus
        /// userSelected and target.
        /// </summary>
        CustomizationData IPcmoverControl.TaskRemoveRedirection(int taskHandle, ItemType type, string containerPath, string itemName,
            bool isContainer, bool containerAllAppsOnly)
        {
            return PcmoverControlChannel.TaskRemoveRedirection(taskHandle, type, containerPath, itemName, isContainer, containerAllAppsOnly);
        }
        IEnumerable<ItemFilterData> IPcmoverControl.TaskGetItemFilters(int taskHandle, ItemType type)
        {
            return PcmoverControlChannel.TaskGetItemFilters(taskHandle, type);
        }
        CustomizationData IPcmoverControl.TaskChangeItemFilter(int taskHandle, ItemType type, int index, ItemFilterData filter)
        {
            return PcmoverControlChannel.TaskChangeItemFilter(taskHandle, type, index, filter);
        }
        /// <summary>
        /// Both indices are forwarded with no range check and no check that they differ;
        /// out-of-range handling is entirely the channel's.
        /// </summary>
        CustomizationData IPcmoverControl.TaskSwapItemFilters(int taskHandle, ItemType type, int index1, int index2)
        {
            return PcmoverControlChannel.TaskSwapItemFilters(taskHandle, type, index1, index2);
        }
        /// <summary>
        /// Returns a bool rather than CustomizationData, unlike the other task setters above.
        /// </summary>
        bool IPcmoverControl.TaskSetVanPassword(int taskHandle, string password)
        {
            return PcmoverControlChannel.TaskSetVanPassword(taskHandle, password);
        }
        TaskStats IPcmoverControl.TaskGetStats(int taskHandle, bool includeDriveSpace)
        {
            return PcmoverControlChannel.TaskGetStats(taskHandle, includeDriveSpace);
        }
        IEnumerable<TransferrableCategoryDefinition> IPcmoverControl.TaskGetCategories(int taskHandle, CategoryParameters categoryParameters, RequestedPage page)
        {
            return PcmoverControlChannel.TaskGetCategories(taskHandle, categoryParameters, page);
        }
        /// <summary>
        /// category is a CategoryDefinition, the element type MachineGetCategories yields.
        /// </summary>
        TransferContainerData IPcmoverControl.TaskGetTransferContainerData(int taskHandle, ItemType type, CategoryDefinition category, string path,
            CountDetail countDetail, RequestedPage page)
        {
            return PcmoverControlChannel.TaskGetTransferContainerData(taskHandle, type, category, path, countDetail, page);
        }
        bool IPcmoverControl.TaskUploadApplicationReport(int taskHandle)
        {
            return PcmoverControlChannel.TaskUploadApplicationReport(taskHandle);
        }
        IEnumerable<string> IPcmoverControl.TaskGetRedistPackages(int unloadTaskHandle)
        {
            return PcmoverControlChannel.TaskGetRedistPackages(unloadTaskHandle);
        }
        /// <summary>
        /// dlmgrReboot is forwarded as given; whether a reboot actually happens is not decided in
        /// this class.
        /// </summary>
        FinishTransferData IPcmoverControl.TaskPerformPostTransferActions(int taskHandle, bool dlmgrReboot)
        {
            return PcmoverControlChannel.TaskPerformPostTransferActions(taskHandle, dlmgrReboot);
        }
        AuthorizationInfo IPcmoverControl.TaskGetAuthorizationInfo(int taskHandle)
        {
            return PcmoverControlChannel.TaskGetAuthorizationInfo(taskHandle);
        }
        /// <summary>
        /// Nothing here requires TaskGetAuthorizationInfo to be called first; each is an
        /// independent channel call.
        /// </summary>
        bool IPcmoverControl.TaskPrepareAuthorization(int taskHandle, AuthorizationRequestData authRequest)
        {
            return PcmoverControlChannel.TaskPrepareAuthorization(taskHandle, authRequest);
        }
        bool IPcmoverControl.TaskSendAlert(int taskHandle, TaskAlertData alertData)
        {
            return PcmoverControlChannel.TaskSendAlert(taskHandle, alertData);
        }

        //
        // methods for accessing PcmoverControl's controller
        //
        private IPcmoverControl PcmoverControllerChannel { get { return Channel; } }

        /// <summary>
        /// PcmoverControllerChannel is the same Channel as PcmoverControlChannel, with the same
        /// IPcmoverControl type, so this group differs only in grouping. IDownloadControl also
        /// declares BecomeController with the same signature. Explicit implementation lets both
        /// coexist, and the interface type of the caller's reference picks which one runs.
        /// </summary>
        bool IPcmoverControl.BecomeController(Elretra.Service.Contracts.CallbackState controlCallbackState)
        {
            return PcmoverControllerChannel.BecomeController(controlCallbackState);
        }
        /// <summary>
        /// As with BecomeController, an IDownloadControl twin exists; the interface used for the
        /// call decides which contract's method is invoked.
        /// </summary>
        void IPcmoverControl.StopBeingController()
        {
            PcmoverControllerChannel.StopBeingController();
        }
        /// <summary>
        /// Uses the same CallbackState type as BecomeController and is forwarded unchanged.
        /// </summary>
        void IPcmoverControl.ConfigureControlCallbacks(Elretra.Service.Contracts.CallbackState controlCallbackState)
        {
            PcmoverControllerChannel.ConfigureControlCallbacks(controlCallbackState);
        }

        //
        // methods for accessing PcmoverMonitor service
        //
        private IPcmoverMonitor PcmoverServiceMonitorChannel { get { return Channel; } }

        /// <summary>
        /// Three separate monitor-callback entry points exist: this one on IPcmoverMonitor, one on
        /// IDownloadMonitor, and ConfigureMonitorCallbacksUnified on ITopUnified. All take a
        /// CallbackState and all go through the same Channel.
        /// </summary>
        void IPcmoverMonitor.ConfigureMonitorCallbacks(Elretra.Service.Contracts.CallbackState monitorCallbackState)
        {
            PcmoverServiceMonitorChannel.ConfigureMonitorCallbacks(monitorCallbackState);
        }

        //
        // methods for accessing PcmoverQuery service
        //
        private IPcmoverQuery PcmoverQueryChannel { get { return Channel; } }

        System.Version IPcmoverQuery.GetPcmoverVersion()
        {
            return PcmoverQueryChannel.GetPcmoverVersion();
        }
        /// <summary>
        /// Returns the same InitPcmoverData type that InitPcmoverApp takes.
        /// </summary>
        InitPcmoverData IPcmoverQuery.GetInitPcmoverData()
        {
            return PcmoverQueryChannel.GetInitPcmoverData();
        }
        IDictionary<string, string> IPcmoverQuery.GetAllPublicProperties()
        {
            return PcmoverQueryChannel.GetAllPublicProperties();
        }
        string IPcmoverQuery.GetPublicProperty(string key)
        {
            return PcmoverQueryChannel.GetPublicProperty(key);
        }
        PcmoverStatusInfo IPcmoverQuery.GetPcmoverStatus()
        {
            return PcmoverQueryChannel.GetPcmoverStatus();
        }
        IEnumerable<ActivityInfo> IPcmoverQuery.GetAllActivityInfo()
        {
            return PcmoverQueryChannel.GetAllActivityInfo();
        }
        ActivityInfo IPcmoverQuery.GetActivityInfo(int activityHandle)
        {
            return PcmoverQueryChannel.GetActivityInfo(activityHandle);
        }
        ProgressInfo IPcmoverQuery.GetActivityProgressInfo(int activityHandle)
        {
            return PcmoverQueryChannel.GetActivityProgressInfo(activityHandle);
        }
        /// <summary>
        /// These GetActivity*Handle methods map an activity handle to a related task, machine or
        /// transfer-method handle. The ints are returned unchecked, so an invalid input yields
        /// whatever the channel sends back.
        /// </summary>
        int IPcmoverQuery.GetActivityTaskHandle(int taskActivityHandle)
        {
            return PcmoverQueryChannel.GetActivityTaskHandle(taskActivityHandle);
        }
        int IPcmoverQuery.GetActivityMachineHandle(int machineActivityHandle)
        {
            return PcmoverQueryChannel.GetActivityMachineHandle(machineActivityHandle);
        }
        int IPcmoverQuery.GetActivityTransferMethodHandle(int transferMethodActivityHandle)
        {
            return PcmoverQueryChannel.GetActivityTransferMethodHandle(transferMethodActivityHandle);
        }
        IEnumerable<int> IPcmoverQuery.GetActivityTransferMethodHandles(int transferMethodsActivityHandle)
        {
            return PcmoverQueryChannel.GetActivityTransferMethodHandles(transferMethodsActivityHandle);
        }
        AppInventoryStatus IPcmoverQuery.GetAppInventoryActivityStatus(int appInventoryActivityHandle)
        {
            return PcmoverQueryChannel.GetAppInventoryActivityStatus(appInventoryActivityHandle);
        }
        /// <summary>
        /// Returns the same TransferActivityParameters type that CreateTransferActivity takes, so a
        /// caller can read back what an activity was created with.
        /// </summary>
        TransferActivityParameters IPcmoverQuery.GetTransferActivityParameters(int transferActivityHandle)
        {
            return PcmoverQueryChannel.GetTransferActivityParameters(transferActivityHandle);
        }
        ExpandSnapshotActivityParameters IPcmoverQuery.GetExpandSnapshotActivityParameters(int expandSnapshotActivityHandle)
        {
            return PcmoverQueryChannel.GetExpandSnapshotActivityParameters(expandSnapshotActivityHandle);
        }
        /// <summary>
        /// Yields ReportData, the same element type CreateGenerateReportsActivity takes.
        /// </summary>
        IEnumerable<ReportData> IPcmoverQuery.GetGenerateReportsActivityData(int generateReportsActivityHandle)
        {
            return PcmoverQueryChannel.GetGenerateReportsActivityData(generateReportsActivityHandle);
        }
        TransferSpeeds IPcmoverQuery.GetTransferSpeeds(int transferActivityHandle)
        {
            return PcmoverQueryChannel.GetTransferSpeeds(transferActivityHandle);
        }
        IEnumerable<MachineData> IPcmoverQuery.GetAllMachineData()
        {
            return PcmoverQueryChannel.GetAllMachineData();
        }
        MachineData IPcmoverQuery.GetThisMachine()
        {
            return PcmoverQueryChannel.GetThisMachine();
        }
        MachineData IPcmoverQuery.GetMachineData(int machineHandle)
        {
            return PcmoverQueryChannel.GetMachineData(machineHandle);
        }
        /// <summary>
        /// A null from the channel passes straight through to the caller.
        /// </summary>
        AppInventoryAmount? IPcmoverQuery.GetMachineAppInventoryAmount(int machineHandle)
        {
            return PcmoverQueryChannel.GetMachineAppInventoryAmount(machineHandle);
        }
        IEnumerable<PcmTaskData> IPcmoverQuery.GetAllTaskData()
        {
            return PcmoverQueryChannel.GetAllTaskData();
        }
        PcmTaskData IPcmoverQuery.GetTaskData(int taskHandle)
        {
            return PcmoverQueryChannel.GetTaskData(taskHandle);
        }
        TransferProcessResult IPcmoverQuery.GetTaskTransferResult(int taskHandle)
        {
            return PcmoverQueryChannel.GetTaskTransferResult(taskHandle);
        }
        TaskSummaryData IPcmoverQuery.GetTaskSummaryData(int taskHandle, bool regularUsersOnly)
        {
            return PcmoverQueryChannel.GetTaskSummaryData(taskHandle, regularUsersOnly);
        }
        IEnumerable<TransferMethodData> IPcmoverQuery.GetAllTransferMethodData()
        {
            return PcmoverQueryChannel.GetAllTransferMethodData();
        }
        TransferMethodData IPcmoverQuery.GetTransferMethodData(int transferMethodHandle)
        {
            return PcmoverQueryChannel.GetTransferMethodData(transferMethodHandle);
        }
        NetworkTransferMethodInfo IPcmoverQuery.GetNetworkTransferMethodInfo(int networkTransferMethodHandle)
        {
            return PcmoverQueryChannel.GetNetworkTransferMethodInfo(networkTransferMethodHandle);
        }
        /// <summary>
        /// Unlike the other Get*TransferMethodInfo readers, this returns ImageMapData, which is the
        /// type SetImageTransferMethodInfo takes.
        /// </summary>
        ImageMapData IPcmoverQuery.GetImageTransferMethodInfo(int imageTransferMethodHandle)
        {
            return PcmoverQueryChannel.GetImageTransferMethodInfo(imageTransferMethodHandle);
        }
        WinUpgradeTransferMethodInfo IPcmoverQuery.GetWinUpgradeTransferMethodInfo(int winUpgradeTransferMethodHandle)
        {
            return PcmoverQueryChannel.GetWinUpgradeTransferMethodInfo(winUpgradeTransferMethodHandle);
        }
        FileTransferMethodInfo IPcmoverQuery.GetFileTransferMethodInfo(int fileTransferMethodHandle)
        {
            return PcmoverQueryChannel.GetFileTransferMethodInfo(fileTransferMethodHandle);
        }
        NetworkStatsData IPcmoverQuery.GetNetworkStats()
        {
            return PcmoverQueryChannel.GetNetworkStats();
        }
        /// <summary>
        /// Only returns the address string; this class does not use it to open or switch any
        /// connection.
        /// </summary>
        string IPcmoverQuery.GetDownloadManagerEndpointAddress(Elretra.Service.Contracts.ServiceType serviceType)
        {
            return PcmoverQueryChannel.GetDownloadManagerEndpointAddress(serviceType);
        }

        //
        // methods for accessing Download Service
        //
        private IDownloadControl DownloadControlChannel { get { return Channel; } }

        /// <summary>
        /// DownloadControlChannel is once more the same Channel. The ObservableCollection is
        /// returned as delivered, and this class attaches no change handlers to it.
        /// </summary>
        System.Collections.ObjectModel.ObservableCollection<Elretra.Download.Contracts.DownloadPackage> IDownloadControl.GetDownloadPackages()
        {
            return DownloadControlChannel.GetDownloadPackages();
        }
        /// <summary>
        /// Returns void, so an unknown Id can only be signalled by an exception from the channel.
        /// </summary>
        void IDownloadControl.CancelPackage(string Id)
        {
            DownloadControlChannel.CancelPackage(Id);
        }
        void IDownloadControl.ProcessAll()
        {
            DownloadControlChannel.ProcessAll();
        }
        void IDownloadControl.SetDataFile(string DataFile)
        {
            DownloadControlChannel.SetDataFile(DataFile);
        }
        /// <summary>
        /// A single call either sets or removes the run-key value depending on Remove; Value is
        /// forwarded even when Remove is true.
        /// </summary>
        void IDownloadControl.UpdateRunKey(string ValueName, string Value, bool Remove)
        {
            DownloadControlChannel.UpdateRunKey(ValueName, Value, Remove);
        }
        /// <summary>
        /// Takes no arguments and returns nothing; any outcome is visible only through an exception
        /// or later queries.
        /// </summary>
        void IDownloadControl.PerformPendingReboot()
        {
            DownloadControlChannel.PerformPendingReboot();
        }

        //
        // methods for accessing Download Service's controller
        //
        private IDownloadControl DownloadServiceControllerChannel { get { return Channel; } }

        /// <summary>
        /// DownloadServiceControllerChannel is the same Channel typed as IDownloadControl. This is
        /// the download-side twin of IPcmoverControl.BecomeController, chosen when the caller holds
        /// an IDownloadControl reference.
        /// </summary>
        bool IDownloadControl.BecomeController(Elretra.Service.Contracts.CallbackState controlCallbackState)
        {
            return DownloadServiceControllerChannel.BecomeController(controlCallbackState);
        }
        void IDownloadControl.StopBeingController()
        {
            DownloadServiceControllerChannel.StopBeingController();
        }
        void IDownloadControl.ConfigureControlCallbacks(Elretra.Service.Contracts.CallbackState controlCallbackState)
        {
            DownloadServiceControllerChannel.ConfigureControlCallbacks(controlCallbackState);
        }

        //
        // methods for accessing Download Service's monitor
        //
        private IDownloadMonitor DownloadServiceMonitorChannel { get { return Channel; } }

        /// <summary>
        /// DownloadServiceMonitorChannel is the same Channel typed as IDownloadMonitor; the call is
        /// independent of the IPcmoverMonitor registration above.
        /// </summary>
        void IDownloadMonitor.ConfigureMonitorCallbacks(Elretra.Service.Contracts.CallbackState monitorCallbackState)
        {
            DownloadServiceMonitorChannel.ConfigureMonitorCallbacks(monitorCallbackState);
        }

        //
        // methods for accessing Download Service's query
        //
        private IDownloadQuery DownloadQueryChannel { get { return Channel; } }

        /// <summary>
        /// DownloadQueryChannel is the same Channel typed as IDownloadQuery.
        /// </summary>
        System.Version IDownloadQuery.GetDownloadVersion()
        {
            return DownloadQueryChannel.GetDownloadVersion();
        }
        DownloadStatusInfo IDownloadQuery.GetDownloadStatus()
        {
            return DownloadQueryChannel.GetDownloadStatus();
        }

        //
        // methods for accessing Loader Service
        //
        private IPcmoverLoaderBase PcmoverLoadChannel { get { return Channel; } }

        /// <summary>
        /// PcmoverLoadChannel is the same Channel typed as IPcmoverLoaderBase, so loader calls
        /// share the one channel object with every other group.
        /// </summary>
        LoaderInfo IPcmoverLoaderBase.GetLoaderInfo(LoaderInfoFlags flags)
        {
            return PcmoverLoadChannel.GetLoaderInfo(flags);
        }
        /// <summary>
        /// environment is the non-generic IDictionary, which is why System.Collections is imported.
        /// Its keys and values are object, so nothing about their types is checked at compile time
        /// or here.
        /// </summary>
        LoadResult IPcmoverLoaderBase.Load(IDictionary environment)
        {
            return PcmoverLoadChannel.Load(environment);
        }
        LoadResult IPcmoverLoaderBase.Unload()
        {
            return PcmoverLoadChannel.Unload();
        }
        /// <summary>
        /// The bool result is the channel's; this method does not close or dispose the client
        /// afterward.
        /// </summary>
        bool IPcmoverLoaderBase.UninstallLoader()
        {
            return PcmoverLoadChannel.UninstallLoader();
        }
    }
}
