/*
 * Keeps a live list of discovered service endpoints and lets the UI open typed connections to
 * them. UDP and direct announcement listeners feed OnEndpointFound and OnEndpointLost. A
 * background loop repeats FindAsync. Each found endpoint passes a host filter built from the
 * onlyHosts and ignoreHosts settings plus runtime allow and remove requests. It is then added to
 * or refreshed in the list, with EndpointFound, EndpointRefreshed or EndpointLost published
 * through the event aggregator. Per-endpoint miss counters, raised at each discovery start and
 * cleared when an endpoint is seen again, drop endpoints that stay silent for too many passes.
 */
using Elretra.Discovery.Infrastructure;
using Elretra.Download.Contracts;
using Elretra.Pcmover.Contracts;
using Elretra.PcmoverUnified.Contracts;
using Elretra.Tools.Helpers;
using Elretra.Tools.Helpers.Wcf.AzureRelay;
using PCmover.Infrastructure;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Discovery;
using System.Threading;
using System.Threading.Tasks;
using TransferManager.Infrastructure;
using static TransferManager.Infrastructure.DiscoveryEvents;

namespace TransferManager.Services
{
    public class PcmoverWcf : RelayAnnouncementCustomer, IPcmoverWcf, IConnectToPcmoverService
    {
        /// <summary>
        /// Signaled by StopDiscovery; as WaitAny index 0 it is the only thing that ends the
        /// discovery loop.
        /// </summary>
        private readonly ManualResetEvent _exitDiscoveryEvent = new ManualResetEvent(false);
        /// <summary>
        /// Auto-reset, so each RefreshDiscovery call wakes the loop for exactly one extra pass.
        /// </summary>
        private readonly AutoResetEvent _refreshDiscoveryEvent = new AutoResetEvent(false);
        private readonly Thread _discoveryThread;
        /// <summary>
        /// Guards _endpoints; the host sets are guarded separately by locking _filteredHosts.
        /// </summary>
        private readonly object _endpointLock = new object();
        private readonly IEventAggregator _eventAggregator;
        private readonly List<PcmoverEndpointAddress> _endpoints = new List<PcmoverEndpointAddress>();
        private bool _useOnlyTheseHosts;
        private HashSet<string> _onlyTheseHosts = new HashSet<string>();
        private HashSet<string> _ignoreTheseHosts = new HashSet<string>();
        /// <summary>
        /// Upper-case names already rejected and logged, so each rejected host is traced only once
        /// until it is allowed again.
        /// </summary>
        private HashSet<string> _filteredHosts = new HashSet<string>();

