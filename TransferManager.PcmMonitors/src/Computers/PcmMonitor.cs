using Elretra.Download.Contracts;
using Elretra.Pcmover.ClientEngine;
using Elretra.Pcmover.Contracts;
using Elretra.PcmoverLoad.Contracts;
using Elretra.PcmoverUnified.Contracts;
using Elretra.PcmoverService.Infrastructure;
using Elretra.Service.Contracts;
using Prism.Events;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using TransferManager.Infrastructure;
using Elretra.Tools.Helpers;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using TransferManager.PcmMonitors.Transfers;
using TransferManager.PcmMonitors.Properties;
using RebootStateFlags = Elretra.Tools.Helpers.RebootPendingReasons;

namespace TransferManager.PcmMonitors.Computers
{
    /// <summary> Encapsulate a PCmover service on another host.
    /// This component can monitor that service's public properties, installed version,
    ///   and surveys the activities and transfer methods that it knows about.
    /// It can take control over that service and perform a transfer.
    /// </summary>
    public class PcmMonitor : BindableBase, IPcmoverServiceData, IDisposable, IComputerNames
    {
        internal bool _analyzeAfterChange = false;

        private object _updateLock = new object();                  // Lock while starting update thread

        private LoaderDirectMonitorManager _loaderMonitorManager;       // WCF client connection to LoaderService on host.
        private PcmoverDirectMonitorManager _pcmoverMonitorManager;     // WCF client connection to Pcmover.Monitor on host.
        private DownloadDirectMonitorManager _downloadMonitorManager;   // WCF client connection to Download on host.
        private UnifiedMonitorManager _unifiedMonitorManager;       // WCF client connection to Unified on host.

        private bool _updating;             // True within update lock
        private bool _needsUpdate;          // Monitor in need of attention
        private object _loadMonitorLock = new object(); // Lock while starting load state monitoring thread
        private bool _loadMonitorActive;    // true if the thread that monitors the load state of PCmover is active.
        #region Update Queries
        private IPcmoverMonitor MonitorInterface =>  // returns this way, unfortunately, until the Pcmover.Monitor is merged (or eliminated) in Unified.Pcmover
            _pcmoverMonitorManager.MonitorInterface ?? _unifiedMonitorManager.Pcmover?.MonitorInterface;
        #endregion Update Queries
        #region Update Attributes
        /// <summary> Gets a reference to the model to which this represents the Monitor. </summary>
        public PcmServiceModel Model { get; }
        /// <summary> Gets a unique identifier for this instance of PcmMonitor. </summary>
        public int Id { get; }
        /// <summary> Gets the machine name of the other computer. </summary>
        public string MachineName => ThisMachineInfo?.MachineName ?? HostName; 
        /// <summary> Gets the display name of the other computer. </summary>
        public string DisplayName => ComputerNames.GetDisplayName(HostName, MachineName);
        /// <summary> Gets the set of unified contracts that are available to this host's Unified service. </summary>
        public AvailablePcmoverContracts UnifiedContracts => _unifiedMonitorManager?.AvailableContracts ?? default(AvailablePcmoverContracts);
        /// <summary> Returns true iff the host has a unified WCF endpoint defined in the model. </summary>
        public bool HasUnifiedEndpoint => Model.Endpoints.HasUnifiedEndpoint;
        /// <summary> Returns true iff the host supports Pcmover through a unified wcf connection. </summary>
        public bool HasPcmoverUnifiedContract => UnifiedContracts.HasFlag(AvailablePcmoverContracts.Pcmover);

        /// <summary> Returns true iff the host supports Loader service through a unified wcf connection. </summary>
        public bool HasLoaderUnifiedContract => UnifiedContracts.HasLoader();

        /// <summary> Returns true iff the host supports a control connection to PCmover. </summary>
        /// <remarks> The LoaderService url is used to calculate the Control url, so if it is 
        /// present, PCmover should be able to connect later.</remarks>
        public bool HasControlEndpoint => Model.Endpoints.PcmoverControlEndpoint != null;

        /// <summary> True iff there might be a Pcmover service running on this host. </summary>
        public bool IsPcmoverAvailable => HasControlEndpoint || HasPcmoverUnifiedContract;

        /// <summary> True iff there might be a Load service running on this host. </summary>
        public bool IsLoaderAvailable => HasLoaderEndpoint || HasLoaderUnifiedContract;

        /// <summary> Includes states of LoadMonitor and PcmoverMonitor and Activities List. </summary>
        public PcmMonitorState MonitorState { get; }

        /// <summary> Gets the message describing the current state of the ongoing transfer. </summary>
        public string TransferState
        {
            get => _transferState;
            private set { if (SetProperty(ref _transferState, value)) TraceInformation("transfer state: " + value); }
        }
        private string _transferState = Resources.TransferStateNotStarted;

        /// <summary> The type of the ongoing transfer </summary>
        public PcmoverTransferState.TransferTypeEnum TransferType
        {
            get => _transferType;
            private set { SetProperty(ref _transferType, value); }
        }
        private PcmoverTransferState.TransferTypeEnum _transferType;

        // Keep lists of Pcmover data

        public object ServiceObjectsLock { get; } = new object();
        readonly Dictionary<string, string> _publicProperties = new Dictionary<string, string>();
        public ObservableCollection<ActivityModel> Activities { get; private set; } = new ObservableCollection<ActivityModel>(); // ActivityInfos known by monitor
        public ObservableCollection<MachineData> Machines { get; private set; } = new ObservableCollection<MachineData>();
        readonly Dictionary<int, TransferActivityParameters> _transferActivityParametersCache = new Dictionary<int, TransferActivityParameters>();
        readonly Dictionary<int, TaskSummaryData> _taskSummaryDataCache = new Dictionary<int, TaskSummaryData>();
        readonly Dictionary<int, int> _activityTaskCache = new Dictionary<int, int>();
        readonly Dictionary<int, int> _activityTransferMethodCache = new Dictionary<int, int>();
        readonly Dictionary<int, int> _activityMachineCache = new Dictionary<int, int>();

        /// <summary> Defines the machine transferring (to/from us) or our machine in an uninteresting transfer. </summary>
        public MachineData ThisMachine => Analysis.ThisMachine;   /// <summary> Gets the list of Tasks used by the the transfer. </summary>
        public ObservableCollection<PcmTaskData> Tasks { get; private set; } = new ObservableCollection<PcmTaskData>();

        /// <summary> Gets the list of TransferMethods used by the the transfer. </summary>
        public ObservableCollection<TransferMethodData> TransferMethods { get; private set; } = new ObservableCollection<TransferMethodData>();

        /// <summary> Returns true iff the host defines a wcf connection to the Loader service. </summary>
        public bool HasLoaderEndpoint => Model.Endpoints.HasLoaderEndpoint;

        public LlTraceSource Ts { get; }


        #endregion
        #region Load
        /// <summary> Gets or sets the ThisMachine information received from the Load Service. </summary>
        public LoaderInfo ThisMachineInfo
        {
            get => _thisMachineInfo;
            internal set
            {
                // The dependent flags are recalculated before the name change notifications and
                // the event, so subscribers see consistent values.
                if (SetProperty(ref _thisMachineInfo, value))
                {
                    TraceInformation(value.ToString());
                    CalculateCanStartTransfer();
                    CalculateRebootRequired();
                    CalculateIsPcmoverInaccessible();

                    RaisePropertyChanged(nameof(MachineName));
                    RaisePropertyChanged(nameof(DisplayName));
                    EventAggregator?.GetEvent<PcmMonitorEvents.MachineInfoChanged>().Publish(this);
                }
            }
        }
        private LoaderInfo _thisMachineInfo;

