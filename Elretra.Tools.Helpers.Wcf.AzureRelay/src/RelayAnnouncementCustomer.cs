/*
 * Adds a discovery action that lists the configured relays on each run, reports every listed relay
 * as found, and reports as lost those that were seen on the previous run but are now missing.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Elretra.Discovery.Infrastructure;
using Elretra.Tools.Helpers;

namespace Elretra.Tools.Helpers.Wcf.AzureRelay
{
    public class RelayAnnouncementCustomer : AnnouncementCustomer
    {
        private HashSet<string> RelayUris;

        public RelayAnnouncementCustomer(LlTraceSource ts) : base(ts)
        {
            FindActions.Add(FindRelayEndpoints);
        }

        private void FindRelayEndpoints()
        {
            try
            {
                // A fresh instance on each run picks up registry changes; when it is unconfigured,
                // nothing is reported and the previous set is kept.
                var azureWcfRelay = new AzureWCFRelay();
                if (azureWcfRelay)
                {
                    if (RelayUris == null)
                        RelayUris = new HashSet<string>();

                    var relayUris = new HashSet<string>();

                    // find any new relays and notify
                    var listRelays = azureWcfRelay.ListRelays();
                    foreach (var relayUri in listRelays)
                    {
                        relayUris.Add(relayUri);
                        // Removing each current relay from the previous set leaves only the
                        // vanished ones; for previous {a,b} and current {b,c}, b and c are
                        // reported found and a is reported lost.
                        RelayUris.Remove(relayUri);
                        OnEndpointFound(new EndpointAddress(relayUri));
                    }

                    // anything left in RelayUris is gone
                    foreach (var relayUri in RelayUris)
                    {
                        OnEndpointLost(new EndpointAddress(relayUri));
                    }

                    // store the current
                    RelayUris = relayUris;
                }
            }
            catch (Exception x)
            {
                // This also catches the exception rethrown by ListRelays, in which case RelayUris
                // keeps the previous set.
                Ts.TraceException(x, "FindRelayEndpoints");
            }
        }
    }
}
