/*
 * Wraps one PcmMonitor for a WPF view. It subscribes to the monitor's property changes and to its
 * Machines, Tasks and Activities collections, and turns them into bindable text and visibility.
 * Assigning Monitor moves the subscriptions from the old monitor to the new one, then recomputes
 * everything. Monitor property changes are routed through OnMonitorPropertyChanged, which
 * recalculates RebootRequired before the State text because the text checks RebootRequired first.
 * Two commands either publish the monitor as selected through the event aggregator or ask it to
 * reboot. Dispose detaches from the current monitor's events.
 */
using Elretra.Pcmover.Contracts;
using Elretra.PcmoverLoad.Contracts;
using Elretra.Tools.Helpers;
using Elretra.Tools.Popups;
using Unity;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using TransferManager.PcmMonitors.Properties;

namespace TransferManager.PcmMonitors.Computers
{
    /// <summary>
    /// A view model for viewing/controlling a PcmMonitor in wpf
    /// </summary>
    public class PcmMonitorViewModel : BindableBase, IDisposable
    {
        private PcmMonitor _pcmMonitor;
        private Visibility _activityVisibility = Visibility.Collapsed;
        private string _state = String.Empty;

        protected readonly IUnityContainer _container;
        protected readonly IEventAggregator _eventAggregator;

        protected bool disposedValue = false;

        private bool _rebootRequired = false;

        /// <summary>
        /// This is null while no monitor is attached, so any trace call through it needs a null
        /// check.
        /// </summary>
        protected LlTraceSource Ts => _pcmMonitor?.Ts;

        public PcmMonitor Monitor
        {
            get => _pcmMonitor;
            set
            {
                // Reassigning the same monitor returns here, so its handlers are never attached
                // twice.
                if (_pcmMonitor == value)
                    return;          // Only do this if provided a new monitor

                // The handlers must be detached from the outgoing monitor before the field is
                // overwritten, since its reference is lost afterwards.
                RemoveMonitorNotifications();
                _pcmMonitor = value;
                if (_pcmMonitor != null)
                {
                    _pcmMonitor.Machines.CollectionChanged += Machines_CollectionChanged;
                    _pcmMonitor.Tasks.CollectionChanged += Tasks_CollectionChanged;
                    _pcmMonitor.Activities.CollectionChanged += Activities_CollectionChanged;
                    _pcmMonitor.PropertyChanged += PcmServiceMonitor_PropertyChanged;
                }
                // OnNewMonitor is virtual and is also reached from the constructor, so an override
                // runs before a derived class's constructor body. The reboot flag is recalculated
                // before the State text because DetermineStateString returns the reboot message
                // ahead of any other state.
                OnNewMonitor();
                CalculateRebootRequired();
                CalculateState();
                RaisePropertyChanged(nameof(HostName));
                RaisePropertyChanged(nameof(MachineName));
                RaisePropertyChanged(nameof(DisplayName));
                RaisePropertyChanged(nameof(TransferStatus));
            }
        }

        private void RemoveMonitorNotifications()
        {
            if (_pcmMonitor != null)
            {
                _pcmMonitor.Machines.CollectionChanged -= Machines_CollectionChanged;
                _pcmMonitor.Tasks.CollectionChanged -= Tasks_CollectionChanged;
                _pcmMonitor.Activities.CollectionChanged -= Activities_CollectionChanged;
                _pcmMonitor.PropertyChanged -= PcmServiceMonitor_PropertyChanged;
            }
        }

        public string HostName => Monitor?.HostName;
        public string MachineName => Monitor?.MachineName;
        public string DisplayName => Monitor?.DisplayName;
                                                
        public Visibility ActivityVisibility
        {
            get => _activityVisibility;
            set => SetProperty(ref _activityVisibility, value);
        }

        public bool RebootRequired
        {
            get => _rebootRequired;
            set
            {
                // Only a real change recalculates the text. When callers also run CalculateState
                // afterwards, the second run is harmless because State ignores equal text.
                if (SetProperty(ref _rebootRequired, value))
                {
                    CalculateState();
                }
            }
        }