        /// <summary> Gets True iff the machine needs a reboot. </summary>
        public bool RebootRequired
        {
            get => _rebootRequired;
            private set => SetProperty(ref _rebootRequired, value);
        }

        private bool _rebootRequired;

        /// <summary> Called when ThisMachineInfo changes.  Called on SockServer thread. </summary>
        internal void CalculateRebootRequired() => RebootRequired = ThisMachineInfo != null && (ThisMachineInfo.RebootPending & (RebootStateFlags.BlockUsage | RebootStateFlags.RebootPending)) != 0;

        /// <summary> Gets True iff the machine has PCmover installed but PCmover is not connectible. </summary>
        public bool IsPcmoverInaccessible
        {
            get => _isPcmoverInaccessible;
            private set => SetProperty(ref _isPcmoverInaccessible, value);
        }
        private bool _isPcmoverInaccessible;
        /// <summary> Called when ThisMachineInfo changes.  Called on Gui thread. </summary>
        private void CalculateIsPcmoverInaccessible() => IsPcmoverInaccessible = ThisMachineInfo != null && !ThisMachineInfo.IsPcmoverAccessible;
        #endregion Load
        #region Start Transfer

        /// <summary> True iff this instance can participate in the currently requested pairing. </summary>
        public bool CanStartTransfer
        {
            get => _canStartTransfer;
            private set => SetProperty(ref _canStartTransfer, value);
        }
        private bool _canStartTransfer;

        /// <summary> The transfer this machine wants to perform, or null. </summary>
        public TransferModel Transfer
        {
            get => _transfer;
            set { if (SetProperty(ref _transfer, value)) CalculateCanStartTransfer(); }
        }
        private TransferModel _transfer;

        public bool HasEndpoints => Model.Endpoints.HasAny;

        public bool IsInDrivenTransfer => Transfer != null && Transfer.DriveTransfer != null;

        private void CalculateCanStartTransfer() { CanStartTransfer = DetermineCanStartTransfer(); }   // CalculateCanStartTransfer
        /// <summary>
        /// An existing Transfer always disqualifies. Monitor states not listed in the switch
        /// qualify.
        /// </summary>
        private bool DetermineCanStartTransfer()
        {
            if (Transfer != null)                                   // if we have requested a transfer
                return false;                                       //  we cannot start this transfer
            switch (MonitorState.State)                             // otherwise
            {
                case PcmMonitorState.MonitorState.LoadFailed:       // if we failed to load,
                    return false;                                   // then we cannot start a transfer
                case PcmMonitorState.MonitorState.UseLoadState:     // if we should follow LoadState
                    // Under UseLoadState, only an unloaded host whose PCmover is installed but not
                    // accessible is excluded.
                    if (MonitorState.LoadState == LoadState.Unloaded && IsPcmoverInaccessible)
                        return false;                               // and PCmover is not loaded but is present 
                    break;                                          // fall through to include in the transfer
                case PcmMonitorState.MonitorState.UsePcmoverState:  // otherwise we should follow PcmoverState
                    // Under UsePcmoverState, any controller or any PCmover state other than
                    // NotRunning means the host is in use.
                    if (MonitorState.HasController || MonitorState.PcmoverState != PcmoverState.NotRunning)
                        return false;                               // if someone else is using pcmover, disqualify
                    break;
            }
            return true;                                            // otherwise, we qualify
        }
        #endregion Start Transfer
        #region IPcmoverServiceData implementation

        /// <summary> True iff there are Activities currently running. </summary>
        public bool IsActivityRunning
        {
            get
            {
                // Analysis, Shutdown and Import count as running regardless of the activity list.
                switch(MonitorState.PcmoverState)
                {
                    case PcmoverState.Analysis:
                    case PcmoverState.Shutdown:
                    case PcmoverState.Import:
                        return true;
                    default:
                        break;
                }
                if (MonitorState.DownloadStatusInfo.State == DownloadState.Downloading) 
                    return true;
                // The activity list is read under ServiceObjectsLock because handlers and Analyze
                // change it from other threads.
                lock (ServiceObjectsLock)
                {
                    foreach (var ac in Activities)
                    {
                        var info = ac.Info;
                        // Download activities are skipped here because download activity is judged
                        // from DownloadStatusInfo above.
                        if (info.Type == ActivityType.Download) continue;

                        if (info.State.IsRunning())
                            if (info.Type != ActivityType.Listen || !((ListenActivityPhase)info.Phase).IsIdle())
                                return true;
                    }
                }
                return false;
            }
        }

        /// <summary> Gets the PcmoverServiceAnalysis component. </summary>
        public PcmoverServiceAnalysis Analysis { get; }

        /// <summary> Internal use.  Gets whether this monitor is new. </summary>
        public bool IsAddded { get; }
        #endregion
        public PcmMonitor(PcmServiceModel model, IPcmoverWcf pcmoverWcf, Prism.Events.IEventAggregator eventAggregator,
            LlTraceSource ts, bool isAdded = false)
        {
            Model = model;
            Id = _nextId++;
            Ts = ts;
            IsAddded = isAdded;
            Ts.TraceEvent(TraceEventType.Verbose, $@"PcmMonitor constructor: {HostName} {Id} {Model.ModelId}");
            PcmoverWcf = pcmoverWcf;
            EventAggregator = eventAggregator;
            Analysis = new PcmoverServiceAnalysis(this, ts);

            MonitorState = new PcmMonitorState(this);

            _loaderMonitorManager = new LoaderDirectMonitorManager(this);
            _pcmoverMonitorManager = new PcmoverDirectMonitorManager(this);
            _downloadMonitorManager = new DownloadDirectMonitorManager(this);
            _unifiedMonitorManager = new UnifiedMonitorManager(this);
            // The rest of construction runs later on the dispatcher thread, after the constructor
            // returns. Application.Current must exist when a monitor is created.
            Application.Current.Dispatcher.BeginInvoke(new Action(FinishConstruction));
        }
        private void FinishConstruction()
        {
            // Until FinishConstruction runs, PcmServiceEventAggregator is null and no service
            // events are subscribed.
            PcmServiceEventAggregator = new EventAggregator();
            MonitorState.PropertyChanged += MonitorState_PropertyChanged;
            Model.Endpoints.PropertyChanged += Endpoints_PropertyChanged;
            // The service event handlers run on the UI thread, so the observable collections bound
            // to the view change on that thread.
            PcmServiceEventAggregator.GetEvent<PcmServiceEvents.PcmoverMonitorUpdateStatusInfo>()
                .Subscribe(OnPcmoverStateChanged, ThreadOption.UIThread);
            PcmServiceEventAggregator.GetEvent<PcmServiceEvents.MonitorActivityChanged>()
                .Subscribe(OnActivityChanged, ThreadOption.UIThread);
            PcmServiceEventAggregator.GetEvent<PcmServiceEvents.MonitorProgress>()
                .Subscribe(OnProgress, ThreadOption.UIThread);
            PcmServiceEventAggregator.GetEvent<PcmServiceEvents.MonitorMachineChanged>()
                .Subscribe(OnMachineChanged, ThreadOption.UIThread);
            PcmServiceEventAggregator.GetEvent<PcmServiceEvents.MonitorTaskChanged>()
                .Subscribe(OnTaskChanged, ThreadOption.UIThread);
            PcmServiceEventAggregator.GetEvent<PcmServiceEvents.MonitorTransferMethodChanged>()
                .Subscribe(OnTransferMethodChanged, ThreadOption.UIThread);
            PcmServiceEventAggregator.GetEvent<PcmServiceEvents.MonitorPublicPropertyChanged>()
                .Subscribe(OnPublicPropertyChanged, ThreadOption.UIThread);
            PcmServiceEventAggregator.GetEvent<PcmServiceEvents.DownloadMonitorUpdateStatusInfo>()
                 .Subscribe(OnDownloadStateChanged, ThreadOption.UIThread);
            PcmServiceEventAggregator.GetEvent<ClearMonitorData>().Subscribe(OnClearMonitorData, ThreadOption.UIThread);
            PcmServiceEventAggregator.GetEvent<PerformAnalysisEvent>().Subscribe(OnPerformAnalysis, ThreadOption.UIThread);

            // This subscription uses the publisher's thread, unlike the service events. Dispose
            // unsubscribes it, with the state and endpoint handlers above.
            EventAggregator?.GetEvent<DiscoveryEvents.EndpointRefreshed>().Subscribe(OnEndpointRefreshed);

            CalculateRebootRequired(); // to update RebootRequired state
            CalculateCanStartTransfer(); // to update CanStartTransfer state.
            // Without an aggregator no connection update starts here. Later endpoint changes can
            // still start one.
            if (EventAggregator != null)
            {
                Ts.TraceEvent(TraceEventType.Verbose, $@"PcmMonitor constructor: {HostName} doing first UpdateConnection");
                UpdateConnection();
            }
        }

