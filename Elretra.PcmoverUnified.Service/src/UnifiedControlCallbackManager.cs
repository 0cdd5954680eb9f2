/*
 * Manages which client controls the unified service: BecomeController hands the calling client's
 * callback channel and security identities to the base ControlCallbackManager.
 */
using System.ServiceModel;

using Elretra.Pcmover.Contracts;
using Elretra.Tools.Helpers;
using Elretra.Service.Infrastructure;
using Elretra.Service.Contracts;
using Elretra.PcmoverUnified.Contracts;

namespace Elretra.PcmoverUnified.Service
{
    public class UnifiedControlCallbackManager : ControlCallbackManager<IPcmoverUnifiedCallback>
    {
        public UnifiedControlCallbackManager(string controllerName, LlTraceSource ts)
        {
            Ts = ts;
            ControllerName = controllerName;
        }

        public bool BecomeController(CallbackState controlCallbackState)
        {
            // Must run inside a WCF operation, since it reads OperationContext.Current; both
            // identities become null when no security context exists, and the result is whatever
            // SetController returns.
            return SetController(OperationContext.Current.GetCallbackChannel<IPcmoverUnifiedCallback>(),
                                 ServiceSecurityContext.Current?.PrimaryIdentity, 
                                 ServiceSecurityContext.Current?.WindowsIdentity, controlCallbackState);
        }
    }
}
