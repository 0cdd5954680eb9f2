/*
 * Receives monitor notifications as a WCF callback and relays each one to the clients held by the
 * monitor callback manager taken from the UnifiedManager. Each handler wraps the matching
 * IPcmoverUnifiedCallback call in a lambda and passes it to Call. PcmoverControlCallback derives
 * from this class, so its instances use these handlers as well.
 */
using System.ServiceModel;

using Elretra.Tools.Helpers;
using Elretra.Tools.Helpers.Wcf;
using Elretra.Pcmover.Contracts;
using Elretra.Service.Infrastructure;
using Elretra.PcmoverUnified.Contracts;

namespace Elretra.PcmoverUnified.Service
{
    [CallbackBehavior(IncludeExceptionDetailInFaults = true, UseSynchronizationContext = false,
                      ValidateMustUnderstand = true, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class PcmoverMonitorCallback : IPcmoverMonitorCallback
    {
        /// <summary>
        /// Set once in the constructor from PcmoverMcm and private, so subclasses reach it only
        /// through the handlers below.
        /// </summary>
        private UnifiedMonitorCallbackManager _pmcm;

        public PcmoverMonitorCallback(UnifiedManager um)
        {
            _pmcm = um.PcmoverMcm;
        }


        #region IPcmoverMonitorCallback Members

        void IPcmoverMonitorCallback.ActivityChanged(ActivityInfo activityInfo, MonitorChangeType change)
        {
            _pmcm.Call(cb => cb.ActivityChanged(activityInfo, change), false);
        }

        void IPcmoverMonitorCallback.ActivityProgress(ActivityInfo activityInfo, ProgressInfo progressInfo)
        {
            // Activity progress is the only event in this class passed to Call with true; every
            // other handler passes false.
            _pmcm.Call(cb => cb.ActivityProgress(activityInfo, progressInfo), true);
        }

        void IPcmoverMonitorCallback.MachineChanged(MachineData machineData, MonitorChangeType change)
        {
            _pmcm.Call(cb => cb.MachineChanged(machineData, change), false);
        }

        void IPcmoverMonitorCallback.PcmoverStatusChanged(PcmoverStatusInfo statusInfo)
        {
            _pmcm.Call(cb => cb.PcmoverStatusChanged(statusInfo), false);
        }

        /// <summary>
        /// Key and value are relayed as plain strings, with no checks on either.
        /// </summary>
        void IPcmoverMonitorCallback.PublicPropertyChanged(string key, string value)
        {
            _pmcm.Call(cb => cb.PublicPropertyChanged(key, value), false);
        }

        void IPcmoverMonitorCallback.TaskChanged(PcmTaskData taskData, MonitorChangeType change)
        {
            _pmcm.Call(cb => cb.TaskChanged(taskData, change), false);
        }

        void IPcmoverMonitorCallback.TransferMethodChanged(TransferMethodData transferMethodData, MonitorChangeType change)
        {
            _pmcm.Call(cb => cb.TransferMethodChanged(transferMethodData, change), false);
        }

        #endregion
    }
}
