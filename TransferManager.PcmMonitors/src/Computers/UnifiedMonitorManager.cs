/*
 * Manages the single unified connection to the service. From the contracts the service reports, it
 * keeps a child manager for each of the loader, PCmover and download parts that share that
 * connection. Connecting registers unified callbacks and reads the available contracts. The
 * AvailableContracts setter then creates or disposes children and tells the monitor to update its
 * connection. The service can also push new contracts through AvailableContractsChanged. Update
 * runs this manager's own cycle first and then its children's.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.ServiceModel;
using Elretra.Download.Contracts;
using Elretra.Pcmover.Contracts;
using Elretra.PcmoverUnified.Contracts;
using Elretra.Service.Contracts;
using Elretra.Tools.Helpers;
using TransferManager.Infrastructure;
using static TransferManager.Infrastructure.PcmServiceEvents;

namespace TransferManager.PcmMonitors.Computers
{
    class UnifiedMonitorManager : ServiceMonitorManager,ITopUnifiedCallback
    {
        AvailablePcmoverContracts _availableContracts;
        IPcmoverUnifiedConnection _monitorConnection;
        PcmoverUnifiedCallback _unifiedCallback;
        LoaderUnifiedMonitorManager _loader;
        PcmoverUnifiedMonitorManager _pcmover;
        DownloadUnifiedMonitorManager _download;
        /// <summary>
        /// Work happens only when the value changes; setting an equal value neither traces nor
        /// rebuilds children.
        /// </summary>
        public AvailablePcmoverContracts AvailableContracts
        {
            get => _availableContracts;
            set
            {
                if (_availableContracts != value)
                {
                    _availableContracts = value;
                    _mon.TraceInformation(_availableContracts.ToString(), source: $"AvailableContracts {MonitorName}");
                    // New children get the current unified interface, or null when the connection
                    // is gone.
                    UpdateContracts(_monitorConnection?.UnifiedInterface);
                    _mon.UpdateConnection();
                }
            }
        }

        protected override string MonitorName => "Unified Monitor";

        protected override EndpointAddress MonitorEndpoint => _mon.Model.Endpoints.UnifiedEndpoint;

        protected override bool KeepConnectionOpen => true;

        public PcmoverUnifiedMonitorManager Pcmover => _pcmover;

        protected override bool HasConnection => _monitorConnection != null;

        public UnifiedMonitorManager(PcmMonitor mon) : base(mon)
        {
        }

        protected override void CloseConnection()
        {
            if (_monitorConnection != null)
            {
                TraceInformation("Closing connection");
                Elretra.Tools.Helpers.CodeHelper.trycatch(() =>
                {
                    _monitorConnection?.UnifiedInterface.ConfigureMonitorCallbacksUnified(CallbackState.Unregister);
                    _monitorConnection?.Close();
                });
                _monitorConnection = null;
                // Setting None through the property disposes every child manager and notifies the
                // monitor, after the connection field is already null.
                AvailableContracts = AvailablePcmoverContracts.None;
            }
        }

        protected override async System.Threading.Tasks.Task<bool> Connect()
        {
            PcmoverMonitorCallback pcmonCallback = new PcmoverMonitorCallback(PcmServiceEventAggregator, Ts);
            // This object is passed in as the top-level callback, so contract changes from the
            // service arrive in AvailableContractsChanged.
            _unifiedCallback = new PcmoverUnifiedCallback(this, null, pcmonCallback, null, new DownloadMonitorCallback(PcmServiceEventAggregator, Ts));
            _monitorConnection = await _mon.PcmoverWcf?.ConnectToUnifiedAsync(MonitorEndpoint, _unifiedCallback);
            return HasConnection;
        }
        private async Task UpdateMonitor(ServiceMonitorManager monitor)
        {
            if (monitor != null)
            {
                // Forcing the flag makes the child run its full cycle and compare its endpoint
                // with the one it last used.
                monitor.EndpointChanged = true;
                await monitor.Update();
            }
        }
        public override async Task Update()
        {
            // When the unified endpoint changed, every child is forced to recheck once the unified
            // connection is settled. Otherwise each child acts only if its own flag is set, and
            // that flag starts true for any child created since the last call.
            if (EndpointChanged)
            {
                await base.Update();
                await  UpdateMonitor(_loader);
                await UpdateMonitor(_pcmover);
                await UpdateMonitor(_download);
            }
            else
            {
                if (_loader != null)
                {
                    await _loader.Update();
                }
                if(_pcmover!=null)
                {
                    await _pcmover.Update();
                }
                if (_download != null)
                {
                    await _download.Update();
                }

            }
        }

        protected override void InitializeProperties()
        {
            var unified = _monitorConnection?.UnifiedInterface;
            if (unified != null)
            {
                unified.ConfigureMonitorCallbacksUnified(CallbackState.Register);
                AvailableContracts = unified.GetAvailableContracts();
            }
        }

        protected override void RefreshStatus()
        {
            var unified = _monitorConnection?.UnifiedInterface;
            if (unified != null)
            {
                AvailableContracts = unified.GetAvailableContracts();
            }
        }
        void UpdateContracts(IPcmoverUnified unified)
        {
            // The loader and loader UI contracts share one manager; either flag keeps it alive.
            UpdateContracts(AvailablePcmoverContracts.PcmoverLoader | AvailablePcmoverContracts.PcmoverLoaderUi, ref _loader, () => new LoaderUnifiedMonitorManager(_mon, unified));
            UpdateContracts(AvailablePcmoverContracts.PcmoverService, ref _pcmover, () => new PcmoverUnifiedMonitorManager(_mon, unified));
            UpdateContracts(AvailablePcmoverContracts.DownloadService, ref _download, () => new DownloadUnifiedMonitorManager(_mon, unified));
        }

        void UpdateContracts<monitorManager>(AvailablePcmoverContracts flags, ref monitorManager manager, Func<monitorManager> func) where monitorManager : ServiceMonitorManager
        {
            // Example: with PcmoverService alone, _pcmover is created if missing, and any existing
            // _loader and _download are disposed and nulled. An existing manager is kept as it is
            // and not rebuilt.
            if ((AvailableContracts & flags) != AvailablePcmoverContracts.None)
            {
                if (manager == null)
                {
                    manager = func();
                }
            }
            else
            {
                if(manager!=null)
                {
                    ((ServiceMonitorManager)manager).Dispose();
                    manager = null;
                }
            }
        }

        protected override void SetMonitorFailedState()
        {
            _mon.MonitorState.State = PcmMonitorState.MonitorState.UnifiedFailed;
        }


        /// <summary>
        /// Called by the service through the unified callback; the setter ignores an unchanged
        /// value.
        /// </summary>
        public void AvailableContractsChanged(AvailablePcmoverContracts availableContracts)
        {
            _mon.TraceInformation(availableContracts.ToString(), source: $"AvailableContractsChanged {MonitorName}");
            AvailableContracts = availableContracts;
        }

    }
}