        /// <summary>
        /// The finalizer path only marks the monitor disposed. It does not touch the load monitor
        /// or any subscription.
        /// </summary>
        ~PcmMonitor()
        {
            Dispose(false);
        }

        #region Tracing
        private void Trace(TraceEventType type, string message, [CallerMemberName] string caller = "")
        {
            if (message == null)
                Ts.TraceCaller(type, HostName, caller);
            else
                Ts.TraceCaller(type, HostName + " " + message, caller);
        }

        internal void TraceInformation(string message, [CallerMemberName] string source = "") => Trace(TraceEventType.Information, message, source);

        internal void TraceVerbose(string message, [CallerMemberName] string source = "") => Trace(TraceEventType.Verbose, message, source);

        internal void TraceError(string message, [CallerMemberName] string source = "") => Trace(TraceEventType.Error, message, source);

        internal void TraceException(Exception ex, [CallerMemberName] string source = "") => Ts.TraceException(ex, source + " " + HostName);

        internal void TraceException(Exception ex, LlTraceSource.ExceptionDetails details, [CallerMemberName] string caller = "") => Ts.TraceException(ex, details, caller + " " + HostName);
        #endregion Tracing

        #region Get Endpoints
        /// <summary> Blocking function gets loader connection. </summary>
        public async Task<IPcmoverLoaderConnection> GetLoaderConnectionAsync()

        {
            var endpoints = Model?.Endpoints;
            if (endpoints == null)
                return null;
            // The LoaderUi endpoint is tried first and a null result falls through. A
            // LoaderService result is returned as is, even when null, so Unified is tried only
            // when neither Loader endpoint exists.
            var endpoint = endpoints.LoaderUiEndpoint;
            if (endpoint != null)
            {
                var retval = await PcmoverWcf.ConnectToLoaderUiAsync(endpoint);
                if (retval != null)
                    return retval;
            }
            endpoint = endpoints.LoaderServiceEndpoint;
            if (endpoint != null)
                return await PcmoverWcf.ConnectToLoaderServiceAsync(endpoint);
            endpoint = endpoints.UnifiedEndpoint;
            if (endpoint != null)
            {
                var callback = new PcmoverUnifiedCallback(null, null, null, null, null);
                var unifiedConnection = await PcmoverWcf.ConnectToUnifiedAsync(endpoint, callback);
                var retval = new UnifiedLoadConnection(unifiedConnection, true);
                // The Unified connection is returned only if it opened. Otherwise the result is
                // null.
                return retval.IsOpen ? retval : null;
            }
            TraceError("No Load endpoint or Unified endpoint with Load available");
            return null;
        }

        /// <summary> Blocking function gets control connection. </summary>
        public async Task<IPcmoverControlConnection> GetPcmoverControlConnectionAsync(IPcmoverControlCallback controlCallback)
        {
            EndpointAddress endpoint = Model?.Endpoints?.PcmoverControlEndpoint;
            if (endpoint != null)
                return await PcmoverWcf.ConnectToPcmoverControlAsync(endpoint, controlCallback);
            endpoint = Model?.Endpoints?.UnifiedEndpoint;
            if (endpoint != null)
            {
                // controlCallback is also used as the monitor callback. The explicit cast throws
                // InvalidCastException if it does not implement IPcmoverMonitorCallback.
                var callback = new PcmoverUnifiedCallback(null, controlCallback, (IPcmoverMonitorCallback)controlCallback, null, null);
                var unifiedConnection = await PcmoverWcf.ConnectToUnifiedAsync(endpoint, callback);
                var retval = new UnifiedPcmoverControlConnection(unifiedConnection, true);
                // A Unified connection that did not open yields null, the same as having no
                // endpoint.
                return !retval.IsOpen ? null : retval;
            }
            TraceError("No Pcmover Control endpoint or Unified endpoint with Pcmover available");
            return null;
        }
        #endregion Get Endpoints
        #region Commands

        /// <summary> Blocking function to issue commands through an automatically managed control endpoint. </summary>
        public async Task<IssueCommandsResultInfo> IssueControlCommandsAsync(Action<PcmMonitorClientEngine> func)
        {
            // The result starts with default values. Each path below sets Result, and
            // ConnectionResult stays unset if the connection attempt throws.
            var result = new IssueCommandsResultInfo();
            PcmMonitorClientEngine clientEngine = null;
            try
            {
                // open
                clientEngine = new PcmMonitorClientEngine(this, Ts);
                var controlCallback = new PcmoverControlCallback(clientEngine, null, Ts);
                result.ConnectionResult = await clientEngine.ConnectToControlAsync(controlCallback);
                if (result.ConnectionResult.IsConnected)
                {
                    if (clientEngine.BecomeController())
                    {
                        // An exception thrown by func is caught below and reported as
                        // UnexpectedException, not as CommandFailed.
                        func(clientEngine);
                        result.Result = IssueCommandsResult.Success;
                    }
                    else
                    {
                        TraceVerbose("Cannot control PCmover to issue commands");
                        result.Result = IssueCommandsResult.CannotControl;
                    }
                }
                else
                {
                    TraceVerbose("Cannot connect to PCmover service to issue commands");
                    result.Result = IssueCommandsResult.CannotConnect;
                }
            }
            catch (Exception e)
            {
                Ts.TraceException(e);
                result.Result = IssueCommandsResult.UnexpectedException;
            }
            finally
            {
                // The connection is closed in every outcome, including after an exception, and
                // clientEngine may still be null here.
                CodeHelper.trycatch(() => { clientEngine?.CloseConnection(); });
            }
            return result;
        }

