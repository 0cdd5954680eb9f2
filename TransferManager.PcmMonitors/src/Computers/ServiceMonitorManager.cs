/*
 * Serves as the base for the monitor managers and runs the connect, refresh and reconnect cycle in
 * Update. Subclasses supply the endpoint, the connect and close steps, the status refresh, the
 * property load after connecting and the failed state to set. Update acts only when
 * EndpointChanged is set. The URI of the last successful connection decides whether an existing
 * connection is refreshed or replaced.
 */
using System;
using Prism.Events;
using System.Threading.Tasks;
using System.ServiceModel;
using Elretra.Pcmover.Contracts;
using Elretra.Tools.Helpers;
using TransferManager.Infrastructure;
using static TransferManager.Infrastructure.PcmServiceEvents;

namespace TransferManager.PcmMonitors.Computers
{
    abstract class ServiceMonitorManager : IDisposable
    {
        protected PcmMonitor _mon;
        /// <summary>
        /// URI of the endpoint used by the current connection; Close resets it to null, so a later
        /// connection records a fresh value.
        /// </summary>
        Uri _monitorUri;
        protected abstract string MonitorName { get; }
        protected EventAggregator PcmServiceEventAggregator => _mon.PcmServiceEventAggregator;
        protected abstract EndpointAddress MonitorEndpoint { get; }
        /// <summary>
        /// Starts true so the first Update call connects; Update clears it, and later calls do
        /// nothing until a caller sets it again.
        /// </summary>
        public bool EndpointChanged { get; set; } = true;
        protected LlTraceSource Ts => _mon.Ts;
        protected abstract void RefreshStatus();
        protected abstract void CloseConnection();
        protected abstract bool HasConnection { get; }
        protected abstract Task<bool> Connect();
        protected abstract void InitializeProperties();
        protected abstract void SetMonitorFailedState();
        protected abstract bool KeepConnectionOpen { get; }

        public ServiceMonitorManager(PcmMonitor mon)
        {
            _mon = mon;
        }

        protected void TraceInformation(string message) => _mon.TraceInformation(message, source: MonitorName);
        protected void TraceVerbose(string message) => _mon.TraceVerbose(message, source: MonitorName);
        protected void TraceError(string message) => _mon.TraceError(message, source: MonitorName);

        public virtual async Task Update()
        {
            if (!EndpointChanged)
            {
                return;
            }
            EndpointChanged = false;
            var endpoint = MonitorEndpoint;

            if (endpoint != null)
            {
                try
                {
                    if (HasConnection)
                    {
                        // Uri equality compares values, so an endpoint rebuilt with the same
                        // address keeps the connection and only refreshes status.
                        if (_monitorUri == endpoint.Uri)
                        {
                            try
                            {
                                RefreshStatus();
                            }
                            catch(Exception exc)
                            {
                                _mon.TraceException(exc,"Refreshing "+MonitorName);
                                Close();
                            }
                        }
                        else
                        {
                            TraceInformation("New URI. Close the old one.");
                            Close();
                        }
                    }
                    // Checked anew instead of using an else branch, so a connection closed just
                    // above for a changed URI or a failed refresh can be reopened within the same
                    // call.
                    if (!HasConnection)
                    {
                        if (await Connect())
                        {
                            TraceVerbose("Connection established");
                            // Recorded only after a successful Connect and before
                            // InitializeProperties; if that step throws, the outer catch calls
                            // Close, which resets the URI.
                            _monitorUri = endpoint.Uri;
                            InitializeProperties();
                            if (!KeepConnectionOpen)
                            {
                                Close();
                            }
                        }
                        else
                        {
                            TraceError("Could not make Connection");
                            SetMonitorFailedState();
                        }
                    }
                }
                catch (Exception exc)
                {
                    _mon.TraceException(exc,source: MonitorName);
                    Close();
                    SetMonitorFailedState();
                }
            }
            else
            {
                // A null endpoint tears down any connection; the trace is written only when a
                // connection existed.
                if (HasConnection)
                {
                    TraceInformation("Closing monitor connection");
                }
                Close();
            }
        }

        public void Close()
        {
            if (HasConnection)
            {
                Elretra.Tools.Helpers.CodeHelper.trycatch(() =>
                {
                    CloseConnection();
                });
                _monitorUri = null;
            }
        }

        public void Dispose()
        {
            Close();
        }
     }
}