        public PcmoverWcf(IEventAggregator eventAggregator, LlTraceSource ts) : base(ts)
        {
            _eventAggregator = eventAggregator;
            _eventAggregator.GetEvent<RemoveComputerRequest>().Subscribe(OnRemoveComputerRequest);
            Ts.TraceInformation("Load contracts namespace = http://contracts.example/services/pcmoverloadercontracts/v2.0041");
            Ts.TraceInformation("PCmover contracts namespace = http://contracts.example/services/contracts/v2.0041");
            Ts.TraceInformation("Download Manager contracts namespace = http://contracts.example/services/downloadcontracts/v2.0041");
            Ts.TraceInformation("PCmover Unified contracts namespace = http://contracts.example/services/unifiedcontracts/v2.0041");
            // The host filters must be loaded before the listeners and discovery thread start,
            // because ProcessConfig fills the sets without taking the lock.
            ProcessConfig();

            StartUdp();
            // Starts direct discovery with a default configuration plus a local announcement
            // service on this machine's host name.
            StartDirect(new DiscoveryServiceConfig(),
                        new DiscoveryServiceConfig("localAnnouncementService",
                                                         DiscoveryConstants.DiscoveryServiceScheme,
                                                         29721, NetworkHelper.LocalHostName,
                                                         "TransferManager/none/none/Announcement", null));
            _discoveryThread = new Thread(DiscoveryThread);
            _discoveryThread.Start();


        }
        /// <summary>
        /// Both settings are comma-separated and upper-cased, and empty items are dropped. For
        /// example, onlyHosts "pc1,,Pc2" gives {PC1, PC2} and turns the whitelist on, while an
        /// empty setting leaves it off.
        /// </summary>
        private void ProcessConfig()
        {
            foreach (var name in ConfigHelper.GetStringSetting("onlyHosts", "").ToUpper().Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                _onlyTheseHosts.Add(name);
                _useOnlyTheseHosts = true;
            }
            foreach (var name in ConfigHelper.GetStringSetting("ignoreHosts", "").ToUpper().Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                _ignoreTheseHosts.Add(name);
            }
        }
        /// <summary>
        /// A host passes if the whitelist is off or contains it, and it is not in the ignore set.
        /// The comparison is case-insensitive through upper-casing. With onlyHosts {PC1} and
        /// ignoreHosts {PC1}, "pc1" is still rejected, because the ignore set wins.
        /// </summary>
        private bool IsHostOk(string hostName)
        {
            string upperHostName = hostName.ToUpper();
            bool ok = true;
            lock (_filteredHosts)
            {
                if (_useOnlyTheseHosts)
                {
                    ok = _onlyTheseHosts.Contains(upperHostName);
                }

                if (ok)
                {
                    ok = !_ignoreTheseHosts.Contains(upperHostName);
                }

                if (!ok && _filteredHosts.Add(upperHostName))
                {
                    Ts.TraceCaller(TraceEventType.Verbose, "Ignoring host " + hostName);
                }
            }

            return ok;
        }
        /// <summary>
        /// Undoes filtering for a host: it joins the whitelist if one is active, leaves the ignore
        /// set, and will be logged again if later rejected. Endpoints already dropped reappear only
        /// when discovery reports them again.
        /// </summary>
        public void AllowHost(string hostName)
        {
            Ts.TraceCaller(TraceEventType.Verbose, hostName);
            string upperHostName = hostName.ToUpper();
            lock (_filteredHosts)
            {
                if (_useOnlyTheseHosts)
                {
                    _onlyTheseHosts.Add(upperHostName);
                }
                _ignoreTheseHosts.Remove(upperHostName);
                _filteredHosts.Remove(upperHostName);
            }
        }
        /// <summary>
        /// Adding the host to the ignore set first keeps the next discovery pass from adding it
        /// back; its current endpoints are then removed and EndpointLost is published for each.
        /// </summary>
        private void OnRemoveComputerRequest(string hostName)
        {
            Ts.TraceCaller(TraceEventType.Verbose, hostName);
            string upperHostName = hostName.ToUpper();
            lock (_filteredHosts)
            {
                _ignoreTheseHosts.Add(upperHostName);
                _filteredHosts.Remove(upperHostName);
            }
            RemoveHostEndpoints(hostName);
        }
        #region Discovery
        /// <summary>
        /// Runs FindAsync, then waits up to DiscoveryRetryTime. A refresh signal (index 1) or a
        /// timeout starts another pass; only the exit event (index 0) stops the loop.
        /// </summary>
        private async void DiscoveryThread()
        {
            var waitHandles = new WaitHandle[] { _exitDiscoveryEvent, _refreshDiscoveryEvent }; 
            int result;
            do
            {
                await FindAsync();
                result = WaitHandle.WaitAny(waitHandles, DiscoveryConstants.DiscoveryRetryTime);
            } while (result != 0);
        }

        public void RefreshDiscovery()
        {
            _refreshDiscoveryEvent.Set();
        }

        public void StopDiscovery()
        {
            _exitDiscoveryEvent.Set();
        }
        /// <summary>
        /// Every known endpoint counts as missed until this pass sees it again, because
        /// AddEndpointData resets the count to zero.
        /// </summary>
        protected override void OnDiscoveryBegin()
        {
            lock (_endpointLock)
            {
                foreach (var endpoint in _endpoints)
                {
                    endpoint.MissedDiscoveryCount++;
                }
            }
            _eventAggregator.GetEvent<StartDiscovery>().Publish();

            base.OnDiscoveryBegin();
        }

        /// <summary>
        /// Endpoints whose miss count reached DiscoveryMissedLimit are dropped. Those missed fewer
        /// times stay and trigger an immediate extra pass instead of waiting for the retry timer.
        /// For example, with a limit of 3, an endpoint silent for three passes in a row is removed
        /// at the end of the third.
        /// </summary>
        protected override void OnDiscoveryEnd()
        {
            List<PcmoverEndpointAddress> missedOnes;
            lock (_endpointLock)
            {
                // Taken as a snapshot so RemoveEndpointData can take the lock itself for each
                // removal.
                missedOnes = _endpoints.Where(e => e.MissedDiscoveryCount > 0).ToList();
            }

            bool somethingMissed = false;
            foreach (var endpoint in missedOnes)
            {
                if (endpoint.MissedDiscoveryCount < DiscoveryConstants.DiscoveryMissedLimit)
                {
                    somethingMissed = true;
                    continue;
                }

                RemoveEndpointData(endpoint);
            }

            base.OnDiscoveryEnd();
            if (somethingMissed)
            {
                RefreshDiscovery();
            }
        }
        /// <summary>
        /// Metadata-based discovery result; rejected hosts are ignored silently apart from the
        /// one-time trace in IsHostOk.
        /// </summary>
        protected override void OnEndpointFound(EndpointDiscoveryMetadata edm)
        {
            if (!IsHostOk(edm.Address.Uri.Host))
            {
                return;
            }
            AddEndpointData(new PcmoverEndpointAddress(edm));
        }

