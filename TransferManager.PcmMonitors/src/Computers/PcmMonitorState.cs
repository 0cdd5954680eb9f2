/*
 * Keeps one computer's monitor status and decides which of two sources State trusts: the Pcmover
 * status report or the loader's load state. Incoming status is copied field by field into private
 * status objects that are never replaced. Each change raises a property notification only when a
 * value really differs. Assigning any PcmoverState makes Pcmover the source. An Unloaded load
 * state, or any load state while Pcmover is not the source, hands State back to the loader. A new
 * LoaderStartTime re-arms the LoadState setter so that its next assignment is handled even if
 * unchanged.
 */
using Elretra.Pcmover.Contracts;
using Elretra.PcmoverLoad.Contracts;
using Elretra.Tools.Helpers;
using Prism.Mvvm;
using System;

namespace TransferManager.PcmMonitors.Computers
{
    // Monitor several ways the Pcmover program can report inactivity, keazing careful not to flap the state around
    public class PcmMonitorState : BindableBase
    {
        /// <summary>
        /// The monitor supplies the host name and trace source used in log lines, and the event
        /// aggregator used for load events.
        /// </summary>
        public PcmMonitorState(PcmMonitor monitor)
        {
            Monitor = monitor;
        }

        private PcmMonitor Monitor { get; }

        private LlTraceSource Ts => Monitor.Ts;

        public MonitorState State
        {
            get => _state;
            set
            {
                if (_state != value)
                {
                    // Once Pcmover is the source, a loader failure is only logged and State stays
                    // as it is; every other transition, including to LoadFailed from any other
                    // state, goes through.
                    if (value == MonitorState.LoadFailed && _state == MonitorState.UsePcmoverState)
                    {
                        Ts.TraceInformation(Monitor.HostName + ": Ignoring PcmMonitor.State change from UsePcmoverState to LoadFailed");
                        return;
                    }

                    Ts.TraceVerbose($"{Monitor.HostName}: Changing PcmMonitor.State from {_state} to {value}");
                    SetProperty(ref _state, value);
                }
            }
        }
        private MonitorState _state = MonitorState.Unknown;

        /// <summary>
        /// This is the one status object for the lifetime of the instance; the setters below copy
        /// into it rather than replacing it, so a caller holding the returned reference sees later
        /// updates.
        /// </summary>
        private readonly PcmoverStatusInfo _pcmoverStatusInfo = new PcmoverStatusInfo();

        public PcmoverStatusInfo PcmoverStatusInfo
        {
            get => _pcmoverStatusInfo;
            set
            {
                // A null report is ignored and the last known values stay. Otherwise each field
                // goes through its own setter, so only the fields that differ raise notifications.
                if (value == null)
                    return;
                PcmoverState = value.State;
                HasController = value.HasController;
                NumCallbacksPending = value.NumCallbacksPending;
            }
        }
        public PcmoverState PcmoverState
        {
            get => _pcmoverStatusInfo.State;
            set
            {
                // Even an unchanged value makes Pcmover the source again, for example after
                // LoadState had switched State to UseLoadState; only a real change raises
                // PcmoverState.
                if (_pcmoverStatusInfo.State != value)
                {
                    _pcmoverStatusInfo.State = value;
                    State = MonitorState.UsePcmoverState;
                    RaisePropertyChanged();
                }
                else
                {
                    State = MonitorState.UsePcmoverState;
                }
            }
        }
        public bool HasController
        {
            get => _pcmoverStatusInfo.HasController;
            set
            {
                if (_pcmoverStatusInfo.HasController != value)
                {
                    _pcmoverStatusInfo.HasController = value;
                    RaisePropertyChanged();
                }
            }
        }

