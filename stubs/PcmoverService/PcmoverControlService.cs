// Stand-in for the migration engine service of PcmoverService.dll, which is not rebuilt. It keeps a
// small state of its own (version, status, properties, controller, the handles it hands out) and
// answers from it; it migrates nothing, and it refuses every question about a serial number or a
// licence.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using Elretra.Pcmover.Contracts;
using Elretra.PcmoverService.Infrastructure;
using Elretra.Service.Contracts;
using Elretra.Service.Infrastructure;
using Elretra.Tools.Helpers;
using Elretra.Tools.Helpers.Wcf;

namespace Elretra.Pcmover.Service
{
    /// <summary>
    /// The PCmover service object. Machines, transfer methods, tasks and activities are kept by the
    /// handles it hands out; operations that would inspect or move data return a neutral value.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple,
        IncludeExceptionDetailInFaults = true)]
    public class PcmoverControlService : IPcmoverControl
    {
        private readonly LlTraceSource Ts;
        private readonly ManualResetEvent _exitEvent;
        private readonly object _lock = new object();
        private readonly Dictionary<int, object> _handles = new Dictionary<int, object>();
        private readonly Dictionary<string, string> _publicProperties = new Dictionary<string, string>();
        private readonly Dictionary<string, string> _controllerProperties = new Dictionary<string, string>();
        private readonly ControlCallbackManager<IPcmoverControlCallback> _controlCallbacks = new ControlCallbackManager<IPcmoverControlCallback>();
        private readonly MonitorCallbackManager<IPcmoverMonitorCallback> _monitorCallbacks;
        private readonly int _thisMachine;
        private int _lastHandle;
        private PcmoverState _state = PcmoverState.idle;
        private InitPcmoverData _initData;
        private bool _hasController;

        public PcmoverControlService(LlTraceSource ts, ManualResetEvent exitEvent)
        {
            Ts = ts;
            _exitEvent = exitEvent;
            _monitorCallbacks = new MonitorCallbackManager<IPcmoverMonitorCallback>(ts);
            _thisMachine = Keep(h => new MachineData { Handle = h, Type = MachineType.This, NetName = Environment.MachineName, FriendlyName = Environment.MachineName }).Handle;
        }

        // IPcmoverQuery
        public ActivityInfo GetActivityInfo(int activityHandle) => Get<ActivityInfo>(activityHandle);
        public int GetActivityMachineHandle(int machineActivityHandle) => 0;
        public ProgressInfo GetActivityProgressInfo(int activityHandle) => null;
        public int GetActivityTaskHandle(int taskActivityHandle) => 0;
        public int GetActivityTransferMethodHandle(int transferMethodActivityHandle) => 0;
        public IEnumerable<int> GetActivityTransferMethodHandles(int transferMethodsActivityHandle) => new int[0];
        public IEnumerable<ActivityInfo> GetAllActivityInfo() => All<ActivityInfo>();
        public IEnumerable<MachineData> GetAllMachineData() => All<MachineData>();
        public IDictionary<string, string> GetAllPublicProperties() => Copy(_publicProperties);
        public IEnumerable<PcmTaskData> GetAllTaskData() => All<PcmTaskData>();
        public IEnumerable<TransferMethodData> GetAllTransferMethodData() => All<TransferMethodData>();
        public AppInventoryStatus GetAppInventoryActivityStatus(int appInventoryActivityHandle) => null;
        public ExpandSnapshotActivityParameters GetExpandSnapshotActivityParameters(int expandSnapshotActivityHandle) => null;
        public FileTransferMethodInfo GetFileTransferMethodInfo(int fileTransferMethodHandle) => null;
        public IEnumerable<ReportData> GetGenerateReportsActivityData(int generateReportsActivityHandle) => new ReportData[0];
        public ImageMapData GetImageTransferMethodInfo(int imageTransferMethodHandle) => null;
        public InitPcmoverData GetInitPcmoverData() => _initData;
        public AppInventoryAmount? GetMachineAppInventoryAmount(int machineHandle) => null;
        public MachineData GetMachineData(int machineHandle) => Get<MachineData>(machineHandle);
        public NetworkStatsData GetNetworkStats() => null;
        public NetworkTransferMethodInfo GetNetworkTransferMethodInfo(int networkTransferMethodHandle) => null;
        public PcmoverStatusInfo GetPcmoverStatus() => new PcmoverStatusInfo(_state, HasController(), 0);

        /// <summary> The version of this assembly. </summary>
        public Version GetPcmoverVersion() => GetType().Assembly.GetName().Version;
        public string GetPublicProperty(string key) => Lookup(_publicProperties, key);
        public PcmTaskData GetTaskData(int taskHandle) => Get<PcmTaskData>(taskHandle);
        public TaskSummaryData GetTaskSummaryData(int taskHandle, bool regularUsersOnly) => null;
        public TransferProcessResult GetTaskTransferResult(int taskHandle) => default;
        public MachineData GetThisMachine() => Get<MachineData>(_thisMachine);
        public TransferActivityParameters GetTransferActivityParameters(int transferActivityHandle) => null;
        public TransferMethodData GetTransferMethodData(int transferMethodHandle) => Get<TransferMethodData>(transferMethodHandle);
        public TransferSpeeds GetTransferSpeeds(int transferActivityHandle) => null;
        public WinUpgradeTransferMethodInfo GetWinUpgradeTransferMethodInfo(int winUpgradeTransferMethodHandle) => null;

        /// <summary> The net.tcp address of the download service's endpoint of that type. </summary>
        public string GetDownloadManagerEndpointAddress(ServiceType serviceType)
        {
            LlEndpoint endpoint = serviceType == ServiceType.Query ? new DownloadQueryEndpoint()
                : serviceType == ServiceType.Monitor ? (LlEndpoint)new DownloadMonitorEndpoint() : new DownloadControlEndpoint();
            endpoint.Binding = endpoint.CreateBindingFromType(typeof(NetTcpBinding));
            return endpoint.Uri?.AbsoluteUri;
        }

        // IPcmoverMonitor
        public void ConfigureMonitorCallbacks(CallbackState monitorCallbackState) =>
            _monitorCallbacks.Configure(monitorCallbackState, OperationContext.Current.SessionId,
                OperationContext.Current.GetCallbackChannel<IPcmoverMonitorCallback>());

        // IPcmoverControl: the controller
        public bool BecomeController(CallbackState controlCallbackState)
        {
            var security = ServiceSecurityContext.Current;
            if (!_controlCallbacks.SetController(OperationContext.Current.GetCallbackChannel<IPcmoverControlCallback>(),
                security?.PrimaryIdentity, security?.WindowsIdentity, controlCallbackState))
            {
                return false;
            }
            _hasController = true;
            OnStatusChanged();
            return true;
        }

        public void StopBeingController()
        {
            if (_controlCallbacks.IsController)
            {
                _controlCallbacks.StopBeingController();
                _hasController = false;
                OnStatusChanged();
            }
        }

        public void ConfigureControlCallbacks(CallbackState controlCallbackState) => _controlCallbacks.ConfigureControlCallbacks(controlCallbackState);

        /// <summary> No prompt is ever sent, so no reply is awaited. </summary>
        public void SendCallbackReply(int replyHandle, int reply) => Ts?.TraceCaller($"No prompt {replyHandle} waits for a reply");

        // IPcmoverControl: the state of the service
        public PcmoverState InitPcmoverApp(InitPcmoverData data) => SetState(PcmoverState.initialized, data);

        /// <summary> Back to idle; with <paramref name="terminateService"/>, terminated, and the host process is told to end. </summary>
        public PcmoverState ShutdownPcmoverApp(bool terminateService)
        {
            var state = SetState(terminateService ? PcmoverState.terminated : PcmoverState.idle, null);
            if (terminateService)
            {
                _exitEvent?.Set();
            }
            return state;
        }

        // IPcmoverControl: properties
        public void ClearAllProperties()
        {
            lock (_lock)
            {
                _publicProperties.Clear();
                _controllerProperties.Clear();
            }
        }

        public IDictionary<string, string> GetAllControllerProperties() => Copy(_controllerProperties);
        public string GetControllerProperty(string key) => Lookup(_controllerProperties, key);
        public void SetControllerProperty(string key, string value) => Store(_controllerProperties, key, value);

        public void SetPublicProperty(string key, string value)
        {
            Store(_publicProperties, key, value);
            _monitorCallbacks.Call(cb => cb.PublicPropertyChanged(key, value));
        }

        // IPcmoverControl: handles
        public int CreateTransferMethod(TransferMethodEnum tm) => Keep(h => new TransferMethodData { Handle = h, TransferMethodType = tm }).Handle;
        public int CreateFillTask(int oldMachineHandle, int newMachineHandle, int transferMethodHandle, string selectionRoots) =>
            Keep(h => new PcmTaskData { Handle = h, TaskType = PcmTaskType.Fill, SourceMachineHandle = oldMachineHandle, DestMachineHandle = newMachineHandle }).Handle;
        public ActivityInfo CreateAppInventoryActivity(int machineHandle, AppInventoryAmount amount) => NewActivity(ActivityType.AppInventory);
        public ActivityInfo CreateBuildChangeListsActivity(int fillTaskHandle) => NewActivity(ActivityType.BuildChangeLists);
        public ActivityInfo CreateDiscoveryActivity(IEnumerable<int> transferMethodHandles, int timeout, string discoveryId) => NewActivity(ActivityType.Discovery);
        public ActivityInfo CreateExpandSnapshotActivity(ExpandSnapshotActivityParameters esaParameters) => NewActivity(ActivityType.ExpandSnapshot);
        public ActivityInfo CreateGenerateReportsActivity(int taskHandle, IEnumerable<ReportData> reports) => NewActivity(ActivityType.GenerateReports);
        public ActivityInfo CreateGetSnapshotActivity(int transferMethodHandle) => NewActivity(ActivityType.GetSnapshot);
        public ActivityInfo CreateListenActivity(IEnumerable<int> transferMethodHandles, string discoveryId) => NewActivity(ActivityType.Listen);
        public ActivityInfo CreateLoadMovingJournalActivity(int transferMethodHandle) => NewActivity(ActivityType.LoadMovingJournal);
        public ActivityInfo CreateSaveMovingVanActivity(int fileTransferMethodHandle, int fillTaskHandle) => NewActivity(ActivityType.SaveMovingVan);
        public ActivityInfo CreateSaveSnapshotActivity(int fileTransferMethodHandle, int machineHandle) => NewActivity(ActivityType.SaveSnapshot);
        public ActivityInfo CreateTransferActivity(TransferActivityParameters transferActivityParameters) => NewActivity(ActivityType.Transfer);
        public ActivityInfo CreateUndoActivity() => NewActivity(ActivityType.Undo);

        /// <summary> Nothing runs: an activity stays as it was created. </summary>
        public ActivityInfo StartActivity(int activityHandle) => Get<ActivityInfo>(activityHandle);
        public ActivityInfo StopActivity(int activityHandle) => Get<ActivityInfo>(activityHandle);
        public bool DeleteActivity(int activityHandle) => Delete<ActivityInfo>(activityHandle);
        public bool DeleteMachine(int machineHandle) => Delete<MachineData>(machineHandle);
        public bool DeleteTask(int taskHandle) => Delete<PcmTaskData>(taskHandle);
        public bool DeleteTransferMethod(int transferMethodHandle) => Delete<TransferMethodData>(transferMethodHandle);

        // IPcmoverControl: serial numbers and licences, always refused
        public uint CreateCertificate(string serialNumber, string email, string caServer) => throw Refused(nameof(CreateCertificate));
        public string GetLastSerialNumber() => throw Refused(nameof(GetLastSerialNumber));
        public SerialNumberInfo GetSerialNumberInfo(string serialNumber) => throw Refused(nameof(GetSerialNumberInfo));
        public AuthorizationInfo TaskGetAuthorizationInfo(int taskHandle) => throw Refused(nameof(TaskGetAuthorizationInfo));
        public bool TaskPrepareAuthorization(int taskHandle, AuthorizationRequestData authRequest) => throw Refused(nameof(TaskPrepareAuthorization));

        // IPcmoverControl: the rest does nothing and returns a neutral value
        public bool AddRemoteMachine(ConnectableMachine machine, string discoveryId, bool bSecure) => false;
        public bool ApplyDataUpdate() => false;
        public AppUpdateData CheckForUpdate() => null;
        public RebootPendingReasons CheckRebootPending() => RebootPendingReasons.None;
        public bool ConfigureAppInventoryActivity(int appInventoryActivityHandle, AppInventoryAmount amount) => false;
        public IEnumerable<ConnectableMachine> GetConnectableMachines(int discoveryActivityHandle) => new ConnectableMachine[0];
        public ConnectionPolicyMethods GetConnectionPolicyMethods() => ConnectionPolicyMethods.None;
        public string GetDefaultCertificateName() => null;
        public IEnumerable<TransferMethodEnum> GetDiscoveryTransferMethods() => new TransferMethodEnum[0];
        public EngineLogData GetEngineLogData() => null;
        public SslInfo GetLocalSslInfo() => null;
        public IEnumerable<NetworkInfo> GetNetworkInfos() => new NetworkInfo[0];
        public string GetPolicy(RequestedPage page) => null;
        public SecurityProductsData GetSecurityProducts() => null;
        public SslInfo GetSslInfo(int networkTransferMethodHandle) => null;
        public DateTime GetUndoTime() => DateTime.MinValue;
        public uint GetValidNetworkAdapterCount() => 0;
        public string GetWindowsOld() => null;
        public bool LaunchStartupAutoRun() => false;
        public IEnumerable<ApplicationData> MachineGetApplications(int machineHandle, GetApplicationsParameters parameters, RequestedPage page) => new ApplicationData[0];
        public IEnumerable<CategoryDefinition> MachineGetCategories(int machineHandle, CategoryParameters categoryParameters, RequestedPage page) => new CategoryDefinition[0];
        public MachineDriveInfo MachineGetDriveInfo(int machineHandle) => null;
        public IEnumerable<DriveSpaceData> MachineGetDriveSpace(int machineHandle) => new DriveSpaceData[0];
        public IEnumerable<ApplicationData> MachineGetMicrosoftOfficeTrialApps(int machineHandle, GetApplicationsParameters parameters) => new ApplicationData[0];
        public bool MarkUserDeferredComplete(string userName, string userSid) => false;
        public bool Reboot(uint delay) => false;
        public bool RefreshNetworkAdapters() => false;
        public TestResultData RunTest(TestParameterData p) => null;
        public bool SetDirection(ConnectableMachine remoteMachine) => false;
        public void SetEngineLogData(EngineLogData data) { }
        public bool SetFileTransferMethodInfo(int fileTransferMethodHandle, FileTransferMethodInfo info) => false;
        public bool SetImageTransferMethodInfo(int imageTransferMethodHandle, ImageMapData imageMapData) => false;
        public bool SetNetworkTransferMethodInfo(int networkTransferMethodHandle, NetworkTransferMethodInfo info) => false;
        public bool SetPolicy(string p, int fullSize, bool firstPage, bool lastPage) => false;
        public void SetProductCulture(string language, string country) { }
        public bool SetProxyAuth(string proxy, string username, string Password) => false;
        public bool SetWinUpgradeTransferMethodInfo(int winUpgradeTransferMethodHandle, WinUpgradeTransferMethodInfo info) => false;
        public bool SuspendSleep(bool suspend) => false;
        public CustomizationData TaskChangeApplicationData(int taskHandle, ApplicationData data) => null;
        public CustomizationData TaskChangeContainerData(int taskHandle, ItemType type, string containerPath, string itemName, bool isContainer, bool? userSelected, string target, bool containerAllAppsOnly) => null;
        public CustomizationData TaskChangeDriveMapping(int taskHandle, DrivePair drivePair) => null;
        public CustomizationData TaskChangeItemFilter(int taskHandle, ItemType type, int index, ItemFilterData filter) => null;
        public CustomizationData TaskChangeMigrationItems(int fillTaskHandle, MigrationItems items) => null;
        public CustomizationData TaskChangeMiscSetting(int fillTaskHandle, MiscSettingData setting) => null;
        public CustomizationData TaskChangeUserMapping(int taskHandle, UserMapping userMapping) => null;
        public ApplicationData TaskGetApplicationData(int taskHandle, ulong applicationId) => null;
        public IEnumerable<ApplicationData> TaskGetApplications(int taskHandle, GetApplicationsParameters parameters, RequestedPage page) => new ApplicationData[0];
        public IEnumerable<TransferrableCategoryDefinition> TaskGetCategories(int taskHandle, CategoryParameters categoryParameters, RequestedPage page) => new TransferrableCategoryDefinition[0];
        public DriveData TaskGetDriveData(int taskHandle) => null;
        public IEnumerable<ItemFilterData> TaskGetItemFilters(int taskHandle, ItemType type) => new ItemFilterData[0];
        public MigrationItems? TaskGetMigrationItems(int fillTaskHandle) => null;
        public MiscSettingsData TaskGetMiscSettings(int fillTaskHandle) => null;
        public IEnumerable<string> TaskGetRedistPackages(int unloadTaskHandle) => new string[0];
        public TaskStats TaskGetStats(int taskHandle, bool includeDriveSpace) => null;
        public TransferContainerData TaskGetTransferContainerData(int taskHandle, ItemType type, CategoryDefinition category, string path, CountDetail countDetail, RequestedPage page) => null;
        public TransferrableContainerData TaskGetTransferrableContainerData(int taskHandle, ItemType type, string path, bool withinBranch, CountDetail countDetail, bool includeTargets, bool allAppsOnly, RequestedPage page) => null;
        public UserMappings TaskGetUserMappings(int taskHandle, bool regularUsersOnly) => null;
        public FinishTransferData TaskPerformPostTransferActions(int taskHandle, bool dlmgrReboot) => null;
        public CustomizationData TaskRemoveRedirection(int taskHandle, ItemType type, string containerPath, string itemName, bool isContainer, bool containerAllAppsOnly) => null;
        public bool TaskSendAlert(int taskHandle, TaskAlertData alertData) => false;
        public CustomizationData TaskSetUserPassword(int taskHandle, UserDetail user, string password) => null;
        public bool TaskSetVanPassword(int taskHandle, string password) => false;
        public CustomizationData TaskSwapItemFilters(int taskHandle, ItemType type, int index1, int index2) => null;
        public bool TaskUploadApplicationReport(int taskHandle) => false;

        /// <summary> A controller whose channel has gone no longer counts. </summary>
        private bool HasController() => _hasController = _hasController && _controlCallbacks.ValidateControlCallback();

        private PcmoverState SetState(PcmoverState state, InitPcmoverData data)
        {
            lock (_lock)
            {
                _state = state;
                _initData = data;
            }
            Ts?.TraceCaller($"PcmoverState: {state}");
            OnStatusChanged();
            return state;
        }

        private void OnStatusChanged()
        {
            var status = GetPcmoverStatus();
            _monitorCallbacks.Call(cb => cb.PcmoverStatusChanged(status));
        }

        private FaultException Refused(string operation)
        {
            Ts?.TraceCaller(operation + " refused");
            return new FaultException(operation + ": serial numbers and licences are refused");
        }

        /// <summary> Hands out the next handle to the item that <paramref name="create"/> makes for it. </summary>
        private T Keep<T>(Func<int, T> create)
        {
            lock (_lock)
            {
                var item = create(++_lastHandle);
                _handles[_lastHandle] = item;
                return item;
            }
        }

        private ActivityInfo NewActivity(ActivityType type) => Keep(h => new ActivityInfo { Handle = h, Type = type, State = ActivityState.Idle });

        private T Get<T>(int handle) where T : class
        {
            lock (_lock)
            {
                return _handles.TryGetValue(handle, out var item) ? item as T : null;
            }
        }

        private T[] All<T>()
        {
            lock (_lock)
            {
                return _handles.Values.OfType<T>().ToArray();
            }
        }

        private bool Delete<T>(int handle) where T : class
        {
            lock (_lock)
            {
                return Get<T>(handle) != null && _handles.Remove(handle);
            }
        }

        private IDictionary<string, string> Copy(Dictionary<string, string> properties)
        {
            lock (_lock)
            {
                return new Dictionary<string, string>(properties);
            }
        }

        private string Lookup(Dictionary<string, string> properties, string key)
        {
            lock (_lock)
            {
                return properties.TryGetValue(key, out var value) ? value : null;
            }
        }

        private void Store(Dictionary<string, string> properties, string key, string value)
        {
            lock (_lock)
            {
                properties[key] = value;
            }
        }
    }
}
