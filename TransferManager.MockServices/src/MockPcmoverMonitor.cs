/*
 * Extends the mock query connection with monitor callbacks. ConfigureMonitorCallbacks passes the
 * callback supplied at construction, together with this instance's session id, to the parent
 * service's MonitorCallbackManager. MonitorInterface returns this connection only while it is
 * open, and Dispose, also called from the finalizer, closes it through the base class.
 */
using System;
using System.ServiceModel;
using Elretra.Pcmover.Contracts;
using TransferManager.Infrastructure;

namespace TransferManager.MockServices
{
    public class MockPcmoverMonitor : MockPcmoverQuery, IPcmoverMonitor, IPcmoverMonitorConnection
    {
        // The session id for the monitoring contract. It must be unique per pair of PCmover instances connected to one another
        protected string _sessionId = Guid.NewGuid().ToString();

        private readonly IPcmoverMonitorCallback _monitorCallback;

        public MockPcmoverMonitor(MockPcmoverService pcmoverService, IPcmoverMonitorCallback monitorCallback, EndpointAddress endpointAddress)
            : base(pcmoverService, endpointAddress)
        {
            _monitorCallback = monitorCallback;
        }

        ~MockPcmoverMonitor()
        {
            // Dispose here only marks the connection closed.
            Dispose();
        }

        public IPcmoverMonitor MonitorInterface
        {
            get
            {
                if (IsOpen)
                {
                    return this;
                }

                return null;
            }
        }

        public void ConfigureMonitorCallbacks(Elretra.Service.Contracts.CallbackState monitorCallbackState)
        {
            Service.MonitorCallbackManager.Configure(monitorCallbackState, _sessionId, _monitorCallback);
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