        public int NumCallbacksPending
        {
            get => _pcmoverStatusInfo.NumCallbacksPending;
            set
            {
                if (_pcmoverStatusInfo.NumCallbacksPending != value)
                {
                    _pcmoverStatusInfo.NumCallbacksPending = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// This is a derived value with no notification of its own; it is true only while Pcmover
        /// is the source and its state counts as active.
        /// </summary>
        public bool IsPcmoverActive
        {
            get
            {
                return State == MonitorState.UsePcmoverState && PcmoverState.IsActive();
            }
        }

        private LoadState _loadState = LoadState.Unloaded;
        /// <summary>
        /// This is false until the first LoadState assignment and again after each new
        /// LoaderStartTime, so that assignment runs the body below even when it equals the current
        /// value.
        /// </summary>
        private bool _loadStateInitialized = false;
        public LoadState LoadState
        {
            get => _loadState;
            set
            {
                var oldState = _loadState;
                if (SetProperty(ref _loadState, value) || !_loadStateInitialized)
                {
                    _loadStateInitialized = true;
                    // Unloaded always hands State to the loader; any other load state does so only
                    // when Pcmover is not already the source. For example, with State at
                    // UsePcmoverState, Loading leaves State unchanged, but Unloaded turns it into
                    // UseLoadState.
                    if (_loadState == LoadState.Unloaded ||
                        State != MonitorState.UsePcmoverState)
                    {
                        State = MonitorState.UseLoadState;
                    }
                    // The event fires on entering or leaving Loaded, as in Loading to Loaded or
                    // Loaded to Unloading, but not on Loading to Unloading. An unchanged Loaded
                    // assigned while not initialized also fires.
                    if (oldState == LoadState.Loaded || value == LoadState.Loaded)
                    {
                        Monitor.EventAggregator?.GetEvent<PcmMonitorEvents.LoadStateChanged>().Publish(Monitor);
                    }
                }
            }
        }
        private DateTime _loaderStartTime = DateTime.MinValue;
        public DateTime LoaderStartTime
        {
            get => _loaderStartTime;
            set
            {
                if (SetProperty(ref _loaderStartTime, value))
                {
                    // Re-arming here makes the LoadState assignment below, or the next one from
                    // elsewhere, take effect even if it repeats the current value.
                    _loadStateInitialized = false;
                    // Order matters when Rebooting is cleared on a new loader start. Setting Idle
                    // first makes Pcmover the source, and then Unloaded moves State to
                    // UseLoadState.
                    if (PcmoverState == PcmoverState.Rebooting)
                    {
                        PcmoverState = PcmoverState.Idle;
                        LoadState = LoadState.Unloaded;
                    }

                }
            }
        }

        /// <summary>
        /// Shows the state of whichever source State names, or the State name itself when neither
        /// source is in use.
        /// </summary>
        public override string ToString()
        {
            switch (State)
            {
                case MonitorState.UseLoadState:
                    return LoadState.ToString();
                case MonitorState.UsePcmoverState:
                    return PcmoverState.ToString();
                default:
                    return State.ToString();
            }
        }

        public enum MonitorState
        {
            Unknown = 0,
            UnifiedFailed = 1,
            LoadFailed = 2,
            MonitorFailed = 3,
            UseLoadState = 4,
            UsePcmoverState = 5,
        }

        private Elretra.Download.Contracts.DownloadStatusInfo _downloadStatusInfo = new Elretra.Download.Contracts.DownloadStatusInfo();
        public Elretra.Download.Contracts.DownloadStatusInfo DownloadStatusInfo
        {
            get => _downloadStatusInfo;
            set
            {
                // A null report counts as a fresh default status, so the stored fields take that
                // instance's values rather than keeping the old ones.
                var localDsi = value ?? new Elretra.Download.Contracts.DownloadStatusInfo();
                var raisePropertyChanged = false;
                if (_downloadStatusInfo.State != localDsi.State)
                {
                    _downloadStatusInfo.State = localDsi.State;
                    raisePropertyChanged = true;
                }

                if (_downloadStatusInfo.HasController != localDsi.HasController)
                {
                    _downloadStatusInfo.HasController = localDsi.HasController;
                    raisePropertyChanged = true;
                }

                // At most one DownloadStatusInfo notification is raised, even when both fields
                // changed.
                if (raisePropertyChanged)
                {
                    RaisePropertyChanged();
                }
            }
        }

    }
}
