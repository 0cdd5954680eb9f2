/*
 * Simulates the connection layer over a fixed set of in-memory computers. The endpoint list is
 * rebuilt from each computer's loader address, guarded by one lock, and every addition, refresh or
 * removal is published as a discovery event when an event aggregator is present. Each connect call
 * matches the endpoint's host to a computer and wraps that computer's service in a simulated
 * query, monitor, control or loader connection, returning null when nothing matches. The discovery
 * control methods do nothing.
 */
using Elretra.Pcmover.Contracts;
using Elretra.Tools.Helpers;
using PCmover.Infrastructure;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using TransferManager.Infrastructure;

namespace TransferManager.MockServices
{
    public class MockPcmoverWcf : IPcmoverWcf, IConnectToPcmoverService
    {
        private static MockPcmoverWcf _singleton;
        /// <summary>
        /// Returns one shared instance built with the parameterless constructor. That instance has
        /// no aggregator, configuration or trace source, and no computers.
        /// </summary>
        public static MockPcmoverWcf Create()
        {
            if (_singleton == null)
            {
                _singleton = new MockPcmoverWcf();
            }
            return _singleton;
        }

        private IEventAggregator _eventAggregator;
        internal ITransferManagerConfiguration Config { get; }
        public LlTraceSource Ts { get; }

        public List<MockComputer> Computers { get; } = new List<MockComputer>();

        private object _endpointLock = new object();
        private List<PcmoverEndpointAddress> _endpoints = new List<PcmoverEndpointAddress>();

        /// <summary>
        /// With no computers yet, the refresh leaves the endpoint list empty and publishes nothing.
        /// </summary>
        public MockPcmoverWcf()
        {
            RefreshEndpoints();
        }
        public MockPcmoverWcf(IEventAggregator eventAggregator, ITransferManagerConfiguration config, LlTraceSource ts)
        {
            _eventAggregator = eventAggregator;
            Config = config;
            Ts = ts;

            // The computers must exist first, because the endpoint list is built from their
            // loaders.
            CreateMockComputers();
            RefreshEndpoints();
        }

        private void CreateMockComputers()
        {
            // The first computer is dated now, while the second takes its age from
            // MachineAge.GetMyCreationTime.
            Computers.Add(new MockComputer(new MachineData()
            {
                NetName = "DELL1266",
                WindowsVersion = new WindowsVersionData()
                {
                    Version = new Version("10.0.16553"),
                    Is64Bit = true,
                    VersionString = "Windows 10 Mock",
                },
                FriendlyName = "Brand new computer",
                Age = DateTime.Now
            }, this));
            Computers.Add(new MockComputer(new MachineData()
            {
                NetName = "IBM370",
                WindowsVersion = new WindowsVersionData()
                {
                    Version = new Version("8.1"),
                    Is64Bit = true,
                    VersionString = "Windows 8.1",
                },
                FriendlyName = "Decrepit old computer",
                Age = MachineAge.GetMyCreationTime()
            }, this));
        }

        /// <summary>
        /// Returns a copy made under the lock, so callers can enumerate it while the list changes.
        /// </summary>
        public System.Collections.Generic.IEnumerable<PcmoverEndpointAddress> GetKnownEndpoints()
        {
            lock (_endpointLock)
            {
                return _endpoints.ToList();
            }
        }
        /// <summary>
        /// EndpointLost is published for each given endpoint, whether or not Remove found it.
        /// Publishing happens while the lock is held.
        /// </summary>
        private void RemoveEndpoints(IEnumerable<PcmoverEndpointAddress> endpoints)
        {
            lock (_endpointLock)
            {
                foreach (var endpoint in endpoints)
                {
                    _endpoints.Remove(endpoint);
                    _eventAggregator?.GetEvent<DiscoveryEvents.EndpointLost>()?.Publish(endpoint);
                }
            }
        }

        /// <summary>
        /// Matching happens under the lock, then RemoveEndpoints takes the lock again. Host names
        /// compare ignoring case, so a given host of any case removes the same entries.
        /// </summary>
        public void RemoveHostEndpoints(string hostName)
        {
            if (hostName == null)
            {
                return;
            }

            List<PcmoverEndpointAddress> rm;
            lock (_endpointLock)
            {
                rm = _endpoints.Where(e => string.Compare(e.HostName, hostName, true) == 0).ToList();
            }
            RemoveEndpoints(rm);
        }
        public void RemoveEndpoint(EndpointAddress endpointAddress)
        {
            if (endpointAddress == null)
            {
                return;
            }

            List<PcmoverEndpointAddress> rm;
            lock (_endpointLock)
            {
                // Compared with the EndpointAddress equality operator against each stored address.
                rm = _endpoints.Where(e => e.Address == endpointAddress).ToList();
            }
            RemoveEndpoints(rm);
        }
        /// <summary>
        /// Clearing publishes no EndpointLost, and re-added endpoints are announced as found.
        /// AddEndpointData takes the same lock on this thread, which the reentrant monitor lock
        /// allows.
        /// </summary>
        public void RefreshEndpoints()
        {
            lock (_endpointLock)
            {
                _endpoints.Clear();

                foreach (var computer in Computers)
                {
                    // A computer without a loader yields a null address, which AddEndpoint skips.
                    AddEndpoint(PcmoverEndpointType.LoaderUi, computer.Loader?.LoaderEndpointAddress);
                }
            }
        }

        public void AddEndpoint(PcmoverEndpointType type, EndpointAddress endpointAddress)
        {
            if (endpointAddress != null)
            {
                AddEndpointData(new PcmoverEndpointAddress(type, endpointAddress, false));
            }
        }

