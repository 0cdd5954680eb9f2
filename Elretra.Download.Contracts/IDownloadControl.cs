using System.Collections.ObjectModel;
using System.ServiceModel;
using Elretra.Service.Contracts;

namespace Elretra.Download.Contracts
{
    /// <summary>
    /// Drives the download service; one client at a time is the controller. The controller
    /// operations are named apart from the PCmover control ones, since the unified contract
    /// inherits both.
    /// </summary>
    [ServiceContract(Namespace = "http://elretra.com/services/downloadcontracts/v2.0041", CallbackContract = typeof(IDownloadControlCallback), SessionMode = SessionMode.Required)]
    public interface IDownloadControl : IDownloadMonitor
    {
        [OperationContract(Name = "DownloadBecomeController")]
        bool BecomeController(CallbackState controlCallbackState);

        [OperationContract(Name = "DownloadStopBeingController")]
        void StopBeingController();

        [OperationContract(Name = "DownloadConfigureControlCallbacks")]
        void ConfigureControlCallbacks(CallbackState controlCallbackState);

        [OperationContract]
        ObservableCollection<DownloadPackage> GetDownloadPackages();

        [OperationContract]
        void CancelPackage(string Id);

        [OperationContract]
        void ProcessAll();

        [OperationContract]
        void SetDataFile(string DataFile);

        /// <summary>
        /// Adds, or with Remove deletes, a RunOnce value, so that work goes on after a package reboots.
        /// </summary>
        [OperationContract]
        void UpdateRunKey(string ValueName, string Value, bool Remove);

        [OperationContract]
        void PerformPendingReboot();
    }
}
