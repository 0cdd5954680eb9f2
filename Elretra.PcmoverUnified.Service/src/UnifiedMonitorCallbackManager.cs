/*
 * Tracks monitor callbacks for the unified service and reports the highest callback state that any
 * registered client currently holds.
 */
using Elretra.Pcmover.Contracts;
using Elretra.Tools.Helpers;
using Elretra.Service.Infrastructure;
using Elretra.Service.Contracts;
using Elretra.PcmoverUnified.Contracts;

namespace Elretra.PcmoverUnified.Service
{
    public class UnifiedMonitorCallbackManager : MonitorCallbackManager<IPcmoverUnifiedCallback>
    {
        /// <summary>
        /// Control ranks above MonitorControl, which ranks above Monitor: the scan returns Control
        /// at the first client holding it, otherwise MonitorControl if any client has it, otherwise
        /// Monitor, which is also the result when no clients are registered.
        /// </summary>
        public CallbackState RequiredState
        {
            get
            {
                CallbackState reqState = CallbackState.Monitor;

                // Locking MonitorCallbacks keeps the collection from changing while it is
                // enumerated.
                lock (MonitorCallbacks)
                {
                    foreach (MonitorCallback<IPcmoverUnifiedCallback> cb in MonitorCallbacks)
                    {
                        if (cb.State == CallbackState.Control)
                            return CallbackState.Control;

                        if (cb.State == CallbackState.MonitorControl)
                            reqState = CallbackState.MonitorControl;
                    }
                }
                return reqState;
            }
        }


        public UnifiedMonitorCallbackManager(LlTraceSource ts)
            : base(ts)
        {
        }
    }
}