        /// <summary> Blocking function to issue commands through an automatically managed Loader ui connection. </summary>
        public async Task IssueLoadCommandsAsync(Action<IPcmoverLoaderBase> func)
        {
            // A null connection is allowed in the using statement. Dispose is then skipped and the
            // null check below returns.
            using (var connection = await GetLoaderConnectionAsync())
            {
                if (connection == null)
                {
                    TraceVerbose("Cannot connect to Loader service to issue commands");
                    return;
                }
                func(connection.LoaderInterface);
            }
        }

        /// <summary> Blocking function to issue reboot command. </summary>
        public Task<IssueCommandsResultInfo> RebootAsync()
        {
            return Task.Run(async () =>                 // run this as a background task
            {
                TraceVerbose("Starting reboot");
                bool rebootSucceeded = false;
                var result = await IssueControlCommandsAsync(engine =>
                {
                    // remove the discovery endpoint so that it doesn't get found before we shut down.
                    if (!IsAddded)
                    {
                        TraceVerbose("Removing from endpoint list");
                        PcmoverWcf.RemoveHostEndpoints(HostName);
                    }
                    TraceInformation("Rebooting");
                    rebootSucceeded = engine.ControlInterface.Reboot(0);
                });
                // A successful Reboot call wins. A connected, controlling session whose Reboot
                // returned false becomes CommandFailed, and connection or control failures keep
                // their own codes.
                if (rebootSucceeded)
                    result.Result = IssueCommandsResult.Success;
                else if (result.Result == IssueCommandsResult.Success)
                    result.Result = IssueCommandsResult.CommandFailed;
                return result;
            });
        }

        /// <summary> Reset the remote PCmover </summary>
        public Task ResetAsync()
        {
            return Task.Run(async () =>                 // run this as a background task
            {
                TraceInformation("Starting reset");
                await IssueControlCommandsAsync(engine =>
                {
                    TraceInformation("Shutdown PCmover");
                    // Reset does not report the outcome. The result of IssueControlCommandsAsync
                    // is discarded.
                    engine.ControlInterface.ShutdownPcmoverApp(true);
                });
            });
        }

        /// <summary> Load PCmover service. </summary>
        public async Task<LoadPcmoverResultInfo> LoadPcmoverServiceAsync(int waitMs = 5000)
        {
            // The host counts as loaded only when the load state says so and an endpoint or
            // Unified contract is already known. Otherwise a Load is sent, even if one of the two
            // conditions holds.
            if (MonitorState.LoadState == LoadState.PcmoverAvailable && IsPcmoverAvailable)
            {
                TraceVerbose("ControlEndpoint already exists");
                return new LoadPcmoverResultInfo(LoadPcmoverResult.PcmoverAvailable);
            }
            IPcmoverLoaderConnection loadConnection = null;
            try
            {
                // create a control interface to Load Service on the remote machine
                loadConnection = await GetLoaderConnectionAsync();
                if (loadConnection == null)
                {
                    TraceError("Could not make Load Connection");
                    return new LoadPcmoverResultInfo(LoadPcmoverResult.CouldNotConnectToLoader);
                }
                TraceInformation("Load Connection established. Requesting Load");

                // send Load Command
                var result = loadConnection.LoaderInterface.Load(null);
                // BadState or AlreadyLoaded from Load is treated as success when the loader reports
                // PCmover already available, so loading a host that is already loaded is not
                // reported as a failure.
                if (result == LoadResult.BadState || result == LoadResult.AlreadyLoaded)
                {
                    var loaderInfo = loadConnection.LoaderInterface.GetLoaderInfo(default(LoaderInfoFlags));
                    if (loaderInfo.State == LoadState.PcmoverAvailable)
                    {
                        TraceVerbose("Changing result of Load from BadState to Success because it is already loaded.");
                        result = LoadResult.Success;
                    }
                }
                // The loader connection is closed before the long wait below. It is then nulled so
                // the catch block does not close it a second time.
                CodeHelper.trycatch(() => { loadConnection.Close(); });
                loadConnection = null;
                if (result != LoadResult.Success)
                {
                    TraceError($"Failed to load PCmover: {result}");
                    return new LoadPcmoverResultInfo(result);
                }

                // At this point, the machine is loading PCmover, or it was already loaded and discovered.

                MonitorState.LoadState = LoadState.PcmoverAvailable;

                TraceVerbose("Requested PCmover to load. Waiting for the connection endpoint...");

                // Discovery is normally enough to figure out when Load is complete.  (Load generates
                // Discovery UDP packets.)  Sockserver watches the Load FileStatus, either through the
                // Load service or the Loader service so that we can discover even the early UDP errors.
                // Unfortunately, occasionally, discovery gets blocked on the remote machine or checking
                // the Interface addresses may make the whole thing miss.  Therefore, we try discovery
                // here.  Force Discovery tries a 5 second delay and checks to see if LoadState is
                // PcmoverAvailable but we don't have an endpoint for PCmover, we can assume that the
                // Discovery client had a UDP glitch and won't retry to find Pcmover.  Then, we will
                // create the PcmoverControlEndpoint from the LoaderServiceEndpoint.
                EventAggregator?.GetEvent<PcmMonitorEvents.LoadStateChanged>().Publish(this);
                // The loop polls every 500 ms and returns early once IsPcmoverAvailable turns
                // true. firstTryTimeout holds back forced discovery for about a second. With the
                // default waitMs 5000, two sleeps bring firstTryTimeout from 999 to -1 and waitMs
                // to 4000. The third pass runs RefreshDiscovery once and charges its elapsed time
                // against waitMs, and the remaining time is slept in 500 ms steps.
                var firstTryTimeout = 999;
                var forcedDiscovery = false;
                // If waitMs is zero or negative on entry, the loop never runs and control goes
                // straight to the fallback below.
                while (waitMs > 0)
                {
                    if (IsPcmoverAvailable)
                        break;
                    if (!forcedDiscovery && firstTryTimeout < 0)
                    {
                        TraceVerbose("We haven't found the control endpoint yet. Force Discovery to look.");
                        var start = DateTime.Now;
                        PcmoverWcf.RefreshDiscovery();
                        forcedDiscovery = true;
                        // Only the time RefreshDiscovery actually took is subtracted, so a refresh
                        // that returns at once leaves the budget unchanged for the sleeps that
                        // follow.
                        waitMs -= (int)(DateTime.Now - start).TotalMilliseconds;
                    }
                    else
                    {
                        var waitDuration = Math.Min(waitMs, 500);
                        Thread.Sleep(waitDuration);
                        waitMs -= waitDuration;
                        firstTryTimeout -= waitDuration;
                    }
                }
                if (IsPcmoverAvailable)
                {
                    TraceInformation("ControlEndpoint available");
                }
                else
                {
                    // The fallback assumes a control endpoint on HostName with a NetTcpBinding,
                    // and it does so only when a direct Loader endpoint exists. A host reachable
                    // only through Unified gets EndpointNotFound instead.
                    if (HasLoaderEndpoint)
                    {
                        var controlEndpoint = new PcmoverControlEndpoint { Host = HostName };
                        controlEndpoint.Binding = controlEndpoint.CreateBindingFromType(typeof(NetTcpBinding));
                        var endpointAddress = controlEndpoint.EndpointAddress;
                        TraceInformation($"No ControlEndpoint available. Perhaps a Discovery UDP error? Let's assume an endpoint {endpointAddress}");
                        Model.Endpoints.Set(new PcmoverEndpointAddress(PcmoverEndpointType.PcmoverControl, endpointAddress, false));
                    }
                    else
                    {
                        TraceError("No control endpoint via Unified interface");
                        return new LoadPcmoverResultInfo(LoadPcmoverResult.EndpointNotFound);
                    }
                }
                return new LoadPcmoverResultInfo(LoadPcmoverResult.PcmoverAvailable);
            }
            catch (Exception e)
            {
                Ts.TraceException(e);
                CodeHelper.trycatch(() => { loadConnection?.Close(); });
            }
            return new LoadPcmoverResultInfo(LoadResult.UnexpectedError);
        }

