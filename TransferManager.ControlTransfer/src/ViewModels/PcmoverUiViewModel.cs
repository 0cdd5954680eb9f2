/*
 * Hosts the PCmover user interface for one monitored machine inside a popup container, and routes
 * events between two scopes. The outer container and event aggregator supply the trace source, the
 * close dialog and the machine monitor events. The child container given to the base class
 * supplies the PCmover engine and the UI events. The constructor subscribes to both aggregators.
 * Monitor events for this host are turned into UI events or trigger a service reload. Closing,
 * whether started by the window, by navigation or by a shutdown event, ends in Close, which
 * publishes a shutdown request, records how the UI exited and unsubscribes from the outer
 * aggregator.
 */
using Unity;
using PCmover.Infrastructure;
using PCmover.Infrastructure.Events;
using Prism.Events;
using Prism.Regions;
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using TransferManager.PcmMonitors;
using TransferManager.PcmMonitors.Computers;

namespace TransferManager.ControlTransfer.ViewModels
{
    /// <summary>
    /// The base class gets the child container and that container's event aggregator, so the
    /// inherited container and eventAggregator members refer to the child scope, not the outer one.
    /// </summary>
    public class PcmoverUiViewModel : Elretra.Tools.Popups.PopupContainerViewModelBase, IConfirmNavigationRequest, INavigationAware
    {
        /// <summary>
        /// Stays Active until the first Close call, which moves it to ExitedEngineTerminated when
        /// the service is closed and to ExitedEngineRunning otherwise.
        /// </summary>
        public enum UiState
        {
            Active,
            ExitedEngineRunning,
            ExitedEngineTerminated
        }

        private UiState _state;

        public UiState State { get { return _state; } set { SetProperty(ref _state, value); } }

        private TransferStateEnum _transferState;

        /// <summary>
        /// SetProperty returns true only when the value changes, so repeated identical states are
        /// not traced. The value is set from TransferStateChanged events and from the close dialog.
        /// </summary>
        public TransferStateEnum TransferState { get { return _transferState; } private set { if (SetProperty(ref _transferState, value)) { TraceCallerVerbose($"TransferState = {value}"); } } }

        private string _transferName;

        public string TransferName { get { return _transferName; } set { SetProperty(ref _transferName, value); } }

        private string _title;

        public string Title { get { return _title; } set { SetProperty(ref _title, value); } }

        /// <summary>
        /// Guards against a second close prompt. It is set before the dialog opens and cleared only
        /// when the user picks Cancel.
        /// </summary>
        private bool _isClosing;

        public bool IsClosing { get { return _isClosing; } set { SetProperty(ref _isClosing, value); } }

        private string _reportFolder;

        public string ReportFolder { get { return _reportFolder; } set { SetProperty(ref _reportFolder, value); } }

        private DefaultPolicy _policy;

        /// <summary>
        /// The outer container, distinct from the child container passed to the base class. The
        /// outer event aggregator, the trace source and the close dialog all come from here.
        /// </summary>
        private readonly IUnityContainer _originalContainer;

        private readonly IEventAggregator _originalEventAggregator;

        /// <summary>
        /// The monitor of the machine this UI belongs to. Monitor events are matched to it by
        /// comparing HostName.
        /// </summary>
        private readonly PcmMonitor _monitor;

        private Elretra.Tools.Helpers.LlTraceSource Ts { get; }

        /// <summary>
        /// Sets only placeholder text. No containers, monitor, trace source or subscriptions are
        /// set up.
        /// </summary>
        [Obsolete("For Design only")]
        public PcmoverUiViewModel() : base() 
        {
            TransferName = "Design";
            Title = "Design Title";
        }

        /// <summary>
        /// _originalEventAggregator and Ts must be assigned before subscribing, because the
        /// subscription and trace code reads them. TransferName is set last and prefixes every
        /// trace message.
        /// </summary>
        public PcmoverUiViewModel(IUnityContainer originalContainer, IUnityContainer container, PcmMonitor mon) : base(container, container.Resolve<IEventAggregator>())
        {
            _originalContainer = originalContainer;
            _monitor = mon;
            _originalEventAggregator = _originalContainer.Resolve<IEventAggregator>();
            Ts = _originalContainer.Resolve<Elretra.Tools.Helpers.LlTraceSource>();

            SubscribeToTransferManagerEvents();

            SubscribeToPcmoverEvents();

            TransferName = "Unknown";
        }

