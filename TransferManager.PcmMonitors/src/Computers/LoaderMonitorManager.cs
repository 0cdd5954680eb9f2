/*
 * Loader monitor managers that read loader information and copy it into the PcmMonitor's state. A
 * refresh fetches full machine info and loader versions on first use, or again when the loader's
 * IsService flag or start time changes. Otherwise it fetches only monitor info and updates the
 * reboot-pending flag, then recalculates whether a reboot is required. The direct variant connects
 * to the UI endpoint first and falls back to the service endpoint. The unified variant uses an
 * interface handed to it. The result classes at the end render nested load, connect and command
 * outcomes as text.
 */
using System.Threading.Tasks;
using Elretra.PcmoverLoad.Contracts;
using Elretra.Tools.Helpers.Wcf;
using TransferManager.Infrastructure;

namespace TransferManager.PcmMonitors.Computers
{
	// Methods common to different Loader Monitor manager implementations
	internal abstract class LoaderMonitorManager : ServiceMonitorManager
    {
        #region Properties

        protected abstract IPcmoverLoaderBase LoaderInterface { get; }

        #endregion

        #region Constructor

        public LoaderMonitorManager(PcmMonitor mon) :
            base(mon)
        { }

        #endregion

        #region Helpers

        protected override void InitializeProperties()
        {
            RefreshStatus();
        }

        /// <summary>
        /// Does nothing when no loader interface is available.
        /// </summary>
        protected override void RefreshStatus()
        {
            var loaderInterface = LoaderInterface;
            if (loaderInterface != null)
            {
                LoaderInfo info;
                // The first refresh has no cached machine info, so it requests the full machine
                // info and loader versions.
                if (_mon.ThisMachineInfo == null)
                {
                    info = loaderInterface.GetLoaderInfo(LoaderInfoFlags.GetMachineInfo | LoaderInfoFlags.GetLoaderVersions);
                    _mon.ThisMachineInfo = info;
                }
                else
                {
                    info = loaderInterface.GetLoaderInfo(LoaderInfoFlags.GetMonitorInfo);

                    // A changed IsService flag or start time means the loader is not the instance
                    // cached earlier, so the full info is fetched again and replaces the cache.
                    if (info.IsService != _mon.ThisMachineInfo.IsService ||
                        info.StartTime != _mon.ThisMachineInfo.StartTime)
                    {
                        TraceInformation($"Loader machine info changed. IsService {_mon.ThisMachineInfo.IsService} -> {info.IsService}, StartTime {_mon.ThisMachineInfo.StartTime} -> {info.StartTime}");
                        info = loaderInterface.GetLoaderInfo(LoaderInfoFlags.GetMachineInfo | LoaderInfoFlags.GetLoaderVersions);
                        _mon.ThisMachineInfo = info;
                    }
                    else
                    {
                        // Same loader instance: only the reboot-pending flag is refreshed, keeping
                        // the rest of the cached machine info.
                        _mon.ThisMachineInfo.RebootPending = info.RebootPending;
                    }
                }

                // Copied after the cache is settled, so CalculateRebootRequired sees the current
                // machine info and load state.
                _mon.MonitorState.LoaderStartTime = info.StartTime;
                _mon.MonitorState.LoadState = info.State;

                _mon.CalculateRebootRequired();
            }
        }

        /// <summary>
        /// A failed loader monitor marks the whole monitor state as LoadFailed.
        /// </summary>
        protected override void SetMonitorFailedState()
        {
            _mon.MonitorState.State = PcmMonitorState.MonitorState.LoadFailed;
        }

        #endregion
    }

    // Loader monitor directly implemented by Pcmover Service
    internal class LoaderDirectMonitorManager : LoaderMonitorManager
    {
        #region Data

        IPcmoverLoaderConnection _monitorConnection;

        protected override string MonitorName => "Loader Direct Monitor";

        /// <summary>
        /// Prefers the UI endpoint and falls back to the service endpoint, in the same order
        /// Connect tries them.
        /// </summary>
        protected override System.ServiceModel.EndpointAddress MonitorEndpoint
        {
            get
            {
                var endpoints = _mon.Model.Endpoints;
                return endpoints.LoaderUiEndpoint ?? endpoints.LoaderServiceEndpoint;
            }
        }

        /// <summary>
        /// Unlike the other monitor managers here, this one reports false.
        /// </summary>
        protected override bool KeepConnectionOpen => false;

        protected override IPcmoverLoaderBase LoaderInterface => _monitorConnection.LoaderInterface;

		protected override bool HasConnection => _monitorConnection != null;

		#endregion

		#region Constructor

		public LoaderDirectMonitorManager(PcmMonitor mon) :
						base(mon)
		{ }