        private void MonitorState_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(MonitorState));
            // "State" is handled both here and in the chain below. LoadFailed and UnifiedFailed
            // publish InitialConnectionFailed.
            if (e.PropertyName == "State")
            {
                if (MonitorState.State == PcmMonitorState.MonitorState.LoadFailed || MonitorState.State == PcmMonitorState.MonitorState.UnifiedFailed)
                    EventAggregator?.GetEvent<PcmMonitorEvents.InitialConnectionFailed>().Publish(this);
            }
            if (e.PropertyName == "PcmoverState")
            {
                CalculateCanStartTransfer();
                // An Unloaded PCmover state starts polling of the Loader so the unload is still
                // tracked while the PCmover process is gone.
                if (MonitorState.PcmoverState == PcmoverState.Unloaded)
                    StartLoadMonitor();
            }
            else if (e.PropertyName == "State" || e.PropertyName == "HasController" || e.PropertyName == "NumCallbacksPending")
            {
                CalculateCanStartTransfer();
                // Controller and pending-callback changes also make the requested transfer
                // reevaluate its machines.
                Transfer?.OnMachinesChanged();
            }
            else if (e.PropertyName == "LoadState")
            {
                CalculateCanStartTransfer();
            }
        }

        /// <summary> Start load monitor thread.  Condition in which unloaded state is not detected in Active PCmover. </summary>
        private void StartLoadMonitor()
        {
            // Only one load-monitor task runs at a time. Later calls return while the flag is set,
            // and the flag is cleared when the task ends or when Dispose runs.
            lock (_loadMonitorLock)
            {
                if (_loadMonitorActive)
                    return;
                _loadMonitorActive = true;
            }
            Task.Run(async () =>                                // this function runs asynchronously
            {
                TraceVerbose("Starting");
                var unloaded = false;
                // The task polls the Loader every 2 seconds. It stops on an Unloaded report, when
                // no connection can be made, on any exception, or when Dispose clears the flag.
                while (_loadMonitorActive)                      // while the _loadMonitorActive flag hasn't been turned off
                {
                    try
                    {
                        // State should be UsePcmoverState whenever _pcmoverState is not null.  StartLoadMonitor is only
                        // called when _pcmoverState is not null.  PcmoverState normally watches and computes
                        // MonitorState.State and Pcmover.State returns Unloaded if Active Pcmover disappears.
                        // On Import machines during Reboot, the pcmover process disappears before the
                        // transfer information is sent to the User Service.  While pcmover is gone we have
                        // to continue monitoring the Load Service.
                        using (var connection = await GetLoaderConnectionAsync())
                        {
                            if (connection == null)
                            {
                                TraceError("Failed to connect to load endpoint. Stop trying");
                                break;
                            }
                            var info = connection.LoaderInterface.GetLoaderInfo(default(LoaderInfoFlags));
                            if (info.State == LoadState.Unloaded)
                            {
                                TraceVerbose("Load State is Unloaded");
                                MonitorState.LoadState = info.State;
                                MonitorState.State = PcmMonitorState.MonitorState.UseLoadState;
                                unloaded = true;
                                EventAggregator?.GetEvent<PcmMonitorEvents.LoadStateChanged>().Publish(this);
                                break;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Ts.TraceException(e);
                        break;
                    }
                    await Task.Delay(2000);
                }
                // When the loop ends without seeing Unloaded, including after a Dispose, both
                // Loader endpoints are removed from PcmoverWcf.
                if (!unloaded)
                {
                    TraceError("Remove load endpoint");
                    PcmoverWcf.RemoveEndpoint(Model.Endpoints.LoaderServiceEndpoint);
                    PcmoverWcf.RemoveEndpoint(Model.Endpoints.LoaderUiEndpoint);
                }
                _loadMonitorActive = false;
                TraceVerbose("Completing");
            });
        }
        #endregion Commands

        #region Calculate Transfer State

        /// <summary> Clear all monitor data because of Import restart after reboot. </summary>
        private void OnClearMonitorData()
        {
            lock (ServiceObjectsLock)
            {
                // The handle caches below are left as they are, so entries persist for this
                // instance's lifetime.
                Activities.Clear();
                Machines.Clear();
                Tasks.Clear();
                TransferMethods.Clear();
                _publicProperties.Clear();
            }
            CalculateCanStartTransfer();
        }

        /// <summary>
        /// After the first explicit analysis, later data changes also trigger Analyze through
        /// OnTransferChange. Before it, they only update the lists.
        /// </summary>
        private void OnPerformAnalysis()
        {
            Analyze(true);
            _analyzeAfterChange = true;
        }

        private string AnalysisStepEnumToString(PcmoverTransferState.TransferStep step)
        {
            switch (step)
            {
                case PcmoverTransferState.TransferStep.NotStarted: return Resources.TransferStepNotStarted;
                case PcmoverTransferState.TransferStep.Preparing: return Resources.TransferStepPreparing;
                case PcmoverTransferState.TransferStep.Customizing: return Resources.TransferStepCustomizing;
                case PcmoverTransferState.TransferStep.Transferring: return Resources.TransferStepTransferring;
                case PcmoverTransferState.TransferStep.Downloading: return Resources.TransferStepDownloading;
                case PcmoverTransferState.TransferStep.Done: return Resources.TransferStepDone;
            }
            return "";
        }

        /// <summary> Create or update properties is based on the current Monitor State and available data </summary>
        /// <remarks> this code executes on the thread of the caller of monitor, which may be the monitor thread and we
        ///  DO NOT want to block that thread.  Analyze the current state and update properties that the view will update when 
        /// receiving PropertyChanged events.</remarks>
        private void Analyze(bool activityChanged)
        {
            // The snapshot is taken before Analyze runs so the two states can be compared to
            // detect a change.
            var copy = new PcmoverTransferState(Analysis);
            lock (ServiceObjectsLock)
            {
                Analysis.Analyze();
            }
            // A None result does not overwrite TransferType, so the last known transfer type
            // persists after the analysis stops finding one.
            if (Analysis.TransferType != PcmoverTransferState.TransferTypeEnum.None)
            {
                TransferType = Analysis.TransferType;
            }
            var transferStateChanged = !copy.Equals(Analysis);
            if (transferStateChanged || activityChanged)
            {
                if (transferStateChanged)
                    TraceInformation($"Analysis changed {copy.WhatChanged(Analysis)}");
                if (copy.ThisMachine != Analysis.ThisMachine)
                    RaisePropertyChanged(nameof(ThisMachine));
                var state = MonitorState.PcmoverState;
                // TransferState is rewritten only for active, Shutdown and NotRunning states. Any
                // other PcmoverState keeps the previous text. The text is the type, the step and,
                // when known, the other computer after From or To.
                if (state.IsActive())
                {
                    switch (Analysis.Role)
                    {
                        case PcmoverTransferState.TransferRole.Donor:
                            // As donor, a transfer whose other machine is this machine gets the
                            // generic text without a peer name.
                            if (Analysis.OtherMachineData == Analysis.ThisMachine) // nothing interesting
                                TransferState = string.Format(Resources.TransferFormatTransfer, Analysis.TransferType.ToDisplayString(), AnalysisStepEnumToString(Analysis.Step), "");
                            else if (string.IsNullOrEmpty(Analysis.OtherComputerMachineName))
                                TransferState = string.Format(Resources.TransferFormatTransfer, Analysis.TransferType.ToDisplayString(), AnalysisStepEnumToString(Analysis.Step), "");
                            else
                                TransferState = string.Format(Resources.TransferFormatTransfer, Analysis.TransferType.ToDisplayString(), AnalysisStepEnumToString(Analysis.Step), Resources.TransferFormatFrom + " " + Analysis.OtherComputerMachineName);
                            break;
                        case PcmoverTransferState.TransferRole.Recipient:
                            if (string.IsNullOrEmpty(Analysis.OtherComputerMachineName))
                                TransferState = string.Format(Resources.TransferFormatTransfer, Analysis.TransferType.ToDisplayString(), AnalysisStepEnumToString(Analysis.Step), "");
                            else
                                TransferState = string.Format(Resources.TransferFormatTransfer, Analysis.TransferType.ToDisplayString(), AnalysisStepEnumToString(Analysis.Step), Resources.TransferFormatTo + " " + Analysis.OtherComputerMachineName);
                            break;
                        default:
                            if (string.IsNullOrEmpty(Analysis.OtherComputerMachineName))
                                TransferState = string.Format(Resources.TransferFormatTransfer, Analysis.TransferType.ToDisplayString(), AnalysisStepEnumToString(Analysis.Step), "");
                            else
                                TransferState = string.Format(Resources.TransferFormatTransfer, Analysis.TransferType.ToDisplayString(), AnalysisStepEnumToString(Analysis.Step), Resources.TransferFormatTo + " " + Analysis.OtherComputerMachineName);
                            break;
                    }
                }
                else if (state == PcmoverState.Shutdown)
                    TransferState = Resources.TransferStateShuttingDown;
                else if (state == PcmoverState.NotRunning)
                    TransferState = Resources.TransferStateNotStarted;
                EventAggregator?.GetEvent<PcmMonitorEvents.AnalysisChanged>().Publish(this);
            }
        }
        /// <summary>
        /// Callers pass null for caller to skip the verbose trace. Analysis runs only once
        /// _analyzeAfterChange has been turned on.
        /// </summary>
        private void OnTransferChange([CallerMemberName] string caller = "")    // called on either the background monitor thread or the Gui thread
        {
            if (_analyzeAfterChange)
            {
                if (caller != null)
                    TraceVerbose(caller);
                Analyze(false);
            }
        }
        #endregion Transfer

        #region Public Properties
        private void OnPcmoverStateChanged(PcmoverStatusInfo statusInfo)
        {
            // Only State, HasController and NumCallbacksPending are compared. A status that
            // differs in other fields alone is dropped and not stored.
            var changes = "";
            if (MonitorState.PcmoverStatusInfo.State != statusInfo.State)
                changes = $"{MonitorState.PcmoverStatusInfo.State} -> {statusInfo.State} ";
            if (MonitorState.PcmoverStatusInfo.HasController != statusInfo.HasController)
                changes += $"HasController {MonitorState.PcmoverStatusInfo.HasController} -> {statusInfo.HasController}";
            if (MonitorState.PcmoverStatusInfo.NumCallbacksPending != statusInfo.NumCallbacksPending)
                changes += $"Callbacks {MonitorState.PcmoverStatusInfo.NumCallbacksPending} -> {statusInfo.NumCallbacksPending}";
            if (changes == "") return;

            TraceVerbose(changes);
            MonitorState.PcmoverStatusInfo = statusInfo;
            OnTransferChange(null);
        }
        private void OnDownloadStateChanged(DownloadStatusInfo statusInfo)
        {
            // Download status compares only State and HasController.
            var changes = "";
            if (MonitorState.DownloadStatusInfo.State != statusInfo.State)
                changes = $"{MonitorState.DownloadStatusInfo.State} -> {statusInfo.State} ";
            if (MonitorState.DownloadStatusInfo.HasController != statusInfo.HasController)
                changes += $"HasController {MonitorState.DownloadStatusInfo.HasController} -> {statusInfo.HasController}";
            if (changes == "") return;

            TraceVerbose(changes);
            MonitorState.DownloadStatusInfo = statusInfo;
            OnTransferChange(null);
        }
        #endregion Public Properties
        #region Activity Information

        /// <summary> Returns the matching ActivityModel, or null if not found in Activities. </summary>
        private ActivityModel FindActivityModel(ActivityInfo info)
        {
            lock (ServiceObjectsLock)
            {
                return Activities.FirstOrDefault(m => m.Info.Handle == info.Handle);
            }
        }

        /// <summary> Add activity to list of activities, with optional progress information. </summary>
        public ActivityModel AddActivity(ActivityInfo activityInfo, ProgressInfo progressInfo)
        {
            var model = new ActivityModel(activityInfo, progressInfo);
            lock (ServiceObjectsLock)
            {
                Activities.Add(model);
            }
            return model;
        }

        private void RemoveActivity(ActivityModel model)
        {
            if (model != null)
            {
                lock (ServiceObjectsLock)
                {
                    Activities.Remove(model);
                }
            }
        }

        /// <summary> Called when PCmover.Monitor activity is added, changed, or removed. </summary>
        private void OnActivityChanged(PcmServiceEvents.DataChangeInfo<ActivityInfo> activityChange)
        {
            var info = activityChange.Data;
            var change = activityChange.Change;
            TraceVerbose($"{change} {info}");
            lock (ServiceObjectsLock)
            {
                RemoveActivity(FindActivityModel(info));
                if (change == MonitorChangeType.Add || change == MonitorChangeType.Change)
                    AddActivity(info, null);
            }
            RaisePropertyChanged(nameof(IsActivityRunning));
            if (_analyzeAfterChange)
            {
                Analyze(true);
            }
        }

        /// <summary> Called when PCmover.Monitor activity progress is obtained.  Volatile. </summary>
        private void OnProgress(PcmServiceEvents.ActivityProgressInfo api)
        {
            // Progress for an activity not yet in the list adds it, so the list can be built from
            // progress events alone.
            var model = FindActivityModel(api.ActivityInfo);
            if (model != null)
                model.Progress = api.ProgressInfo;
            else
            {
                AddActivity(api.ActivityInfo, api.ProgressInfo);
                OnTransferChange();
            }
        }
        #endregion Activity Information
        #region Machine Properties

        /// <summary> Returns the matching MachineData, or null if not found. </summary>
        private MachineData FindMachine(MachineData data)
        {
            if (data == null) return null;
            lock (ServiceObjectsLock)
            {
                return Machines.FirstOrDefault(m => m.Handle == data.Handle);
            }
        }

        /// <summary> Called when Monitor Machine data changes. </summary>
        private void OnMachineChanged(PcmServiceEvents.DataChangeInfo<MachineData> machineChange)
        {
            // The lookup runs before the lock is taken. Only the first matching handle is removed
            // before the new data is added.
            var machine = FindMachine(machineChange.Data);
            lock (ServiceObjectsLock)
            {
                if (machine != null)
                    Machines.Remove(machine);
                if (machineChange.Change == MonitorChangeType.Add || machineChange.Change == MonitorChangeType.Change)
                    Machines.Add(machineChange.Data);
            }
            OnTransferChange();
        }
        #endregion Machine Properties

        #region Task Properties
        /// <summary> Returns the matching PcmTaskData, or null if not found. </summary>
        private PcmTaskData FindTask(PcmTaskData data)
        {
            if (data == null) return null;
            lock (ServiceObjectsLock)
            {
                return Tasks.FirstOrDefault(m => m.Handle == data.Handle);
            }
        }

        /// <summary> Called when Monitor Task data changes. </summary>
        private void OnTaskChanged(PcmServiceEvents.DataChangeInfo<PcmTaskData> taskChange)
        {
            var task = FindTask(taskChange.Data);
            lock (ServiceObjectsLock)
            {
                if (task != null)
                    Tasks.Remove(task);
                if (taskChange.Change == MonitorChangeType.Add || taskChange.Change == MonitorChangeType.Change)
                    Tasks.Add(taskChange.Data);
            }
            OnTransferChange();
        }
        #endregion Task Properties

        #region Transfer Method Properties
        /// <summary> Returns the matching TransferMethodData, or null if not found. </summary>
        private TransferMethodData FindTransferMethod(TransferMethodData data)
        {
            if (data == null) return null;
            lock (ServiceObjectsLock)
            {
                return TransferMethods.FirstOrDefault(m => m.Handle == data.Handle);
            }
        }

        /// <summary> Called when Monitor TransferMethod data changes. </summary>
        private void OnTransferMethodChanged(PcmServiceEvents.DataChangeInfo<TransferMethodData> transferMethodChange)
        {
            var transferMethod = FindTransferMethod(transferMethodChange.Data);
            lock (ServiceObjectsLock)
            {
                if (transferMethod != null)
                    TransferMethods.Remove(transferMethod);
                if (transferMethodChange.Change == MonitorChangeType.Add || transferMethodChange.Change == MonitorChangeType.Change)
                    TransferMethods.Add(transferMethodChange.Data);
            }
            OnTransferChange();
        }

        #endregion Transfer Method Properties

        #region Public Properties

        private void OnPublicPropertyChanged(KeyValuePair<string, string> property)
        {
            // A null key is ignored and a null value removes the key. This dictionary is locked on
            // itself rather than on ServiceObjectsLock.
            CodeHelper.trycatch(() =>
            {
                lock (_publicProperties)
                {
                    if (property.Key != null)
                    {
                        if (property.Value == null)
                            _publicProperties.Remove(property.Key);
                        else
                            _publicProperties[property.Key] = property.Value;
                    }
                }
            });
            OnTransferChange();
        }

        /// <summary> Gets a public property value by key, or null if not found. </summary>
        public string GetPublicProperty(string key)
        {
            string retval = null;
            // A null key returns null without taking the lock.
            if (key != null)
                lock (_publicProperties)
                {
                    _publicProperties.TryGetValue(key, out retval);
                }
            return retval;
        }
        #endregion Public Properties

        #region Monitor Control

        private void Endpoints_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only these endpoint properties mark a manager for refresh. Any other property
            // returns without starting an update.
            switch (e.PropertyName)
            {
                case nameof(PcmoverEndpoints.LoaderServiceEndpoint):
                case nameof(PcmoverEndpoints.LoaderUiEndpoint):
                    _loaderMonitorManager.EndpointChanged = true;
                    break;
                case nameof(PcmoverEndpoints.PcmoverMonitorEndpoint):
                    _pcmoverMonitorManager.EndpointChanged = true;
                    break;
                case nameof(PcmoverEndpoints.DownloadMonitorEndpoint):
                    _downloadMonitorManager.EndpointChanged = true;
                    break;
                case nameof(PcmoverEndpoints.UnifiedEndpoint):
                    _unifiedMonitorManager.EndpointChanged = true;
                    break;
                default: return;
            }
            TraceVerbose("Calling UpdateConnection because " + e.PropertyName + " changed");
            UpdateConnection();
        }

        private void OnEndpointRefreshed(PcmoverEndpointAddress endpointAddress)
        {
            var uri = endpointAddress.Address.Uri;
            // Refreshes are matched by URI against the current endpoints. A URI matching none of
            // them is ignored.
            if (uri == Model.Endpoints.LoaderServiceEndpoint?.Uri || uri == Model.Endpoints.LoaderUiEndpoint?.Uri)
                _loaderMonitorManager.EndpointChanged = true;
            else if (uri == Model.Endpoints.PcmoverMonitorEndpoint?.Uri)
                _pcmoverMonitorManager.EndpointChanged = true;
            else if (uri == Model.Endpoints.DownloadMonitorEndpoint?.Uri)
                _downloadMonitorManager.EndpointChanged = true;
            else if (uri == Model.Endpoints.UnifiedEndpoint?.Uri)
                _unifiedMonitorManager.EndpointChanged = true;
            else return;
            TraceVerbose($"Calling UpdateConnection because of Refresh of {endpointAddress.DisplayName}");
            UpdateConnection();                     // call this only when one of the endpoints actually changes.
        }

        /// <summary> gets the interesting thing for logging the job. </summary>
        public override string ToString()
        {
            return HostName;
        }
        public string HostName => Model.HostName;
        public string CertificateName { get; set; }

        /// <summary> Called to start an asynchronous update because of connection state change. </summary>
        internal void UpdateConnection()
        {
            lock (_updateLock)
            {
                // _needsUpdate is set inside the lock before _updating is tested. A request that
                // arrives while the worker is busy is therefore picked up by another pass of the
                // worker loop rather than by a second thread.
                _needsUpdate = true;
                if (_updating)  // if background thread is updating, that's good enough.  No need to start a new one
                    return;
                _updating = true;
            }
            Task.Run(async () =>                    // puts this code on background thread.
            {
                TraceVerbose($"{Id} {Model.ModelId}");
                while (_needsUpdate)
                {
                    // The flag is cleared before the managers run, so a request raised during an
                    // Update triggers one more full pass.
                    _needsUpdate = false;
                    // The Loader is updated first because HasLoaderEndpoint, which the steps below
                    // depend on, comes from its endpoints.
                    await _loaderMonitorManager.Update();
                    if (HasLoaderEndpoint)
                    {
                        await _pcmoverMonitorManager.Update();
                        await _downloadMonitorManager.Update();
                    }
                    // Direct Loader endpoints take precedence over Unified. When a Loader endpoint
                    // exists the Unified connection is closed, and Unified is updated only when no
                    // Loader endpoint is known.
                    if (HasLoaderEndpoint)
                        _unifiedMonitorManager.Close();
                    else
                        await _unifiedMonitorManager.Update();
                }
                TraceVerbose("Exiting");
                _updating = false;
            });
        }

        /// <summary> Gets the status of the PCmover service monitored on this host. </summary>
        public PcmoverStatusInfo PcmoverInfo => MonitorState.PcmoverStatusInfo;

        /// <summary> Gets the status of the Download service monitored on this host. </summary>
        public DownloadStatusInfo DownloadInfo => MonitorState.DownloadStatusInfo;

        /// <summary>
        /// These interface views enumerate the live collections.
        /// </summary>
        IEnumerable<ActivityInfo> IPcmoverServiceData.Activities => Activities.Select(a => a.Info);
        IEnumerable<MachineData> IPcmoverServiceData.Machines => Machines;
        IEnumerable<PcmTaskData> IPcmoverServiceData.Tasks => Tasks;
        IEnumerable<TransferMethodData> IPcmoverServiceData.TransferMethods => TransferMethods;

        /// <summary> Returns TransferActivityParameters for the TransferActivity. </summary>
        public TransferActivityParameters GetTransferActivityParameters(int transferActivityHandle)
        {
            lock (_transferActivityParametersCache)
            {
                // Only results that came back from the monitor are cached. With no
                // MonitorInterface, or when the call throws, nothing is stored, the method returns
                // null, and the next call asks again. ContainsKey and Add both run under the lock,
                // so concurrent callers cannot add a duplicate key.
                if (_transferActivityParametersCache.ContainsKey(transferActivityHandle))
                    return _transferActivityParametersCache[transferActivityHandle];
                TransferActivityParameters retval = null;
                var monitor = MonitorInterface;
                if (monitor == null)
                {
                    TraceError("No MonitorInterface available");
                }
                else
                {
                    try
                    {
                        retval = monitor.GetTransferActivityParameters(transferActivityHandle);
                        _transferActivityParametersCache.Add(transferActivityHandle, retval);
                    }
                    catch (Exception e)
                    {
                        Ts.TraceException(e);
                    }
                }
                return retval;
            }
        }

        /// <summary> Returns TaskSummaryData for the Task. </summary>
        public TaskSummaryData GetTaskSummaryData(int taskHandle, bool regularUsersOnly)
        {
            lock (_taskSummaryDataCache)
            {
                // The cache key is the task handle alone. A later call with a different
                // regularUsersOnly for the same handle gets the first cached result.
                if (_taskSummaryDataCache.ContainsKey(taskHandle))
                    return _taskSummaryDataCache[taskHandle];
                TaskSummaryData retval = null;
                var monitor = MonitorInterface;
                if (monitor == null)
                {
                    TraceError("No MonitorInterface available");
                }
                else
                {
                    try
                    {
                        retval = monitor.GetTaskSummaryData(taskHandle, regularUsersOnly);
                        _taskSummaryDataCache.Add(taskHandle, retval);
                    }
                    catch (Exception e)
                    {
                        Ts.TraceException(e);
                    }
                }
                return retval;
            }
        }

        /// <summary> Returns the Task handle for a task activity handle. </summary>
        public int GetActivityTaskHandle(int taskActivityHandle)
        {
            lock (_activityTaskCache)
            {
                if (_activityTaskCache.ContainsKey(taskActivityHandle))
                    return _activityTaskCache[taskActivityHandle];
                // 0 is returned when no monitor is available or the call throws, and that 0 is not
                // cached.
                int retval = 0;
                var monitor = MonitorInterface;
                if (monitor == null)
                {
                    TraceError("No MonitorInterface available");
                }
                else
                {
                    try
                    {
                        retval = monitor.GetActivityTaskHandle(taskActivityHandle);
                        _activityTaskCache.Add(taskActivityHandle, retval);
                    }
                    catch (Exception e)
                    {
                        Ts.TraceException(e);
                    }
                }
                return retval;
            }
        }

        /// <summary> Returns the TransferMethod handle for a transfer method activity handle. </summary>
        public int GetActivityTransferMethodHandle(int transferMethodActivityHandle)
        {
            lock (_activityTransferMethodCache)
            {
                if (_activityTransferMethodCache.ContainsKey(transferMethodActivityHandle))
                    return _activityTransferMethodCache[transferMethodActivityHandle];
                int retval = 0;
                var monitor = MonitorInterface;
                if (monitor == null)
                {
                    TraceError("No MonitorInterface available");
                }
                else
                {
                    try
                    {
                        retval = monitor.GetActivityTransferMethodHandle(transferMethodActivityHandle);
                        _activityTransferMethodCache.Add(transferMethodActivityHandle, retval);
                    }
                    catch (Exception e)
                    {
                        Ts.TraceException(e);
                    }
                }
                return retval;
            }
        }

        /// <summary> Returns the Machine handle for a machine activity handle. </summary>
        public int GetActivityMachineHandle(int machineActivityHandle)
        {
            lock (_activityMachineCache)
            {
                if (_activityMachineCache.ContainsKey(machineActivityHandle))
                    return _activityMachineCache[machineActivityHandle];
                int retval = 0;
                var monitor = MonitorInterface;
                if (monitor == null)
                {
                    TraceError("No MonitorInterface available");
                }
                else
                {
                    try
                    {
                        retval = monitor.GetActivityMachineHandle(machineActivityHandle);
                        _activityMachineCache.Add(machineActivityHandle, retval);
                    }
                    catch (Exception e)
                    {
                        Ts.TraceException(e);
                    }
                }
                return retval;
            }
        }

        /// <summary> Get NetworkTransferMethodInfo. </summary>
        public NetworkTransferMethodInfo GetNetworkTransferMethodInfo(int networkTransferMethodHandle)
        {
            var monitor = MonitorInterface;
            if (monitor == null)
            {
                TraceError("No MonitorInterface available");
            }
            else
            {
                try
                {
                    return monitor.GetNetworkTransferMethodInfo(networkTransferMethodHandle);
                }
                catch (Exception e)
                {
                    Ts.TraceException(e);
                }
            }
            return null;
        }

        /// <summary>
        /// Ids come from a static counter, so they are unique only within this process and are used
        /// to tell instances apart in traces.
        /// </summary>
        private static int _nextId = 1;     // unique id assigned to each Monitor instance (to differentiate in tracing)

        #region Orthogonal implementation of IDisposable
        // From MSDN IDisposable implementation example:
        // https://docs.microsoft.com/en-us/dotnet/api/system.idisposable?redirectedfrom=MSDN&view=netframework-4.7.2

        private bool disposedValue = false;

        /// <summary>
        /// Dispose is idempotent through disposedValue. It stops the load monitor, drops the
        /// discovery, state and endpoint subscriptions and closes the monitor managers' connections.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // required to stop the load monitor thread if it is still running
                    _loadMonitorActive = false;

                    EventAggregator?.GetEvent<DiscoveryEvents.EndpointRefreshed>().Unsubscribe(OnEndpointRefreshed);
                    MonitorState.PropertyChanged -= MonitorState_PropertyChanged;
                    Model.Endpoints.PropertyChanged -= Endpoints_PropertyChanged;
                    _loaderMonitorManager.Dispose();
                    _pcmoverMonitorManager.Dispose();
                    _downloadMonitorManager.Dispose();
                    _unifiedMonitorManager.Dispose();
                }
                disposedValue = true;
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion Orthogonal Implementation of IDisposable
        #endregion
        internal PcmoverDirectMonitorManager MonitorManager => _pcmoverMonitorManager;

        public IPcmoverWcf PcmoverWcf { get; }

        internal IEventAggregator EventAggregator { get; }
        /// <summary> Scoped to this Monitor instance for decoupling the GUI thread from Monitor events. </summary>
        internal EventAggregator PcmServiceEventAggregator { get; private set; }

        /// <summary>
        /// These events are scoped to PcmServiceEventAggregator and are handled by
        /// OnPerformAnalysis and OnClearMonitorData.
        /// </summary>
        internal class PerformAnalysisEvent : PubSubEvent { }
        internal class ClearMonitorData : PubSubEvent { }
    }
}
