/*
 * Receives download status notifications as a WCF callback and relays each one to the clients held
 * by the download monitor callback manager taken from the UnifiedManager. The attribute lets WCF
 * run these callbacks concurrently on any thread, not through a synchronization context.
 */
using System.ServiceModel;

using Elretra.Tools.Helpers;
using Elretra.Tools.Helpers.Wcf;
using Elretra.Download.Contracts;
using Elretra.Pcmover.Contracts;
using Elretra.Service.Infrastructure;
using Elretra.PcmoverUnified.Contracts;

namespace Elretra.PcmoverUnified.Service
{
    [CallbackBehavior(IncludeExceptionDetailInFaults = true, UseSynchronizationContext = false,
                      ValidateMustUnderstand = true, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class DownloadMonitorCallback : IDownloadMonitorCallback
    {
        private UnifiedMonitorCallbackManager _dmcm;

        public DownloadMonitorCallback(UnifiedManager um)
        {
            // The manager is read once here and kept for the lifetime of this callback object.
            _dmcm = um.DownloadMcm;
        }

        #region IDownloadMonitorCallback Members

        void IDownloadMonitorCallback.DownloadStatusChanged(DownloadStatusInfo statusInfo)
        {
            // Passes false as the second argument to Call, as every monitor event does except
            // activity progress.
            _dmcm.Call(cb => cb.DownloadStatusChanged(statusInfo), false);
        }

        #endregion
    }
}
