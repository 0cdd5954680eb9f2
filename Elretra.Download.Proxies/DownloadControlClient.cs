using System.Collections.ObjectModel;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Elretra.Download.Contracts;
using Elretra.Service.Contracts;

namespace Elretra.Download.Proxies
{
    /// <summary>
    /// Duplex client of the download service's control endpoint, which also carries the monitor and
    /// query operations. Each member forwards to Channel, the query and monitor ones through the
    /// monitor client.
    /// </summary>
    public class DownloadControlClient : DownloadMonitorClient<IDownloadControl>, IDownloadControl
    {
        /// <summary>
        /// The callback instance receives the service's callbacks, so it must exist before the
        /// channel opens. Opens nothing: callers set credentials and behaviors first, then call Open.
        /// </summary>
        public DownloadControlClient(InstanceContext callbackInstance, Binding binding, EndpointAddress remoteAddress)
            : base(callbackInstance, binding, remoteAddress)
        {
        }

        // IDownloadControl
        public bool BecomeController(CallbackState controlCallbackState)
        {
            return Channel.BecomeController(controlCallbackState);
        }

        public void StopBeingController()
        {
            Channel.StopBeingController();
        }

        public void ConfigureControlCallbacks(CallbackState controlCallbackState)
        {
            Channel.ConfigureControlCallbacks(controlCallbackState);
        }

        public ObservableCollection<DownloadPackage> GetDownloadPackages()
        {
            return Channel.GetDownloadPackages();
        }

        public void CancelPackage(string Id)
        {
            Channel.CancelPackage(Id);
        }

        public void ProcessAll()
        {
            Channel.ProcessAll();
        }

        public void SetDataFile(string DataFile)
        {
            Channel.SetDataFile(DataFile);
        }

        public void UpdateRunKey(string ValueName, string Value, bool Remove)
        {
            Channel.UpdateRunKey(ValueName, Value, Remove);
        }

        public void PerformPendingReboot()
        {
            Channel.PerformPendingReboot();
        }
    }
}