        /// <summary>
        /// Only a call made while Active publishes the shutdown request. For example, Close(true)
        /// requests Cancelled and ends in ExitedEngineTerminated, while Close(false) requests
        /// Restart and ends in ExitedEngineRunning. Dispose runs on every call, repeated calls
        /// included.
        /// </summary>
        public void Close(bool closeService)
        {
            if (State == UiState.Active)
            {
                TraceEvent(TraceEventType.Information, "PcmoverUiViewModel.Close");
                eventAggregator.GetEvent<ProcessShutdownRequest>().Publish(new ShutdownEventArgs(closeService ? TransferStateEnum.Cancelled : TransferStateEnum.Restart));
                State = closeService ? UiState.ExitedEngineTerminated : UiState.ExitedEngineRunning;
            }
            else
            {
                TraceEvent(TraceEventType.Information, $"PcmoverUiViewModel.Close called while State is {State}");
            }
            Dispose();
        }

        /// <summary>
        /// Monitor events are published on the outer aggregator for every monitored machine, so
        /// each handler filters by host name.
        /// </summary>
        private void SubscribeToTransferManagerEvents()
        {
            _originalEventAggregator.GetEvent<PcmMonitorEvents.PcmMonitorNoEndpointsDuringTransfer>()
                .Subscribe(OnNoEndpoints);

            _originalEventAggregator.GetEvent<PcmMonitorEvents.PcmMonitorFirstEndpointDuringTransfer>()
                .Subscribe(OnFirstEndpoint);
        }

        /// <summary>
        /// Removes only the two outer-aggregator handlers, through CodeHelper.trycatch. The
        /// subscriptions on the child aggregator are left in place.
        /// </summary>
        private void Dispose()
        {
            Elretra.Tools.Helpers.CodeHelper.trycatch(() =>
            {
                _originalEventAggregator.GetEvent<PcmMonitorEvents.PcmMonitorNoEndpointsDuringTransfer>()
                    .Unsubscribe(OnNoEndpoints);

                _originalEventAggregator.GetEvent<PcmMonitorEvents.PcmMonitorFirstEndpointDuringTransfer>()
                    .Unsubscribe(OnFirstEndpoint);
            });
        }

        /// <summary>
        /// When the monitored machine loses all endpoints, this reports it to the PCmover UI as
        /// MachineDisappeared on the child aggregator, carrying the host name.
        /// </summary>
        private void OnNoEndpoints(PcmMonitor mon)
        {
            if (mon.HostName == _monitor.HostName)
            {
                eventAggregator.GetEvent<PCmover.Infrastructure.Events.MachineDisappeared>().Publish(mon.HostName);
            }
        }

        /// <summary>
        /// An async void event handler for a machine whose first endpoint appears during a
        /// transfer. It acts only when the child engine reports IsRebooting: it loads the PCmover
        /// service on that machine, passing 5000, and then reconnects the engine. Any failure is
        /// only traced.
        /// </summary>
        private async void OnFirstEndpoint(PcmMonitor mon)
        {
            if (mon.HostName == _monitor.HostName)
            {
                TraceCallerVerbose(null);
                // The engine is resolved from the child container on each call, not cached.
                var engine = container.Resolve<PCmover.Infrastructure.IPCmoverEngine>();
                if (!engine.IsRebooting)
                {
                    TraceCallerError("Client engine is not rebooting, so let's ignore this");
                    return;
                }
                // A non-success result skips the reconnect entirely and ends with an error trace
                // that includes the returned info.
                var info = await mon.LoadPcmoverServiceAsync(5000);
                if (info.Result == LoadPcmoverResult.Success)
                {
                    TraceCallerInfo("Loaded");
                    if (await engine.ConnectToPcmoverServiceAsync())
                    {
                        TraceCallerInfo("Reconnected to Pcmover Service");
                    }
                    else
                    {
                        TraceCallerError("Failed to reconnect to Pcmover Service");
                    }
                }
                else
                {
                    TraceCallerError($"Could not load. What to do now? {info}");
                }
            }
        }