        /// <summary>
        /// Lost notices skip the host filter, so an endpoint already in the list is removed
        /// whatever the filters say now.
        /// </summary>
        protected override void OnEndpointLost(EndpointDiscoveryMetadata edm)
        {
            RemoveEndpointData(new PcmoverEndpointAddress(edm));
        }

        /// <summary>
        /// Address-only announcement; unlike the metadata overload, it also requires the parsed
        /// address to be valid before the host check.
        /// </summary>
        protected override void OnEndpointFound(EndpointAddress address)
        {
            PcmoverEndpointAddress endpoint = new PcmoverEndpointAddress(address);
            if (endpoint.IsValid && IsHostOk(endpoint.HostName))
            {
                AddEndpointData(endpoint);
            }
        }
        protected override void OnEndpointLost(EndpointAddress address)
        {
            RemoveEndpointData(new PcmoverEndpointAddress(address));
        }
        #endregion
        /// <summary>
        /// Publishes EndpointLost for each endpoint passed in; the callers pass a snapshot taken
        /// under an earlier lock.
        /// </summary>
        private void RemoveEndpoints(IEnumerable<PcmoverEndpointAddress> endpoints)
        {
            lock (_endpointLock)
            {
                foreach (var endpoint in endpoints)
                {
                    Ts.TraceCaller("Removing endpoint " + endpoint.DisplayName);
                    _endpoints.Remove(endpoint);
                    _eventAggregator.GetEvent<EndpointLost>()?.Publish(endpoint);
                }
            }
        }

        public void RemoveHostEndpoints(string hostName)
        {
            if (hostName == null)
            {
                return;
            }
            List<PcmoverEndpointAddress> badOnes;
            lock (_endpointLock)
            {
                // Matches the host name without regard to case, under the current culture.
                badOnes = _endpoints.Where(e => string.Compare(e.HostName, hostName, StringComparison.CurrentCultureIgnoreCase) == 0).ToList();
            }
            RemoveEndpoints(badOnes);
        }


        public void RemoveEndpoint(EndpointAddress endpointAddress)
        {
            if (endpointAddress == null)
            {
                return;
            }
            List<PcmoverEndpointAddress> badOnes;
            lock (_endpointLock)
            {
                badOnes = _endpoints.Where(e => e.Address == endpointAddress).ToList();
            }
            RemoveEndpoints(badOnes);
        }

        /// <summary>
        /// Returns a copy, so callers can enumerate it without holding the lock while discovery
        /// changes the list.
        /// </summary>
        public IEnumerable<PcmoverEndpointAddress> GetKnownEndpoints()
        {
            lock (_endpointLock)
            {
                return _endpoints.ToList();
            }
        }

        /// <summary>
        /// Invalid and named-pipe addresses are never stored by AddEndpointData, so they are
        /// ignored here too. Matching is by URI, so a lost notice built from different metadata for
        /// the same URI still removes the stored entry.
        /// </summary>
        public void RemoveEndpointData(PcmoverEndpointAddress pcmAddress)
        {
            if (!pcmAddress.IsValid || pcmAddress.Address.Uri.Scheme == Uri.UriSchemeNetPipe)
            {
                return;
            }

            lock (_endpointLock)
            {
                var endpoint = _endpoints.Find(e => e.Address.Uri == pcmAddress.Address.Uri);
                if (endpoint != null)
                {
                    _endpoints.Remove(endpoint);
                    Ts.TraceCaller(pcmAddress.DisplayName);
                    _eventAggregator.GetEvent<EndpointLost>().Publish(endpoint);
                }
            }
        }