        private void CalculateRebootRequired()
        {
            RebootRequired = DetermineRebootRequired();
        }

        /// <summary>
        /// A reboot is shown as needed only when there is a monitor and no transfer, the monitor
        /// reports one, Pcmover is reachable, and Pcmover is not the live state source.
        /// </summary>
        private bool DetermineRebootRequired()
        {
            return (Monitor != null &&
                Monitor.Transfer == null && 
                Monitor.RebootRequired &&
                !Monitor.IsPcmoverInaccessible &&
                Monitor.MonitorState.State != PcmMonitorState.MonitorState.UsePcmoverState);
        }

        public string State
        {
            get => _state;
            set
            {
                if (_state != value)
                {
                    // The transition is traced before it is stored, so the log shows old and new
                    // text; nothing is traced while no monitor is attached.
                    Monitor?.TraceInformation(_state + " -> " + value, nameof(State));
                    SetProperty(ref _state, value);
                }
            }
        }

        private void CalculateState()
        {
            State = DetermineStateString();
        }

        /// <summary>
        /// Checks run in order: no monitor, then a pending reboot, then the source chosen in
        /// MonitorState. For example, a monitor needing a reboot shows RequiresReboot whatever its
        /// load or Pcmover state.
        /// </summary>
        private string DetermineStateString()
        {
            if (Monitor == null)
            {
                return Resources.NoMonitor;
            }

            if (RebootRequired)
            {
                return Resources.RequiresReboot;
            }

            switch (Monitor.MonitorState.State)
            {
                case PcmMonitorState.MonitorState.UseLoadState:
                    switch (Monitor.MonitorState.LoadState)
                    {
                        case LoadState.Loading:
                            return Resources.StateLoading;
                        case LoadState.Loaded:
                            return Resources.StateLoaded;
                        // This guarded case must stay above the plain Unloaded case, which would
                        // otherwise catch it. An inaccessible Pcmover reads as misconfigured when
                        // this machine does not run as a service, and as needing a log-in when it
                        // does.
                        case LoadState.Unloaded when Monitor.IsPcmoverInaccessible:
                            if (!Monitor.ThisMachineInfo.IsService)
                                return Resources.StateMisconfigured;
                            return Resources.StateNeedToLogIn;
                        case LoadState.Unloaded:
                            return Resources.StateNotLoaded;
                        case LoadState.Unloading:
                            return Resources.StateUnloading;
                    }
                    break;

                case PcmMonitorState.MonitorState.UsePcmoverState:
                    switch (Monitor.MonitorState.PcmoverState)
                    {
                        case PcmoverState.Idle:
                            return Resources.PCmoverStateIdle;
                        case PcmoverState.Active:
                            // Active Pcmover shows the callbacks text while callbacks are pending,
                            // while no activity is running, or while a download is active; only
                            // otherwise does it show the monitor's TransferState text. For
                            // example, 0 callbacks, a running activity and no active download give
                            // TransferState.
                            if ((Monitor.MonitorState.NumCallbacksPending > 0) ||
                                (!Monitor.IsActivityRunning) ||
                                (Monitor.MonitorState.DownloadStatusInfo.State == Elretra.Download.Contracts.DownloadState.Active))
                            {
                                return Resources.CallbacksPending;
                            }
                            return Monitor.TransferState;
                        case PcmoverState.Initializing:
                            return Resources.PCmoverStateInit;
                        case PcmoverState.InitializationFailed:
                            return Resources.PCmoverStateInitFailed;
                        case PcmoverState.ShuttingDown:
                            return Resources.PCmoverStateShuttingDown;
                        case PcmoverState.Terminating:
                            return Resources.PCmoverStateTerminated;
                        case PcmoverState.Rebooting:
                            return Resources.PCmoverStateRebooting;
                    }
                    break;

                case PcmMonitorState.MonitorState.UnifiedFailed:
                    return Resources.MonitorStateUnifiedFailed;
                case PcmMonitorState.MonitorState.LoadFailed:
                    return Resources.MonitorStateLoadFailed;
                case PcmMonitorState.MonitorState.MonitorFailed:
                    return Resources.MonitorStateMonitorFailed;

                // Unknown reads as using the unified endpoint when the monitor has one, and as
                // empty text otherwise.
                case PcmMonitorState.MonitorState.Unknown:
                    if (_pcmMonitor.HasUnifiedEndpoint)
                        return Resources.MonitorStateUsingUnified;
                    return "";
            }
            // This is reached when an inner switch finds no matching load or Pcmover state.
            return Resources.Invalid;       // Should never get here
        }
        
