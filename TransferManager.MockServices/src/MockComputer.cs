/*
 * Models one physical machine that hosts a loader and, on request, a mock PCmover service.
 * CreateMockPcmoverService builds the service and three endpoints (query, monitor and control),
 * each bound to this machine's NetName over NetTcpBinding. It registers their addresses with the
 * shared MockPcmoverWcf. RemoveMockPcmoverService unregisters the same addresses and disposes the
 * service, so the two calls are meant to be paired.
 */
using Elretra.Pcmover.Contracts;
using Elretra.PcmoverService.Infrastructure;
using Elretra.Tools.Helpers;
using Elretra.Tools.Helpers.Wcf;
using System.ServiceModel;
using TransferManager.Infrastructure;

namespace TransferManager.MockServices
{
    /// <summary>
    /// This class represents a physical machine and is created to support multiple PcmoverService instances and multiple PcmoverLoader instances on a the same physical machine.
    /// </summary>
    public class MockComputer
    {
        /// <summary>
        /// The endpoints are kept so that removal can unregister exactly the addresses that were
        /// registered.
        /// </summary>
        private PcmoverQueryEndpoint _queryEndpoint;
        private PcmoverMonitorEndpoint _monitorEndpoint;
        private PcmoverControlEndpoint _controlEndpoint;



        public MachineData ThisMachine { get; }
        internal MockPcmoverWcf PcmoverWcf { get; }
        public LlTraceSource Ts { get; }
        public MockPcmoverLoader Loader { get; }
        public MockPcmoverService PcmoverService { get; private set; }



        public MockComputer(MachineData thisMachine, MockPcmoverWcf pcmoverWcf)
        {
            ThisMachine = thisMachine;
            PcmoverWcf = pcmoverWcf;
            // The computer shares its trace source with the WCF object it belongs to.
            Ts = PcmoverWcf.Ts;
            Loader = new MockPcmoverLoader(this);
        }


        public void CreateMockPcmoverService()
        {
            // The null check makes repeat calls do nothing, which keeps at most one service per
            // computer.
            if (PcmoverService == null)
            {
                PcmoverService = new MockPcmoverService(this);

                _queryEndpoint = new PcmoverQueryEndpoint();
                ConfigureEndpoint(_queryEndpoint);

                _monitorEndpoint = new PcmoverMonitorEndpoint();
                ConfigureEndpoint(_monitorEndpoint);

                _controlEndpoint = new PcmoverControlEndpoint();
                ConfigureEndpoint(_controlEndpoint);

                PcmoverWcf.AddEndpoint(PcmoverEndpointType.PcmoverQuery, _queryEndpoint.EndpointAddress);
                PcmoverWcf.AddEndpoint(PcmoverEndpointType.PcmoverMonitor, _monitorEndpoint.EndpointAddress);
                PcmoverWcf.AddEndpoint(PcmoverEndpointType.PcmoverControl, _controlEndpoint.EndpointAddress);
            }
        }

        internal void ConfigureEndpoint(LlEndpoint ep)
        {
            ep.Host = ThisMachine.NetName;
            // Every endpoint gets this machine's NetName as host and a binding built from
            // NetTcpBinding.
            ep.Binding = ep.CreateBindingFromType(typeof(NetTcpBinding));
        }


        public void RemoveMockPcmoverService()
        {
            // Removal works from a local copy and ends by setting PcmoverService to null. Later
            // removals then do nothing, and CreateMockPcmoverService can build a fresh service.
            var mockPcmoverService = PcmoverService;
            if (mockPcmoverService != null)
            {
                PcmoverWcf.RemoveEndpoint(_queryEndpoint.EndpointAddress);
                PcmoverWcf.RemoveEndpoint(_monitorEndpoint.EndpointAddress);
                PcmoverWcf.RemoveEndpoint(_controlEndpoint.EndpointAddress);
                mockPcmoverService.Dispose();
                PcmoverService = null;
            }
        }
    }
}
