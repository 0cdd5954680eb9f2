// Stand-in for the download manager, the maker's separate update-download service that the
// download plug-in (DownloadService.dll) hosts. It answers the download contracts from its own
// state (status, version, packages, controller) and downloads nothing.
using System;
using System.Collections.ObjectModel;
using System.ServiceModel;
using Elretra.Download.Contracts;
using Elretra.Service.Contracts;
using Elretra.Service.Infrastructure;
using Elretra.Tools.Helpers;

namespace Elretra.Download.Manager
{
    /// <summary>
    /// The download service object: one controller at a time, status events to the monitors, and
    /// no packages, since it downloads nothing.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple,
        IncludeExceptionDetailInFaults = true)]
    public class DownloadManager : IDownloadControl
    {
        private readonly LlTraceSource Ts;
        private readonly ControlCallbackManager<IDownloadControlCallback> _controlCallbacks = new ControlCallbackManager<IDownloadControlCallback>();
        private readonly MonitorCallbackManager<IDownloadMonitorCallback> _monitorCallbacks;
        private readonly ObservableCollection<DownloadPackage> _packages = new ObservableCollection<DownloadPackage>();
        private bool _hasController;

        public DownloadManager(LlTraceSource ts)
        {
            Ts = ts;
            _monitorCallbacks = new MonitorCallbackManager<IDownloadMonitorCallback>(ts);
        }

        /// <summary> The version of this assembly. </summary>
        public Version GetDownloadVersion() => GetType().Assembly.GetName().Version;

        /// <summary> Always idle; a controller whose channel has gone no longer counts. </summary>
        public DownloadStatusInfo GetDownloadStatus()
        {
            _hasController = _hasController && _controlCallbacks.ValidateControlCallback();
            return new DownloadStatusInfo { State = DownloadState.Idle, HasController = _hasController };
        }

        public void ConfigureMonitorCallbacks(CallbackState monitorCallbackState) =>
            _monitorCallbacks.Configure(monitorCallbackState, OperationContext.Current.SessionId,
                OperationContext.Current.GetCallbackChannel<IDownloadMonitorCallback>());

        public bool BecomeController(CallbackState controlCallbackState)
        {
            var security = ServiceSecurityContext.Current;
            if (!_controlCallbacks.SetController(OperationContext.Current.GetCallbackChannel<IDownloadControlCallback>(),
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

        public void ConfigureControlCallbacks(CallbackState controlCallbackState) =>
            _controlCallbacks.ConfigureControlCallbacks(controlCallbackState);

        /// <summary> A copy of the package list, which stays empty. </summary>
        public ObservableCollection<DownloadPackage> GetDownloadPackages() => new ObservableCollection<DownloadPackage>(_packages);

        public void CancelPackage(string Id) => Ts?.TraceCaller("No package to cancel: " + Id);

        public void ProcessAll() => Ts?.TraceCaller("Nothing to download");

        public void SetDataFile(string DataFile) => Ts?.TraceCaller("Data file not read: " + DataFile);

        public void UpdateRunKey(string ValueName, string Value, bool Remove) => Ts?.TraceCaller("RunOnce value not changed: " + ValueName);

        public void PerformPendingReboot() => Ts?.TraceCaller("No reboot");

        private void OnStatusChanged()
        {
            var status = GetDownloadStatus();
            _monitorCallbacks.Call(cb => cb.DownloadStatusChanged(status));
        }
    }
}
