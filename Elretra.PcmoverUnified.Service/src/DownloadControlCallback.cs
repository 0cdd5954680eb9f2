/*
 * Forwards download-control notifications from the download service's WCF duplex callback to the
 * control callbacks held by the UnifiedManager's download callback manager. Each interface method
 * wraps its arguments in a lambda and passes it to CallControlCallback, which chooses the
 * receiving clients.
 */
using System.Collections.Generic;
using System.ServiceModel;

using Elretra.Download.Contracts;
using Elretra.PcmoverUnified.Contracts;

namespace Elretra.PcmoverUnified.Service
{
    /// <summary>
    /// With ConcurrencyMode.Multiple and no synchronization context, callbacks can run at the same
    /// time on different threads, so calls into _dccm can overlap.
    /// </summary>
    [CallbackBehavior(IncludeExceptionDetailInFaults = true, UseSynchronizationContext = false, ValidateMustUnderstand = true, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class DownloadControlCallback : DownloadMonitorCallback, IDownloadControlCallback
    {
        UnifiedControlCallbackManager _dccm;
        public DownloadControlCallback(UnifiedManager um) : base(um)
        {
            // The manager is read once here, so a later change to um.DownloadCcm does not reach
            // this instance.
            _dccm = um.DownloadCcm;
        }

        #region Implementation of IDownloadControlCallback

        void IDownloadControlCallback.DisplayDownloadError(IEnumerable<string> FailedPackages)
        {
            // The lambda captures FailedPackages as given and passes it on to each invoked
            // callback.
            _dccm.CallControlCallback(cb => cb.DisplayDownloadError(FailedPackages));
        }

        void IDownloadControlCallback.DownloadCompleted(bool restart)
        {
            _dccm.CallControlCallback(cb => cb.DownloadCompleted(restart));
        }

        void IDownloadControlCallback.PackageUpdated(Download.Contracts.DownloadPackage package)
        {
            _dccm.CallControlCallback(cb => cb.PackageUpdated(package));
        }

        void IDownloadControlCallback.TimeToReboot()
        {
            _dccm.CallControlCallback(cb => cb.TimeToReboot());
        }

        #endregion Implementation of IDownloadControlCallback
    }
}