        /// <summary>
        /// The URI is the identity key, so a second report of a known URI only refreshes its
        /// discovery time and clears its miss count. EndpointFound is raised once per URI, and
        /// EndpointRefreshed on each later sighting.
        /// </summary>
        public void AddEndpointData(PcmoverEndpointAddress pcmAddress)
        {
            if (!pcmAddress.IsValid || pcmAddress.Address.Uri.Scheme == Uri.UriSchemeNetPipe)
            {
                return;
            }

            lock (_endpointLock)
            {
                var endpoint = _endpoints.Find(e => e.Address.Uri == pcmAddress.Address.Uri);
                if(endpoint == null)
                {
                    _endpoints.Add(pcmAddress);
                    Ts.TraceCaller(pcmAddress.DisplayName);
                    _eventAggregator.GetEvent<EndpointFound>().Publish(pcmAddress);
                }
                else
                {
                    endpoint.DiscoveryTime = DateTime.Now;
                    endpoint.MissedDiscoveryCount = 0;
                    _eventAggregator.GetEvent<EndpointRefreshed>().Publish(pcmAddress);
                }
            }
        }

        /// <summary>
        /// Each ConnectTo…Async method builds its connection on a worker thread, because the
        /// connection constructors open the channel synchronously. Each returns null rather than a
        /// connection that failed to open.
        /// </summary>
        public async Task<IPcmoverLoaderConnection> ConnectToLoaderServiceAsync(EndpointAddress endpointAddress)
        {
            return await Task.Run(() =>
            {
                var connection = new PcmoverLoaderServiceConnection(endpointAddress, Ts);
                if (!connection.IsOpen)
                {
                    return null;
                }
                return connection;
            });
        }

        public async Task<IPcmoverLoaderConnection> ConnectToLoaderUiAsync(EndpointAddress endpointAddress)
        {
            return await Task.Run(() =>
            {
                var connection = new PcmoverLoaderUiConnection(endpointAddress, Ts);
                if (!connection.IsOpen)
                {
                    return null;
                }
                return connection;
            });
        }

        public async Task<IPcmoverQueryConnection> ConnectToPcmoverQueryAsync(EndpointAddress endpointAddress)
        {
            return await Task.Run(() =>
            {
                var connection = new PcmoverQueryConnection(endpointAddress, Ts);
                if (!connection.IsOpen)
                {
                    return null;
                }
                return connection;
            });
        }

        public async Task<IPcmoverMonitorConnection> ConnectToPcmoverMonitorAsync(EndpointAddress endpointAddress, IPcmoverMonitorCallback callback)
        {
            return await Task.Run(() =>
            {
                var connection = new PcmoverMonitorConnection(endpointAddress, callback, Ts);
                if (!connection.IsOpen)
                {
                    return null;
                }
                return connection;
            });
        }

        public async Task<IPcmoverControlConnection> ConnectToPcmoverControlAsync(EndpointAddress endpointAddress, IPcmoverControlCallback callback)
        {
            return await Task.Run(() =>
            {
                var connection = new PcmoverControlConnection(endpointAddress, callback, Ts);
                if (!connection.IsOpen)
                {
                    return null;
                }
                return connection;
            });
        }

        /// <summary> The control interface of a new control connection, for the wizard; null when it did not open. </summary>
        public IPcmoverControl ConnectToControl(EndpointAddress endpointAddress, IPcmoverControlCallback callback)
        {
            // Builds and opens the connection on the caller's thread, unlike the async variants.
            var connection = new PcmoverControlConnection(endpointAddress, callback, Ts);
            return connection.IsOpen ? connection.ControlInterface : null;
        }

        public async Task<IDownloadMonitorConnection> ConnectToDownloadMonitorAsync(EndpointAddress endpointAddress, IDownloadMonitorCallback callback)
        {
            return await Task.Run(() =>
            {
                var connection = new DownloadMonitorConnection(endpointAddress, callback, Ts);
                if (!connection.IsOpen)
                {
                    return null;
                }
                return connection;
            });
        }
        /// <summary>
        /// PcmoverUnifiedConnection reports failure through IsOpen instead of throwing, so a relay
        /// or channel error surfaces here as a null result.
        /// </summary>
        public async Task<IPcmoverUnifiedConnection> ConnectToUnifiedAsync(EndpointAddress endpointAddress, IPcmoverUnifiedCallback callback)
        {
            return await Task.Run(() =>
            {
                var connection = new PcmoverUnifiedConnection(endpointAddress, callback, Ts);
                if (!connection.IsOpen)
                {
                    return null;
                }
                return connection;
            });
        }
    }
}
