using System;
using System.Collections.Generic;
using System.ServiceModel;
using Elretra.Service.Contracts;

namespace Elretra.Pcmover.Contracts
{
    /// <summary>
    /// The queries, plus the monitor events sent to each session that configures its callbacks.
    /// </summary>
    [ServiceContract(Namespace = "http://elretra.com/services/contracts/v2.0041", CallbackContract = typeof(IPcmoverMonitorCallback), SessionMode = SessionMode.Required)]
    public interface IPcmoverMonitor : IPcmoverQuery
    {
        [OperationContract]
        void ConfigureMonitorCallbacks(CallbackState monitorCallbackState);
    }
}