        /// <summary>
        /// All of these subscriptions are on the child aggregator. Handlers given
        /// ThreadOption.UIThread run on the UI thread, and the rest run on the publisher's thread.
        /// Many handlers only write a trace line or do nothing.
        /// </summary>
        private void SubscribeToPcmoverEvents()
        {
            eventAggregator.GetEvent<PCmover.Infrastructure.Events.UpdateTitle>().Subscribe(OnUpdateTitle);
            eventAggregator.GetEvent<PCmover.Infrastructure.Events.UpdateProgramTitle>().Subscribe(OnUpdateProgramTitle);
            eventAggregator.GetEvent<PCmover.Infrastructure.Events.IsLatestVersionEvent>().Subscribe(OnLatestVersion, ThreadOption.UIThread, false);
            eventAggregator.GetEvent<PCmover.Infrastructure.Events.MigrationDefinitionChange>().Subscribe(OnMigrationDefinitionChange);
            eventAggregator.GetEvent<PCmover.Infrastructure.Events.BlackoutWindow>().Subscribe(OnWindowBlackoutChange);
            // A ShutdownEvent ends in Close(true), so the service is requested to cancel.
            eventAggregator.GetEvent<PCmover.Infrastructure.Events.ShutdownEvent>().Subscribe(Shutdown, ThreadOption.UIThread, false);
            eventAggregator.GetEvent<PCmover.Infrastructure.EngineEvents.ThisMachineAppInventoryProgressChanged>().Subscribe(OnProgressChanged, ThreadOption.UIThread, false);
            eventAggregator.GetEvent<PCmover.Infrastructure.Events.ThisMachineAppInventoryCompleteEvent>().Subscribe(OnProgressFinished, ThreadOption.UIThread, false);
            eventAggregator.GetEvent<PCmover.Infrastructure.Events.ShowOverlayPopup>().Subscribe(OnShowOverlayPopup, ThreadOption.UIThread, false);
            eventAggregator.GetEvent<PCmover.Infrastructure.Events.CloseOverlayPopup>().Subscribe(OnCloseOverlayPopup, ThreadOption.UIThread, false);
            eventAggregator.GetEvent<PCmover.Infrastructure.Events.ShowOverlayPopupResolve>().Subscribe(OnShowOverlayPopupResolve, ThreadOption.UIThread);
            eventAggregator.GetEvent<PCmover.Infrastructure.Events.SSLInfoChanged>().Subscribe(OnSSLInfoChanged, ThreadOption.UIThread, false);
            eventAggregator.GetEvent<PCmover.Infrastructure.Events.ShowSSLIcon>().Subscribe(OnShowSSLIcon, ThreadOption.UIThread, false);
            eventAggregator.GetEvent<PCmover.Infrastructure.Events.PolicyChangeSimMode>().Subscribe(OnPolicyChangeSimMode, ThreadOption.UIThread, false);
            eventAggregator.GetEvent<PCmover.Infrastructure.Events.CheckUserModeRestrictions>().Subscribe(OnCheckUserModeRestrictions, ThreadOption.UIThread, false);
            eventAggregator.GetEvent<PCmover.Infrastructure.Events.EngineInitializedEvent>().Subscribe(OnEngineInitialized, ThreadOption.UIThread, false);
            eventAggregator.GetEvent<PCmover.Infrastructure.Events.NoLocalEvent>().Subscribe(OnNoLocalEvent, ThreadOption.UIThread, false);
            eventAggregator.GetEvent<PCmover.Infrastructure.Events.PreviousInstanceShuttingDown>().Subscribe(OnPreviousInstanceShuttingDown, ThreadOption.UIThread);
            eventAggregator.GetEvent<PCmover.Infrastructure.Events.PolicyInitialized>().Subscribe(OnPolicyInitialized, ThreadOption.UIThread);
            eventAggregator.GetEvent<PCmover.Infrastructure.Events.TransferStateChanged>().Subscribe(OnTransferStateChanged, ThreadOption.UIThread);
            eventAggregator.GetEvent<PCmover.Infrastructure.EngineEvents.ReportsGenerated>().Subscribe(OnReportsGenerated);
        }

        /// <summary>
        /// IsClosing is set before the background task starts, so a second window-close request is
        /// ignored while the dialog is open.
        /// </summary>
        public void OnWindowClosingCommand()
        {
            if (!IsClosing)
            {
                IsClosing = true;
                System.Threading.Tasks.Task.Run(async () =>
                {
                    // Rechecked inside the task, so a prompt is shown only while a close is still
                    // pending.
                    if (IsClosing)
                    {
                        // The dialog is shown through the outer container and aggregator rather
                        // than the child ones.
                        var res = await Elretra.Tools.Popups.WPFMessageBox.ShowDialogAsyncNoSuppress(_originalContainer, _originalEventAggregator, Properties.Resources.CloseMessage, Properties.Resources.CloseTitle,
                            Elretra.Tools.Popups.PopupEvents.MBType.YesNoCancel);
                        if (res == System.Windows.MessageBoxResult.Cancel)
                        {
                            IsClosing = false;
                            return;
                        }

                        // Yes gives Restart and Close(false), so the engine is left running. No
                        // gives Cancelled and Close(true). Cancel returns earlier and leaves the
                        // UI open.
                        TransferState = res == System.Windows.MessageBoxResult.Yes ? TransferStateEnum.Restart : TransferStateEnum.Cancelled;
                        Close(res == System.Windows.MessageBoxResult.No);
                    }
                });
            }
        }