        public void RemoveEndpointData(PcmoverEndpointAddress pcmAddress)
        {
            // Only valid net.tcp addresses are removed. The first entry with the same Uri is
            // removed and announced.
            if (pcmAddress.IsValid && pcmAddress.Address.Uri.Scheme == Uri.UriSchemeNetTcp)
            {
                lock (_endpointLock)
                {
                    var ep = _endpoints.Find(e => e.Address.Uri == pcmAddress.Address.Uri);
                    if (ep != null)
                    {
                        _endpoints.Remove(ep);
                        _eventAggregator?.GetEvent<DiscoveryEvents.EndpointLost>()?.Publish(ep);
                    }
                }
            }
        }

        public void AddEndpointData(PcmoverEndpointAddress pcmAddress)
        {
            // Any valid address that is not net.pipe is accepted. Adding the same Uri twice gives
            // EndpointFound and then EndpointRefreshed. The list keeps the first object with its
            // time updated, while the event carries the new one.
            if (pcmAddress.IsValid && pcmAddress.Address.Uri.Scheme != Uri.UriSchemeNetPipe)
            {
                lock (_endpointLock)
                {
                    var ep = _endpoints.Find(e => e.Address.Uri == pcmAddress.Address.Uri);
                    if (ep == null)
                    {
                        _endpoints.Add(pcmAddress);
                        _eventAggregator?.GetEvent<DiscoveryEvents.EndpointFound>().Publish(pcmAddress);
                    }
                    else
                    {
                        ep.DiscoveryTime = DateTime.Now;
                        _eventAggregator?.GetEvent<DiscoveryEvents.EndpointRefreshed>().Publish(pcmAddress);
                    }
                }
            }
        }

        /// <summary>
        /// The simulation has a fixed endpoint list, so the discovery controls have nothing to do.
        /// </summary>
        public void StopDiscovery()
        {
        }

        public void RefreshDiscovery()
        {
        }

        public void AllowHost(string hostName)
        {
        }

        /// <summary>
        /// Only the host is compared, ignoring case; ports and paths are ignored, and the first
        /// matching computer wins.
        /// </summary>
        private MockComputer FindComputer(EndpointAddress endpointAddress)
        {
            return Computers.FirstOrDefault(c => string.Compare(c.Loader.LoaderEndpointAddress.Uri.Host, endpointAddress.Uri.Host, true) == 0);
        }

        /// <summary>
        /// Completes at once and yields null when no computer matches or the matched computer has
        /// no service.
        /// </summary>
        public Task<IPcmoverQueryConnection> ConnectToPcmoverQueryAsync(EndpointAddress endpointAddress)
        {
            var computer = FindComputer(endpointAddress);
            IPcmoverQueryConnection q = null;
            if (computer?.PcmoverService != null)
            {
                q = new MockPcmoverQuery(computer.PcmoverService, endpointAddress);
            }
            return Task.FromResult(q);
        }
        public Task<IPcmoverMonitorConnection> ConnectToPcmoverMonitorAsync(EndpointAddress endpointAddress, IPcmoverMonitorCallback callback)
        {
            var computer = FindComputer(endpointAddress);
            IPcmoverMonitorConnection m = null;
            if (computer?.PcmoverService != null)
            {
                m = new MockPcmoverMonitor(computer.PcmoverService, callback, endpointAddress);
            }
            return Task.FromResult(m);
        }
        public Task<IPcmoverControlConnection> ConnectToPcmoverControlAsync(EndpointAddress endpointAddress, IPcmoverControlCallback callback)
        {
            var computer = FindComputer(endpointAddress);
            IPcmoverControlConnection c = null;
            if (computer?.PcmoverService != null)
            {
                c = new MockPcmoverControl(computer.PcmoverService, callback, endpointAddress);
            }
            return Task.FromResult(c);
        }
        /// <summary>
        /// Unlike the other connections, a loader connection needs only a matching computer, not
        /// its service.
        /// </summary>
        public Task<IPcmoverLoaderConnection> ConnectToLoaderServiceAsync(EndpointAddress endpointAddress)
        {
            var computer = FindComputer(endpointAddress);
            IPcmoverLoaderConnection l = null;
            if (computer != null)
            {
                l = new MockPcmoverLoaderConnection(computer.Loader);
            }
            return Task.FromResult(l);
        }

        /// <summary>
        /// The simulation serves the UI loader and the service loader through the same connection.
        /// </summary>
        public Task<IPcmoverLoaderConnection> ConnectToLoaderUiAsync(EndpointAddress endpointAddress)
        {
            return ConnectToLoaderServiceAsync(endpointAddress);
        }

        /// <summary>
        /// Synchronous form of ConnectToPcmoverControlAsync, with the same lookup and null result.
        /// </summary>
        public IPcmoverControl ConnectToControl(EndpointAddress endpointAddress, IPcmoverControlCallback callback)
        {
            var computer = FindComputer(endpointAddress);
            IPcmoverControl c = null;
            if (computer?.PcmoverService != null)
            {
                c = new MockPcmoverControl(computer.PcmoverService, callback, endpointAddress);
            }
            return c;
        }

        public Task<IDownloadMonitorConnection> ConnectToDownloadMonitorAsync(EndpointAddress endpointAddress, Elretra.Download.Contracts.IDownloadMonitorCallback callback)
        {
            // The simulation has no download service.
            return Task.FromResult<IDownloadMonitorConnection>(null);
        }

        /// <summary>
        /// As with downloads, no unified connection exists in the simulation.
        /// </summary>
        public Task<IPcmoverUnifiedConnection> ConnectToUnifiedAsync(EndpointAddress endpointAddress, Elretra.PcmoverUnified.Contracts.IPcmoverUnifiedCallback callback)
        {
            return Task.FromResult<IPcmoverUnifiedConnection>(null);
        }
    }
}
