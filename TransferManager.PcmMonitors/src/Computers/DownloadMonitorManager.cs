/*
 * Download monitor managers that plug into the shared service monitor lifecycle. The abstract base
 * switches service callbacks on and publishes the current download status through the event
 * aggregator. The direct variant opens and closes its own WCF connection to the download monitor
 * endpoint. The unified variant receives an already available interface and only toggles a
 * connection flag. Both keep their connection open.
 */
using System.Threading.Tasks;
using Prism.Events;
using Elretra.Download.Contracts;
using TransferManager.Infrastructure;
using static TransferManager.Infrastructure.PcmServiceEvents;

namespace TransferManager.PcmMonitors.Computers
{
	internal abstract class DownloadMonitorManager : ServiceMonitorManager
	{
		#region Properties

		/// <summary>
		/// Null while no connection exists; every caller here checks for that.
		/// </summary>
		protected abstract IDownloadMonitor MonitorInterface { get; }

		protected override bool KeepConnectionOpen => true;

		#endregion

		#region Constructor

		public DownloadMonitorManager(PcmMonitor mon) :
						base(mon)
		{ }

		#endregion

		#region Helpers

		/// <summary>
		/// Callbacks are switched on before the first status read; with no interface nothing is
		/// done, not even a publish.
		/// </summary>
		protected override void InitializeProperties()
		{
			var monitorInterface = MonitorInterface;
			if (monitorInterface != null)
			{
				monitorInterface.ConfigureMonitorCallbacks(Elretra.Service.Contracts.CallbackState.On);
				RefreshStatus();
			}
		}

		protected override void RefreshStatus()
		{
			// With no interface the published status is null, so subscribers receive a null update
			// rather than none.
			var status = MonitorInterface?.GetDownloadStatus();
			PcmServiceEventAggregator.GetEvent<DownloadMonitorUpdateStatusInfo>().Publish(status);
		}

		protected override void SetMonitorFailedState()
		{
		}

		#endregion
	}

	// Download Monitor directly implemented by Pcmover Service
	internal class DownloadDirectMonitorManager : DownloadMonitorManager
	{
		#region Data

		private IDownloadMonitorConnection _monitorConnection;

		protected override string MonitorName => "Download Direct Monitor";

		protected override System.ServiceModel.EndpointAddress MonitorEndpoint => _mon.Model.Endpoints.DownloadMonitorEndpoint;

		protected override IDownloadMonitor MonitorInterface => _monitorConnection?.MonitorInterface;

		protected override bool HasConnection => _monitorConnection != null;

		#endregion

		#region Constructor

		public DownloadDirectMonitorManager(PcmMonitor mon) :
						base(mon)
		{ }

		#endregion

		#region Helpers

		/// <summary>
		/// Callbacks are switched off before closing, and both steps run inside trycatch; the field
		/// is cleared even if they fail, so HasConnection reports false afterwards.
		/// </summary>
		protected override void CloseConnection()
		{
			Elretra.Tools.Helpers.CodeHelper.trycatch(() =>
			{
				MonitorInterface?.ConfigureMonitorCallbacks(Elretra.Service.Contracts.CallbackState.Off);
				_monitorConnection?.Close();
			});
			_monitorConnection = null;
		}

		protected override async Task<bool> Connect()
		{
            // The callback object carries the event aggregator, and HasConnection is true exactly
            // when a non-null connection comes back.
            _monitorConnection = await _mon.PcmoverWcf?.ConnectToDownloadMonitorAsync(MonitorEndpoint, new DownloadMonitorCallback(PcmServiceEventAggregator, Ts));

            return HasConnection;
        }

		#endregion
	}

	// Download Monitor implemented by Pcmover Service in Unified Service Mode
	internal class DownloadUnifiedMonitorManager : DownloadMonitorManager
    {
        #region Data

        private IDownloadMonitor _monitorInterface;
        private bool _hasConnection;

        protected override string MonitorName => "Download Unified Monitor";

        protected override System.ServiceModel.EndpointAddress MonitorEndpoint => _mon.Model.Endpoints.UnifiedEndpoint;

        protected override IDownloadMonitor MonitorInterface => _monitorInterface;

        protected override bool HasConnection => _hasConnection;

		#endregion

		#region Constructor

		/// <summary>
		/// The interface is supplied by the caller instead of being obtained from a connection.
		/// </summary>
		public DownloadUnifiedMonitorManager(PcmMonitor mon,
                                            IDownloadMonitor monitorInterface) :
            base(mon)
        {
            _monitorInterface = monitorInterface;
        }

        #endregion

        #region Helpers

        protected override void CloseConnection()
        {
            Elretra.Tools.Helpers.CodeHelper.trycatch(() =>
            {
                MonitorInterface?.ConfigureMonitorCallbacks(Elretra.Service.Contracts.CallbackState.Off);
            });
            _hasConnection = false;
        }

        /// <summary>
        /// No network work is done: the flag is set and a completed task returning true is handed
        /// back.
        /// </summary>
        protected override Task<bool> Connect()
        {
            _hasConnection = true;
            return Task.FromResult(HasConnection);
        }

        #endregion
    }
}