        /// <summary>
        /// Prefixes each message with TransferName so lines from different transfers can be told
        /// apart.
        /// </summary>
        private void TraceEvent(TraceEventType eventType, string message)
        {
            Ts.TraceEvent(eventType, TransferName + ": " + message);
        }

        /// <summary>
        /// When no caller is passed, CallerMemberName fills in the name of the calling member.
        /// </summary>
        private void TraceCaller(TraceEventType eventType, string message, [CallerMemberName] string caller = "")
        {
            Ts.TraceCaller(eventType, TransferName + ": " + message, caller);
        }

        /// <summary>
        /// The caller name is passed on explicitly, so the trace records the original handler's
        /// name rather than this wrapper's.
        /// </summary>
        private void TraceCallerInfo(string message, [CallerMemberName] string caller = "")
        {
            TraceCaller(TraceEventType.Information, message, caller);
        }
        private void TraceCallerVerbose(string message, [CallerMemberName] string caller = "")
        {
            TraceCaller(TraceEventType.Verbose, message, caller);
        }

        private void TraceCallerError(string message, [CallerMemberName] string caller = "")
        {
            TraceCaller(TraceEventType.Error, message, caller);
        }

        /// <summary>
        /// Keeps the policy sent by PolicyInitialized.
        /// </summary>
        private void OnPolicyInitialized(DefaultPolicy policy)
        {
            _policy = policy;
        }

        private void OnPreviousInstanceShuttingDown()
        {
            TraceCallerInfo(null);
        }

        private void OnNoLocalEvent()
        {
            TraceCallerInfo(null);
        }
        private void OnEngineInitialized(Elretra.Pcmover.ClientEngine.PcmoverServiceData serviceData)
        {
        }
        private void OnCheckUserModeRestrictions()
        {
        }
        private void OnPolicyChangeSimMode(bool obj)
        {
            TraceCallerInfo(obj.ToString());
        }

        private void OnShowSSLIcon(bool obj)
        {
        }

        private void OnSSLInfoChanged()
        {
            TraceCallerInfo(null);
        }

        private void OnCloseOverlayPopup()
        {
            TraceCallerInfo(null);
        }

        private void OnShowOverlayPopup(PCmover.Infrastructure.Events.OverlayPopupArgs obj)
        {
            TraceCallerInfo(obj.ToString());
        }
        /// <summary>
        /// Builds resolve info for the OverlayPopup view type and hands it to the base class's
        /// OnShowPopup.
        /// </summary>
        private void OnShowOverlayPopupResolve(PCmover.Infrastructure.Events.OverlayPopupResolveArgs overlayArgs)
        {
            OnShowPopup(overlayArgs.GetResolveInfo(typeof(WizardModule.Views.Popups.OverlayPopup)));
        }

        private void OnProgressFinished()
        {
        }

        private void OnProgressChanged(Elretra.Pcmover.Contracts.ProgressInfo obj)
        {
        }

        /// <summary>
        /// Reached from ShutdownEvent on the UI thread. It always closes the service.
        /// </summary>
        private void Shutdown()
        {
            TraceEvent(TraceEventType.Information, "PcmoverUiViewModel.Shutdown calling Close");
            Close(true);
        }

        private void OnWindowBlackoutChange(bool obj)
        {
            TraceCallerInfo(obj.ToString());
        }

        private void OnMigrationDefinitionChange(bool obj)
        {
            TraceCallerInfo(obj.ToString());
        }

        private void OnLatestVersion(PCmover.Infrastructure.VersionInfo versionInfo)
        {
        }

        private void OnUpdateProgramTitle(string obj)
        {
            TraceCallerInfo(obj.ToString());
        }

        /// <summary>
        /// Replaces the window title with each UpdateTitle value.
        /// </summary>
        private void OnUpdateTitle(string title)
        {
            Title = title;
        }

        private void OnTransferStateChanged(TransferStateEnum state)
        {
            TransferState = state;
        }
        /// <summary>
        /// Stores the path sent with ReportsGenerated.
        /// </summary>
        private void OnReportsGenerated(string reportPath)
        {
            ReportFolder = reportPath;
        }

        public void ConfirmNavigationRequest(NavigationContext navigationContext, Action<bool> continuationCallback)
        {
            // Navigations that carry a Uri are allowed to proceed.
            if (navigationContext.Uri != null)
            {
                continuationCallback(true);
                return;
            }
            // A navigation without a Uri is refused, and the close prompt starts instead. The
            // callback runs before the prompt, which continues asynchronously.
            continuationCallback(false);
            OnWindowClosingCommand();
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
        }

        /// <summary>
        /// Returning true lets this instance be reused for any navigation to the view.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }
    }
}
