/*
 * Builds, for one host, the endpoint addresses of the loader service and UI and of the Pcmover and
 * download query, monitor and control services, each with a NetTcpBinding, and registers or
 * unregisters them on IPcmoverWcf in two groups. One flag per group records whether it is
 * registered. The Add methods push their group on every call and trace only on the first. The
 * Remove methods act only while the flag is set, and Refresh re-pushes the flagged groups. IsValid
 * is set only when the loader service address could be built, and disposal, explicit or by
 * finalizer, unregisters both groups once.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Elretra.PcmoverLoader.Infrastructure;
using Elretra.PcmoverService.Infrastructure;
using Elretra.Tools.Helpers;
using Elretra.Tools.Helpers.Wcf;
using TransferManager.Infrastructure;

namespace TransferManager.Computers.AddedComputers
{
    public class AddedComputerDiscovery : IDisposable
    {
        private readonly IPcmoverWcf _pcmoverWcf;
        private readonly LlTraceSource _ts;
        /// <summary>
        /// True from the first AddLoaderEndpoints until RemoveLoaderEndpoints; Refresh reads it to
        /// decide whether to re-push the loader group.
        /// </summary>
        private bool _loaderEndpointsAdded;
        private PcmoverEndpointAddress _loaderServiceEndpoint;
        private PcmoverEndpointAddress _loaderUiEndpoint;
        private bool _pcmoverEndpointsAdded;
        private List<PcmoverEndpointAddress> _downloadEndpoints;
        private List<PcmoverEndpointAddress> _pcmoverEndpoints;

        /// <summary>
        /// On the early return below, every endpoint field stays null and IsValid stays false.
        /// </summary>
        public AddedComputerDiscovery(string host, IPcmoverWcf pcmoverWcf, LlTraceSource ts)
        {
            Host = host;
            _pcmoverWcf = pcmoverWcf;
            _ts = ts;

            _loaderServiceEndpoint = GetEndpointAddress(PcmoverEndpointType.LoaderService, new PcmoverLoaderServiceEndpoint());
            if (_loaderServiceEndpoint == null)
            {
                // This endpoint contains the host name and the type of binding. Without this computer we cannot operate.
                return;
            }

            _loaderUiEndpoint = GetEndpointAddress(PcmoverEndpointType.LoaderUi, new PcmoverLoaderUiEndpoint());

            _pcmoverEndpoints = new List<PcmoverEndpointAddress>
                                {
                                    GetEndpointAddress(PcmoverEndpointType.PcmoverQuery, new PcmoverQueryEndpoint()),
                                    GetEndpointAddress(PcmoverEndpointType.PcmoverMonitor, new PcmoverMonitorEndpoint()),
                                    GetEndpointAddress(PcmoverEndpointType.PcmoverControl, new PcmoverControlEndpoint())
                                };

            _downloadEndpoints = new List<PcmoverEndpointAddress>
                                 {
                                     GetEndpointAddress(PcmoverEndpointType.DownloadQuery, new DownloadQueryEndpoint()),
                                     GetEndpointAddress(PcmoverEndpointType.DownloadMonitor, new DownloadMonitorEndpoint()),
                                     GetEndpointAddress(PcmoverEndpointType.DownloadControl, new DownloadControlEndpoint())
                                 };

            IsValid = true;
        }

        public string Host { get; }
        public bool IsValid { get; }

        /// <summary>
        /// Sets the host and binding on the supplied endpoint, then reads its EndpointAddress; a
        /// null address gives null, otherwise it is wrapped with the given type.
        /// </summary>
        private PcmoverEndpointAddress GetEndpointAddress(PcmoverEndpointType type, LlEndpoint endpoint)
        {
            endpoint.Host = Host;
            endpoint.Binding = endpoint.CreateBindingFromType(typeof(NetTcpBinding));
            var address = endpoint.EndpointAddress;

            if (address == null)
            {
                return null;
            }

            return new PcmoverEndpointAddress(type, address);
        }

        /// <summary>
        /// Sends both loader addresses on every call, so Refresh and a repeated AddComputer
        /// register them again; only a call made while the group is not marked added is traced.
        /// </summary>
        public void AddLoaderEndpoints()
        {
            if (!_loaderEndpointsAdded)
            {
                _ts.TraceCaller(Host, "AddedComputerDiscovery.AddLoaderEndpoints");
            }

            _loaderEndpointsAdded = true;

            _pcmoverWcf.AddEndpointData(_loaderServiceEndpoint);
            _pcmoverWcf.AddEndpointData(_loaderUiEndpoint);
        }

        public void RemoveLoaderEndpoints()
        {
            if (_loaderEndpointsAdded)
            {
                // The flag is cleared before the calls, and the guard makes a second remove, or a
                // remove before any add, do nothing.
                _loaderEndpointsAdded = false;
                _ts.TraceCaller(Host, "AddedComputerDiscovery.RemoveLoaderEndpoints");

                _pcmoverWcf.RemoveEndpointData(_loaderServiceEndpoint);
                _pcmoverWcf.RemoveEndpointData(_loaderUiEndpoint);
            }
        }

        /// <summary>
        /// The Pcmover and download groups always go up together here and come down together in
        /// RemovePcmoverEndpoints.
        /// </summary>
        public void AddPcmoverEndpoints()
        {
            if (!_pcmoverEndpointsAdded)
            {
                _ts.TraceCaller(Host, "AddedComputerDiscovery.AddPcmoverEndpoints");
            }

            _pcmoverEndpointsAdded = true;

            foreach (var item in _pcmoverEndpoints)
            {
                _pcmoverWcf.AddEndpointData(item);
            }

            foreach (PcmoverEndpointAddress item in _downloadEndpoints)
            {
                _pcmoverWcf.AddEndpointData(item);
            }
        }

        public void RemovePcmoverEndpoints()
        {
            if (_pcmoverEndpointsAdded)
            {
                _pcmoverEndpointsAdded = false;
                _ts.TraceCaller(Host, "AddedComputerDiscovery.RemovePcmoverEndpoints");

                foreach (var item in _pcmoverEndpoints)
                {
                    _pcmoverWcf.RemoveEndpointData(item);
                }

                foreach (PcmoverEndpointAddress item in _downloadEndpoints)
                {
                    _pcmoverWcf.RemoveEndpointData(item);
                }
            }
        }

        /// <summary>
        /// Re-adds only groups still marked added; a group that was removed or never added stays
        /// off.
        /// </summary>
        public void Refresh()
        {
            if (_loaderEndpointsAdded)
            {
                AddLoaderEndpoints();
            }

            if (_pcmoverEndpointsAdded)
            {
                AddPcmoverEndpoints();
            }
        }

        /// <summary>
        /// Each half does nothing when its group is not registered, so calling this on a new or
        /// already cleared object changes nothing.
        /// </summary>
        public void RemoveAllEndpoints()
        {
            RemoveLoaderEndpoints();
            RemovePcmoverEndpoints();
        }

        #region IDisposable Support

        /// <summary>
        /// Set after the first Dispose, so later calls skip the removal.
        /// </summary>
        private bool disposedValue; // To detect redundant calls

        /// <summary>
        /// The explicit and finalizer paths run the same removal; the disposing argument does not
        /// change what happens.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                RemoveAllEndpoints();

                disposedValue = true;
            }
        }

        /// <summary>
        /// An object that was never disposed still has its registered endpoints removed when it is
        /// finalized.
        /// </summary>
        ~AddedComputerDiscovery()
        {
            Dispose(false);
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            // The cleanup is already done, so the finalizer has nothing left to run.
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
