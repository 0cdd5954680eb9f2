/*
 * Carries out the control contract against one simulated PCmover service, whose state (controller
 * session, properties, policy, transfer methods, machines, tasks and activities) lives on the
 * shared Service object and is reached through the monitor base class. Create calls add an object
 * to a handle table on Service, store the returned handle on the object, then tell every monitor;
 * Delete calls do the reverse and notify only when the removal worked. Activities follow a fixed
 * order: a Create call registers and announces them, StartActivity runs them, StopActivity asks
 * them to cancel, and DeleteActivity stops, announces and forgets them. Controller changes and
 * property changes take locks on Service objects, so several sessions on the same service see
 * consistent state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Elretra.Pcmover.Contracts;
using Elretra.Service.Contracts;
using Elretra.Tools.Helpers;
using TransferManager.Infrastructure;

namespace TransferManager.MockServices
{
    /// <summary>
    /// Mock of the control connection: the control contract over the simulated service's state.
    /// One session at a time is the controller, whose callback gets the machines discovery finds.
    /// Operations the simulation has no state for are not supported.
    /// </summary>
    public class MockPcmoverControl : MockPcmoverMonitor, IPcmoverControl, IPcmoverControlConnection
    {
        /// <summary>
        /// The same callback also goes to the base constructor; this copy is what BecomeController
        /// installs as the service's control callback.
        /// </summary>
        private readonly IPcmoverControlCallback _controlCallback;

        public MockPcmoverControl(MockPcmoverService pcmoverService, IPcmoverControlCallback controlCallback, EndpointAddress endpointAddress)
            : base(pcmoverService, controlCallback, endpointAddress)
        {
            _controlCallback = controlCallback;
        }

        //****************************************************************
        //* IPcmoverControlConnection interface
        //****************************************************************
        public IPcmoverControl ControlInterface => IsOpen ? this : null;

        /// <summary>
        /// LocalAddress comes from the base class; only the host part of its URI is returned.
        /// </summary>
        public string HostName => LocalAddress.Uri.Host;

        //****************************************************************
        //* The controller
        //****************************************************************

        /// <summary> False while another session is the controller. </summary>
        public bool BecomeController(CallbackState controlCallbackState)
        {
            // The check and the three assignments run under one lock, so two sessions asking at
            // the same time cannot both become controller. For example, if session A controls and
            // B asks, the callback is set and the session differs, so B gets false. If A asks
            // again it passes and its callback state is replaced. When no control callback is
            // installed, any session wins.
            lock (Service.ControllerLock)
            {
                if (Service.ControlCallback != null && Service.ControllerSession != _sessionId)
                {
                    Ts.TraceCaller($"Refused, session {Service.ControllerSession} controls", nameof(BecomeController));
                    return false;
                }
                // All three fields are set together under the lock, so code taking the same lock
                // never sees a session paired with another session's callback.
                Service.ControllerSession = _sessionId;
                Service.ControlCallbackState = controlCallbackState;
                Service.ControlCallback = _controlCallback;
                return true;
            }
        }

        /// <summary> Ignored unless this session is the controller. </summary>
        public void StopBeingController()
        {
            lock (Service.ControllerLock)
            {
                // Another session's call does nothing, so a session that lost the race cannot
                // clear the real controller.
                if (Service.ControllerSession == _sessionId)
                {
                    Service.ClearController();
                }
            }
        }

        /// <summary> Ignored unless this session is the controller. </summary>
        public void ConfigureControlCallbacks(CallbackState controlCallbackState)
        {
            lock (Service.ControllerLock)
            {
                if (Service.ControllerSession == _sessionId)
                {
                    // Only the callback state changes; the installed callback stays the same.
                    Service.ControlCallbackState = controlCallbackState;
                }
            }
        }

        /// <summary> Wakes whatever waits for the answer to the prompt; an unknown handle is ignored. </summary>
        public void SendCallbackReply(int replyHandle, int reply) => Service.CallbackReplies.Get(replyHandle)?.SetReply(reply);

        //****************************************************************
        //* Properties, culture and policy
        //****************************************************************
        public string GetControllerProperty(string key)
        {
            // Every access to ControllerProperties locks the dictionary itself, so reads and
            // writes from different sessions do not overlap. A null key returns null here, because
            // TryGetValue would throw on it.
            lock (Service.ControllerProperties)
            {
                return key != null && Service.ControllerProperties.TryGetValue(key, out var value) ? value : null;
            }
        }

        /// <summary> A null value removes the property. </summary>
        public void SetControllerProperty(string key, string value)
        {
            lock (Service.ControllerProperties)
            {
                // There is no null-key guard here as in the getter, so a null key makes Dictionary
                // throw ArgumentNullException on either branch.
                if (value == null)
                {
                    Service.ControllerProperties.Remove(key);
                }
                else
                {
                    Service.ControllerProperties[key] = value;
                }
            }
        }

        public IDictionary<string, string> GetAllControllerProperties()
        {
            lock (Service.ControllerProperties)
            {
                // A copy is returned, so the caller can enumerate it after the lock is released
                // and later changes do not show up in it.
                return new Dictionary<string, string>(Service.ControllerProperties);
            }
        }

        /// <summary> A null value removes the property; the monitors hear of the change either way. </summary>
        public void SetPublicProperty(string key, string value)
        {
            // Same locking on the dictionary itself, separate from the controller properties'
            // lock.
            lock (Service.PublicProperties)
            {
                if (value == null)
                {
                    Service.PublicProperties.Remove(key);
                }
                else
                {
                    Service.PublicProperties[key] = value;
                }
            }
            // The monitors are called after the lock is released, so their callbacks never run
            // while the dictionary is locked. A null value tells them the key was removed.
            Service.CallMonitorCallbacks(cb => cb.PublicPropertyChanged(key, value));
        }

        /// <summary> Clears the controller's and the public properties; the monitors hear of each public one removed. </summary>
        public void ClearAllProperties()
        {
            // The controller properties are cleared without telling anyone; only public property
            // changes reach the monitors.
            lock (Service.ControllerProperties)
            {
                Service.ControllerProperties.Clear();
            }
            // The keys are copied under the lock because the dictionary cannot be changed while it
            // is enumerated; each removal then goes through SetPublicProperty, which takes the
            // lock again for its key and notifies. For example, keys "a" and "b" give two
            // PublicPropertyChanged calls, each with a null value. A key added after the copy is
            // taken stays.
            List<string> keys;
            lock (Service.PublicProperties)
            {
                keys = Service.PublicProperties.Keys.ToList();
            }
            keys.ForEach(key => SetPublicProperty(key, null));
        }

        public void SetProductCulture(string language, string country)
        {
            // Stored without a lock and without checks; a null language or country is kept as
            // given.
            Service.Language = language;
            Service.Country = country;
        }

        /// <summary> The policy comes in pages; the first page starts it again. </summary>
        public bool SetPolicy(string p, int fullSize, bool firstPage, bool lastPage)
        {
            // Pages are joined in the order they arrive; fullSize and lastPage are not read, and
            // every call returns true. For example, "ab" with firstPage set and then "cd" give
            // "abcd". A page without firstPage is added to whatever policy was there before.
            Service.Policy = firstPage ? p : Service.Policy + p;
            return true;
        }

        /// <summary>
        /// The page request is ignored; the whole stored policy is returned in one piece.
        /// </summary>
        public string GetPolicy(RequestedPage page) => Service.Policy;

        //****************************************************************
        //* The state of the service
        //****************************************************************

        /// <summary> Initializes an idle service; in any other state it only returns the state. </summary>
        public PcmoverState InitPcmoverApp(InitPcmoverData data)
        {
            // Only the first call after Idle stores data. A second call finds the state
            // Initialized and returns it without replacing InitData. The test and the change take
            // no lock.
            if (Service.State == PcmoverState.Idle)
            {
                Service.InitData = data;
                Service.State = PcmoverState.Initialized;
            }
            return Service.State;
        }

        /// <summary>
        /// Frees everything the service holds and drops the controller; terminating also ends the
        /// simulated service, as Unload does, so its endpoints go.
        /// </summary>
        public PcmoverState ShutdownPcmoverApp(bool terminateService)
        {
            // ShuttingDown is set before the objects are freed, so anything reading the state in
            // the meantime sees that a shutdown is under way.
            Service.State = PcmoverState.ShuttingDown;
            Service.FreePcmoverObjects();
            // The controller is dropped whichever way the shutdown goes, so any session can become
            // controller afterwards.
            Service.ClearController();
            Service.State = terminateService ? PcmoverState.Terminating : PcmoverState.Idle;
            if (terminateService)
            {
                // Removed only after the state reads Terminating, so the returned state matches
                // what happened.
                Service.Computer.RemoveMockPcmoverService();
            }
            return Service.State;
        }

        //****************************************************************
        //* Transfer methods, machines and tasks
        //****************************************************************

        /// <summary> The network methods, plain and encrypted, get network settings. </summary>
        public int CreateTransferMethod(TransferMethodEnum tm)
        {
            // Only Network and SSL get the network subclass, which SetNetworkTransferMethodInfo
            // later looks for; every other method type gets the plain data.
            var stm = tm == TransferMethodEnum.Network || tm == TransferMethodEnum.SSL
                ? new ServiceNetworkTransferMethodData() : new ServiceTransferMethodData();
            stm.TransferMethodType = tm;
            // The table hands out the handle, which is stored on the object before the
            // notification, so the monitors see the same handle the caller gets.
            stm.Handle = Service.TransferMethods.Add(stm);
            Service.NotifyServiceTransferMethodChanged(stm, MonitorChangeType.Added);
            return stm.Handle;
        }

        /// <summary> False for a handle that is not a network method. </summary>
        public bool SetNetworkTransferMethodInfo(int networkTransferMethodHandle, NetworkTransferMethodInfo info)
        {
            // An unknown handle gives null, which fails the type pattern as well, so it also
            // returns false.
            if (!(GetServiceTransferMethod(networkTransferMethodHandle) is ServiceNetworkTransferMethodData networkMethod))
            {
                return false;
            }
            // The info is stored by reference and replaces any earlier info.
            networkMethod.NetworkTransferMethod = info;
            return true;
        }

        public bool DeleteTransferMethod(int transferMethodHandle)
        {
            // The object is fetched before deleting so the monitors can be sent what was removed;
            // an unknown handle, or a delete that fails, sends no notification.
            var stm = GetServiceTransferMethod(transferMethodHandle);
            if (stm == null || !Service.TransferMethods.Delete(transferMethodHandle))
            {
                return false;
            }
            Service.NotifyServiceTransferMethodChanged(stm, MonitorChangeType.Deleted);
            return true;
        }

        /// <summary> The simulated computers find each other over the network. </summary>
        public IEnumerable<TransferMethodEnum> GetDiscoveryTransferMethods() => new[] { TransferMethodEnum.Network };

        /// <summary>
        /// Always LAN, whatever the policy says.
        /// </summary>
        public ConnectionPolicyMethods GetConnectionPolicyMethods() => ConnectionPolicyMethods.LAN;

        public bool DeleteMachine(int machineHandle)
        {
            // The same lookup, delete, then notify order as for transfer methods.
            var machine = GetServiceMachine(machineHandle);
            if (machine == null || !Service.ServiceMachines.Delete(machineHandle))
            {
                return false;
            }
            Service.NotifyMachineChanged(machine, MonitorChangeType.Deleted);
            return true;
        }

        /// <summary> 0 when a machine or the transfer method is unknown. </summary>
        public int CreateFillTask(int oldMachineHandle, int newMachineHandle, int transferMethodHandle, string selectionRoots)
        {
            // The task is built before the lookups are checked; if any one of them fails it is
            // simply dropped and never added.
            var serviceTask = new ServiceTask
            {
                TaskType = PcmTaskType.Fill,
                SrcServiceMachine = GetServiceMachine(oldMachineHandle),
                DstServiceMachine = GetServiceMachine(newMachineHandle),
                TransferMethod = GetServiceTransferMethod(transferMethodHandle),
            };
            // Any one unknown handle is enough; for example, valid machines with an unknown
            // transfer method still return 0.
            if (serviceTask.SrcServiceMachine == null || serviceTask.DstServiceMachine == null || serviceTask.TransferMethod == null)
            {
                Ts.TraceCaller($"Invalid machine or transfer method", nameof(CreateFillTask));
                return 0;
            }
            // The handle is read after AddServiceTask, which stores the task in the service.
            Service.AddServiceTask(serviceTask);
            return serviceTask.Handle;
        }

        /// <summary>
        /// The service does the lookup, removal and notification; its result is returned as is.
        /// </summary>
        public bool DeleteTask(int taskHandle) => Service.DoDeleteTask(taskHandle);

        //****************************************************************
        //* Activities
        //****************************************************************

        /// <summary> Registers the activity and tells the monitors; it starts with StartActivity. </summary>
        private ActivityInfo AddActivity(ServiceActivity activity)
        {
            // The handle is written into Info before the monitors are told, so they get the same
            // handle the caller does; the activity is not started here.
            activity.Info.Handle = Service.Activities.Add(activity);
            Service.NotifyActivityChanged(activity, MonitorChangeType.Added);
            return activity.Info;
        }

        /// <summary> What a Create call returns when an object it needs is unknown: no handle. </summary>
        private ActivityInfo CreationFailed(string caller)
        {
            // Only State is set, so the caller gets the default handle and CreationFailed as the
            // way to tell the call failed.
            Ts.TraceCaller("Invalid handle", caller);
            return new ActivityInfo { State = ActivityState.CreationFailed };
        }

        /// <summary>
        /// Unknown handles are dropped without error. For example, handles 3 and 99 with 99 unknown
        /// give a one-item list; all unknown gives an empty list, and the activity is still
        /// created.
        /// </summary>
        private List<ServiceTransferMethodData> GetServiceTransferMethods(IEnumerable<int> transferMethodHandles) =>
            transferMethodHandles.Select(GetServiceTransferMethod).Where(stm => stm != null).ToList();

        public ActivityInfo CreateAppInventoryActivity(int machineHandle, AppInventoryAmount amount)
        {
            var machine = GetServiceMachine(machineHandle);
            return machine == null ? CreationFailed(nameof(CreateAppInventoryActivity))
                : AddActivity(new AppInventoryServiceActivity(Service, machine, amount));
        }

        /// <summary>
        /// Unlike the other Create calls this cannot fail: the methods are filtered, never checked.
        /// </summary>
        public ActivityInfo CreateDiscoveryActivity(IEnumerable<int> transferMethodHandles, int timeout, string discoveryId) =>
            AddActivity(new DiscoveryServiceActivity(Service, GetServiceTransferMethods(transferMethodHandles), timeout, discoveryId));

        /// <summary>
        /// The discovery id is not passed on for a listen activity.
        /// </summary>
        public ActivityInfo CreateListenActivity(IEnumerable<int> transferMethodHandles, string discoveryId) =>
            AddActivity(new ListenServiceActivity(Service, GetServiceTransferMethods(transferMethodHandles)));

        public ActivityInfo CreateGetSnapshotActivity(int transferMethodHandle)
        {
            var stm = GetServiceTransferMethod(transferMethodHandle);
            // A single unknown handle fails the call, unlike the handle lists of discovery and
            // listen.
            return stm == null ? CreationFailed(nameof(CreateGetSnapshotActivity)) : AddActivity(new GetSnapshotServiceActivity(Service, stm));
        }

        /// <summary> The parameters carry nothing the simulation uses, so the expansion has no machine. </summary>
        public ActivityInfo CreateExpandSnapshotActivity(ExpandSnapshotActivityParameters esaParameters) =>
            AddActivity(new ExpandSnapshotServiceActivity(Service, default(ItemType), false, false, null));

        public ActivityInfo CreateBuildChangeListsActivity(int fillTaskHandle)
        {
            var serviceTask = GetServiceTask(fillTaskHandle);
            // Needs only the fill task; an unknown handle gives a CreationFailed result.
            return serviceTask == null ? CreationFailed(nameof(CreateBuildChangeListsActivity))
                : AddActivity(new BuildChangeListsServiceActivity(Service, serviceTask));
        }

        public ActivityInfo CreateTransferActivity(TransferActivityParameters transferActivityParameters)
        {
            var stm = GetServiceTransferMethod(transferActivityParameters.TransferMethodHandle);
            var fillTask = GetServiceTask(transferActivityParameters.FillTaskHandle);
            // Both the transfer method and the fill task must be known; AllowUndo is passed on
            // unchanged.
            return stm == null || fillTask == null ? CreationFailed(nameof(CreateTransferActivity))
                : AddActivity(new TransferServiceActivity(Service, stm, fillTask, transferActivityParameters.AllowUndo));
        }

        /// <summary> Starts the activity; null for an unknown handle. </summary>
        public ActivityInfo StartActivity(int activityHandle)
        {
            // Start is called whatever state the activity is in; the returned Info is the
            // activity's own object, so it shows whatever Start changed.
            var activity = Service.Activities.Get(activityHandle);
            activity?.Start();
            return activity?.Info;
        }

        /// <summary> Asks the activity to cancel, without waiting; null for an unknown handle. </summary>
        public ActivityInfo StopActivity(int activityHandle)
        {
            // Cancel only asks the activity to stop; the Info returned may still show it running.
            var activity = Service.Activities.Get(activityHandle);
            activity?.Cancel();
            return activity?.Info;
        }

        /// <summary> Stops the activity, waiting for it, then forgets it. </summary>
        public bool DeleteActivity(int activityHandle)
        {
            var activity = Service.Activities.Get(activityHandle);
            if (activity == null)
            {
                return false;
            }
            // The activity is stopped and waited for before it is announced and removed, so no
            // updates from it come after the Deleted notice.
            activity.stop();
            Service.NotifyActivityChanged(activity, MonitorChangeType.Deleted);
            // The Deleted notice has already gone out, so the monitors hear of the deletion even
            // if the table's Delete then returns false.
            return Service.Activities.Delete(activityHandle);
        }

        /// <summary> False for a handle that is not an app inventory. </summary>
        public bool ConfigureAppInventoryActivity(int appInventoryActivityHandle, AppInventoryAmount amount)
        {
            // Type patterns turn unknown handles and activities of any other kind into false
            // alike.
            if (!(Service.Activities.Get(appInventoryActivityHandle) is AppInventoryServiceActivity activity))
            {
                return false;
            }
            // Only the amount changes; an activity already running is not restarted.
            activity.AmountToDo = amount;
            return true;
        }

        /// <summary> The machines the discovery activity has found; null for a handle that is not a discovery. </summary>
        public IEnumerable<ConnectableMachine> GetConnectableMachines(int discoveryActivityHandle) =>
            (Service.Activities.Get(discoveryActivityHandle) as DiscoveryServiceActivity)?.ConnectableMachines;

        //****************************************************************
        //* Certificates
        //****************************************************************

        /// <summary> The simulated computer's certificate is named after the computer. </summary>
        public string GetDefaultCertificateName() => Service.ThisMachine.NetName;

        /// <summary>
        /// A certificate is made by the maker's certificate server, which the simulation does not
        /// ask: no certificate is made and the result is a failure (non-zero).
        /// </summary>
        public uint CreateCertificate(string serialNumber, string email, string caServer) => 1;

        //****************************************************************
        //* Not implemented for the mock
        //****************************************************************
        public bool AddRemoteMachine(ConnectableMachine machine, string discoveryId, bool bSecure) => throw new NotSupportedException();
        /// <summary>
        /// Each of these throws NotSupportedException at once, without touching the service state
        /// or notifying the monitors.
        /// </summary>
        public bool ApplyDataUpdate() => throw new NotSupportedException();
        public AppUpdateData CheckForUpdate() => throw new NotSupportedException();
        public RebootPendingReasons CheckRebootPending() => throw new NotSupportedException();
        public ActivityInfo CreateGenerateReportsActivity(int taskHandle, IEnumerable<ReportData> reports) => throw new NotSupportedException();
        public ActivityInfo CreateLoadMovingJournalActivity(int transferMethodHandle) => throw new NotSupportedException();
        public ActivityInfo CreateSaveMovingVanActivity(int fileTransferMethodHandle, int fillTaskHandle) => throw new NotSupportedException();
        public ActivityInfo CreateSaveSnapshotActivity(int fileTransferMethodHandle, int machineHandle) => throw new NotSupportedException();
        public ActivityInfo CreateUndoActivity() => throw new NotSupportedException();
        public EngineLogData GetEngineLogData() => throw new NotSupportedException();
        public string GetLastSerialNumber() => throw new NotSupportedException();
        public SslInfo GetLocalSslInfo() => throw new NotSupportedException();
        public IEnumerable<NetworkInfo> GetNetworkInfos() => throw new NotSupportedException();
        public SecurityProductsData GetSecurityProducts() => throw new NotSupportedException();
        public SerialNumberInfo GetSerialNumberInfo(string serialNumber) => throw new NotSupportedException();
        public SslInfo GetSslInfo(int networkTransferMethodHandle) => throw new NotSupportedException();
        public DateTime GetUndoTime() => throw new NotSupportedException();
        public uint GetValidNetworkAdapterCount() => throw new NotSupportedException();
        public string GetWindowsOld() => throw new NotSupportedException();
        public bool LaunchStartupAutoRun() => throw new NotSupportedException();
        public IEnumerable<ApplicationData> MachineGetApplications(int machineHandle, GetApplicationsParameters parameters, RequestedPage page) => throw new NotSupportedException();
        public IEnumerable<CategoryDefinition> MachineGetCategories(int machineHandle, CategoryParameters categoryParameters, RequestedPage page) => throw new NotSupportedException();
        public MachineDriveInfo MachineGetDriveInfo(int machineHandle) => throw new NotSupportedException();
        public IEnumerable<DriveSpaceData> MachineGetDriveSpace(int machineHandle) => throw new NotSupportedException();
        public IEnumerable<ApplicationData> MachineGetMicrosoftOfficeTrialApps(int machineHandle, GetApplicationsParameters parameters) => throw new NotSupportedException();
        public bool MarkUserDeferredComplete(string userName, string userSid) => throw new NotSupportedException();
        public bool Reboot(uint delay) => throw new NotSupportedException();
        public bool RefreshNetworkAdapters() => throw new NotSupportedException();
        public TestResultData RunTest(TestParameterData p) => throw new NotSupportedException();
        public bool SetDirection(ConnectableMachine remoteMachine) => throw new NotSupportedException();
        public void SetEngineLogData(EngineLogData data) => throw new NotSupportedException();
        public bool SetFileTransferMethodInfo(int fileTransferMethodHandle, FileTransferMethodInfo info) => throw new NotSupportedException();
        public bool SetImageTransferMethodInfo(int imageTransferMethodHandle, ImageMapData imageMapData) => throw new NotSupportedException();
        public bool SetProxyAuth(string proxy, string username, string Password) => throw new NotSupportedException();
        public bool SetWinUpgradeTransferMethodInfo(int winUpgradeTransferMethodHandle, WinUpgradeTransferMethodInfo info) => throw new NotSupportedException();
        public bool SuspendSleep(bool suspend) => throw new NotSupportedException();
        public CustomizationData TaskChangeApplicationData(int taskHandle, ApplicationData data) => throw new NotSupportedException();
        public CustomizationData TaskChangeContainerData(int taskHandle, ItemType type, string containerPath, string itemName, bool isContainer, bool? userSelected, string target, bool containerAllAppsOnly) => throw new NotSupportedException();
        public CustomizationData TaskChangeDriveMapping(int taskHandle, DrivePair drivePair) => throw new NotSupportedException();
        public CustomizationData TaskChangeItemFilter(int taskHandle, ItemType type, int index, ItemFilterData filter) => throw new NotSupportedException();
        public CustomizationData TaskChangeMigrationItems(int fillTaskHandle, MigrationItems items) => throw new NotSupportedException();
        public CustomizationData TaskChangeMiscSetting(int fillTaskHandle, MiscSettingData setting) => throw new NotSupportedException();
        public CustomizationData TaskChangeUserMapping(int taskHandle, UserMapping userMapping) => throw new NotSupportedException();
        public ApplicationData TaskGetApplicationData(int taskHandle, ulong applicationId) => throw new NotSupportedException();
        public IEnumerable<ApplicationData> TaskGetApplications(int taskHandle, GetApplicationsParameters parameters, RequestedPage page) => throw new NotSupportedException();
        public AuthorizationInfo TaskGetAuthorizationInfo(int taskHandle) => throw new NotSupportedException();
        public IEnumerable<TransferrableCategoryDefinition> TaskGetCategories(int taskHandle, CategoryParameters categoryParameters, RequestedPage page) => throw new NotSupportedException();
        public DriveData TaskGetDriveData(int taskHandle) => throw new NotSupportedException();
        public IEnumerable<ItemFilterData> TaskGetItemFilters(int taskHandle, ItemType type) => throw new NotSupportedException();
        public MigrationItems? TaskGetMigrationItems(int fillTaskHandle) => throw new NotSupportedException();
        public MiscSettingsData TaskGetMiscSettings(int fillTaskHandle) => throw new NotSupportedException();
        public IEnumerable<string> TaskGetRedistPackages(int unloadTaskHandle) => throw new NotSupportedException();
        public TaskStats TaskGetStats(int taskHandle, bool includeDriveSpace) => throw new NotSupportedException();
        public TransferContainerData TaskGetTransferContainerData(int taskHandle, ItemType type, CategoryDefinition category, string path, CountDetail countDetail, RequestedPage page) => throw new NotSupportedException();
        public TransferrableContainerData TaskGetTransferrableContainerData(int taskHandle, ItemType type, string path, bool withinBranch, CountDetail countDetail, bool includeTargets, bool allAppsOnly, RequestedPage page) => throw new NotSupportedException();
        public UserMappings TaskGetUserMappings(int taskHandle, bool regularUsersOnly) => throw new NotSupportedException();
        public FinishTransferData TaskPerformPostTransferActions(int taskHandle, bool dlmgrReboot) => throw new NotSupportedException();
        public bool TaskPrepareAuthorization(int taskHandle, AuthorizationRequestData authRequest) => throw new NotSupportedException();
        public CustomizationData TaskRemoveRedirection(int taskHandle, ItemType type, string containerPath, string itemName, bool isContainer, bool containerAllAppsOnly) => throw new NotSupportedException();
        public bool TaskSendAlert(int taskHandle, TaskAlertData alertData) => throw new NotSupportedException();
        public CustomizationData TaskSetUserPassword(int taskHandle, UserDetail user, string password) => throw new NotSupportedException();
        public bool TaskSetVanPassword(int taskHandle, string password) => throw new NotSupportedException();
        public CustomizationData TaskSwapItemFilters(int taskHandle, ItemType type, int index1, int index2) => throw new NotSupportedException();
        public bool TaskUploadApplicationReport(int taskHandle) => throw new NotSupportedException();
    }
}