		#endregion

		#region Helpers

		protected override void CloseConnection()
		{
			Elretra.Tools.Helpers.CodeHelper.trycatch(() =>
			{
				_monitorConnection?.Close();
			});
			_monitorConnection = null;
		}

		/// <summary>
		/// Tries the UI endpoint first; a null connection from it leads on to the service endpoint.
		/// </summary>
		protected override async Task<bool> Connect()
		{
			var endpoints = _mon.Model.Endpoints;


			var uiEndpoint = endpoints.LoaderUiEndpoint;
			if (uiEndpoint != null)
			{
				_monitorConnection = await _mon.PcmoverWcf?.ConnectToLoaderUiAsync(uiEndpoint);
			}

			if (HasConnection)
			{
				return true;
			}

			// Reached only when there is no UI endpoint or its connection attempt returned null.
			var serviceEndpoint = endpoints.LoaderServiceEndpoint;
			if (serviceEndpoint != null)
			{
				_monitorConnection = await _mon.PcmoverWcf?.ConnectToLoaderServiceAsync(serviceEndpoint);
			}

			return HasConnection;
		}

		#endregion

		#region Data

		static StandardBindingsEndpoint _endpointChecker = new StandardBindingsEndpoint();

		#endregion
	}

    // Loader Monitor implemented by Pcmover Service in Unified Service Mode
    internal class LoaderUnifiedMonitorManager : LoaderMonitorManager
    {
        #region Data

        IPcmoverLoaderBase _loaderInterface;
        bool _hasConnection;

        protected override string MonitorName => "Loader Unified Monitor";

        protected override System.ServiceModel.EndpointAddress MonitorEndpoint => _mon.Model.Endpoints.UnifiedEndpoint;

        protected override bool KeepConnectionOpen => true;

        protected override IPcmoverLoaderBase LoaderInterface => _loaderInterface;

        protected override bool HasConnection => _hasConnection;

		#endregion

		#region Constructor

		public LoaderUnifiedMonitorManager(PcmMonitor mon,
                                            IPcmoverLoaderBase loaderInterface) :
            base(mon)
        {
            _loaderInterface = loaderInterface;
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Only the flag is cleared; there is no connection or callback to release.
        /// </summary>
        protected override void CloseConnection()
        {
            // This must be loaded
            _hasConnection = false;
        }

        protected override Task<bool> Connect()
        {
            // Unified Service Mode - should already be loaded
            _hasConnection = true;
            return Task.FromResult(HasConnection);
        }

        #endregion
    }


    // An object describing the results of loading a PCmover instance
    public class LoadPcmoverResultInfo
    {
        public LoadPcmoverResult Result { get; set; }
        public LoadResult LoadResult { get; set; }   // Valid if Result is LoadFailed

        /// <summary>
        /// Any non-failure outcome records LoadResult as Success.
        /// </summary>
        public LoadPcmoverResultInfo(LoadPcmoverResult result)
        {
            Result = result;
            LoadResult = LoadResult.Success;
        }

        /// <summary>
        /// A specific load result always implies the LoadFailed outcome.
        /// </summary>
        public LoadPcmoverResultInfo(LoadResult loadResult)
        {
            Result = LoadPcmoverResult.LoadFailed;
            LoadResult = loadResult;
        }

        public override string ToString()
        {
            return Result == LoadPcmoverResult.LoadFailed
                ? $"LoadFailed: {LoadResult}"
                : Result.ToString();
        }
    }

    // An object describing the results of making a WCF connection to the loaded PCmover instance
    public class ConnectToPcmoverResultInfo
    {
        public LoadPcmoverResultInfo LoadResult { get; set; }
        public bool IsConnected { get; set; }

        /// <summary>
        /// Nests the load outcome, so a failure reads like "Not connected: LoadFailed: " followed
        /// by the load result.
        /// </summary>
        public override string ToString()
        {
            return IsConnected
                ? $"Connected"
                : $"Not connected: {LoadResult}";
        }
    }

    // An object describing the results of issuing commands to a loaded PCmover service
    public class IssueCommandsResultInfo
    {
        public IssueCommandsResult Result { get; set; }
        public ConnectToPcmoverResultInfo ConnectionResult { get; set; }   // Valid if Result is CannotConnect

        /// <summary>
        /// Only CannotConnect appends the connection details, giving text such as "CannotConnect:
        /// Not connected: LoadFailed: " followed by the load result.
        /// </summary>
        public override string ToString()
        {
            if (Result == IssueCommandsResult.CannotConnect)
            {
                return $"CannotConnect: {ConnectionResult}";
            }
            return Result.ToString();
        }
    }
}