        /// <summary>
        /// Machine count then task count fill the MachineTasks format. The collection handlers
        /// below raise this property so the text follows additions and removals.
        /// </summary>
        public string TransferStatus
        {
            get
            {
                if (Monitor == null)
                    return "";
                else
                    return string.Format(Resources.MachineTasks, Monitor.Machines.Count, Monitor.Tasks.Count);
            }
        }

        public PcmMonitorViewModel(PcmMonitor monitor, IUnityContainer container, IEventAggregator eventAggregator)
        {
            _container = container;
            _eventAggregator = eventAggregator;
            // Assigning through the property attaches the handlers and computes State before
            // either command exists.
            Monitor = monitor;

            OnMonitorClicked = new DelegateCommand(OnMonitorClickedCommand, CanOnMonitorClickedCommand);
            RebootCommand = new DelegateCommand(RebootExecute);
        }

        private void Machines_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(TransferStatus));
        }

        private void Tasks_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(TransferStatus));
        }

        private void Activities_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Visible while at least one activity exists; collapsed once the list is empty.
            ActivityVisibility = Monitor.Activities.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        private void PcmServiceMonitor_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnMonitorPropertyChanged(e);
        }

        /// <summary>
        /// Maps each monitor property to what depends on it. MonitorState, Transfer, RebootRequired
        /// and IsPcmoverInaccessible feed both the reboot flag and the State text. TransferState,
        /// IsActivityRunning and ThisMachineInfo feed only the text. Name changes are passed
        /// straight through, and other properties are ignored. Derived view models can override
        /// this to react to more properties.
        /// </summary>
        protected virtual void OnMonitorPropertyChanged(PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(PcmMonitor.MonitorState):
                    CalculateRebootRequired();
                    CalculateState();
                    break;
                case nameof(PcmMonitor.TransferState):
                case nameof(PcmMonitor.IsActivityRunning):
                case nameof(PcmMonitor.ThisMachineInfo):
                    CalculateState();
                    break;
                case nameof(PcmMonitor.Transfer):
                case nameof(PcmMonitor.RebootRequired):
                case nameof(PcmMonitor.IsPcmoverInaccessible):
                    CalculateRebootRequired();
                    CalculateState();
                    break;
                case nameof(PcmMonitor.MachineName):
                    RaisePropertyChanged(nameof(MachineName));
                    break;
                case nameof(PcmMonitor.DisplayName):
                    RaisePropertyChanged(nameof(DisplayName));
                    break;
            }


        }
                        
        protected virtual void OnNewMonitor()
        {
            RaisePropertyChanged(nameof(Monitor));
        }

        // MonitorClicked Command

        public DelegateCommand OnMonitorClicked { get; private set; }
        private bool CanOnMonitorClickedCommand()
        {
            // The command is enabled only when both an aggregator and a monitor are present.
            return _eventAggregator != null && Monitor != null;
        }

        private void OnMonitorClickedCommand()
        {
            _eventAggregator?.GetEvent<PcmMonitorEvents.PcmMonitorSelected>().Publish(Monitor);
        }

        // RebootCommand
        public DelegateCommand RebootCommand { get; }
        private async void RebootExecute()
        {
            // Any result other than Succeeded is shown in a dialog built from the result's text; a
            // success shows nothing.
            var result = await Monitor.RebootAsync();
            if (result.Result == IssueCommandsResult.Succeeded)
                return;

            await WPFMessageBox.ShowDialogAsync(_container, _eventAggregator, $"Reboot error: {result}");
        }

        /// <summary>
        /// Only the first call acts. With disposing true it detaches from the current monitor's
        /// events, while the Monitor reference itself is kept.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    RemoveMonitorNotifications();
                }
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
