using Elretra.Service.Contracts;
using Elretra.Tools.Helpers;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using TransferManager.Infrastructure;
using static TransferManager.Infrastructure.DiscoveryEvents;

namespace TransferManager.PcmMonitors.Computers
{
    // Keep dictionary between PCmover endpoints and PcmServiceModel objects.
    // Add/remove PcmServiceModels as endpoints are discovered/lost.
    //
    // An Add also means we want to keep track of the pcmover service SW load state
    // to help us in knowing what we can do with the endpoint and the machine behind it.
    public class PcmMonitorCollection : IPcmMonitorCollection, IDisposable
    {
        /// <summary>
        /// Guarded by locking on itself; every read and write of this list takes that lock, and
        /// callers only ever get copies of it.
        /// </summary>
        List<PcmMonitor> _monitors = new List<PcmMonitor>();

        IEventAggregator _eventAggregator;

        IPcmoverWcf _pcmoverWcf;

        LlTraceSource _ts;


        public PcmMonitorCollection(IPcmoverWcf pcmoverWcf, IEventAggregator eventAggregator, 
            LlTraceSource ts)
        {
            _pcmoverWcf = pcmoverWcf;
            _eventAggregator = eventAggregator;
            _ts = ts;

            // Subscribes before replaying the known endpoints, so an endpoint found in between is
            // still seen, at worst twice; a repeat only hits the match check in OnEndpointFound.
            SetupDiscovery();
        }

        private void SetupDiscovery()
        {
            // Get a list of the events we plan to subscribe to
            EndpointFound endpointFoundEvent = _eventAggregator.GetEvent<EndpointFound>();
            EndpointLost endpointLostEvent = _eventAggregator.GetEvent<EndpointLost>();
            EndpointRefreshed endpointRefreshedEvent = _eventAggregator.GetEvent<EndpointRefreshed>();

            // Subscribe to async discovery events using CB methods defined in this class
            endpointFoundEvent.Subscribe(OnEndpointFound);
            endpointLostEvent.Subscribe(OnEndpointLost);
            // A refresh is handled like a find, so an endpoint the monitor already matches
            // publishes nothing.
            endpointRefreshedEvent.Subscribe(OnEndpointFound);

            // Get a list of events we need to subscribe to
            _eventAggregator.GetEvent<PcmMonitorEvents.PcmMonitorTransferChanged>().Subscribe(OnTransferChanged);

            // Get a list of known endpoints and send them to the CB as events
            IEnumerable<PcmoverEndpointAddress> endpoints = _pcmoverWcf.GetKnownEndpoints();
            // Replays endpoints discovered before this collection existed through the same path as
            // live discovery.
            foreach (PcmoverEndpointAddress endpoint in endpoints)
            {
                OnEndpointFound(endpoint);
            }
        }

        /// <summary>
        /// Matching is by host name only and ignores case, so "PC1" and "pc1" land on the same
        /// monitor.
        /// </summary>
        private PcmMonitor FindPcmMonitor(PcmoverEndpointAddress pcmAddress) 
        {
            // The netpipe + master addresses are the same, and we need to be able to
            // match an endpoint to a PCMonitor based on just the hostname (computer name).
            return FindMonitorByHostName(pcmAddress.HostName);
        }

        private void OnEndpointFound(PcmoverEndpointAddress pcmAddress)
        {
            // Was this endpoint lost by this same IP address and then rediscovered by the same 
            // IP address? If so, we should have a copy in our monitor list. 

            // Note: PcmServiceModels manages the association between a PcmMonitor and a PcmoverEndpointAddress
            PcmMonitor mon = null;
            // Computed before Set below, because after Set the monitor always has an endpoint and
            // the test would fail.
            bool wasFirstendpoint = false;
            bool added = false;
            bool firstEndpointFound = false;

            // Only the collection change happens under the lock; the events are published after it
            // is released.
            lock (_monitors)
            {
                mon = FindPcmMonitor(pcmAddress);

                if (mon == null)
                {
                    // Didn't find this endpoint in our monitor list. Create a PcmMonitor object
                    // and add it to our list of endpoints being monitored.
                    _ts.TraceCaller($"Creating PcmMonitor object for {pcmAddress.HostName}",
                        "OnEndpointFound");

                    // pcmAddress.IsAdded is only present when this was pre-added manually to the TA
                    // collection UI by the user.  This allows us to know that this monitor came 
                    // from a manual pre-add and thus we should hang onto it even if no endpoint is discovered.
                    mon = new PcmMonitor(new PcmServiceModel(pcmAddress), _pcmoverWcf, 
                        _eventAggregator, _ts, pcmAddress.IsAdded);

                    // A new monitor starts with this endpoint through its model, so only
                    // PcmMonitorAdded goes out, not PcmMonitorEndpointChanged.
                    _monitors.Add(mon);

                    added = true;
                }
                else 
                {
                    // Set the endpoint only if it does not already match one the monitor knows about.
                    if (!mon.Model.Endpoints.Matches(pcmAddress))
                    {
                        // Emit the special event iff this endpoint will be the first endpoint 
                        // to the monitor and the monitor is in the middle of a Driven Tranfer
                        // which is why we want to check this before an SetAddress call below.
                        wasFirstendpoint = ( !mon.HasEndpoints && mon.IsInDrivenTransfer);

                        // Set the address and IP address via the model. This will call a method
                        // on this monitor which will keep track of any hostname/IP address changes.
                        mon.Model.Endpoints.Set(pcmAddress);

                        firstEndpointFound = true;
                    }
                }
            }

            // Release the lock on the monitors.
            // We don't want to hold the lock while we send the events since it is unknown how long that will take. 
            // But we need to do the event logging AFTER the change has been made in case a recipient of the event
            // needs to jump back here on the same thread and check the state. 
            // But others could jump back in in between usage of the lock and firing an event because we have released
            // the lock. But that is OK. We've processed it and made the changes to the collection on the current thread,
            // so when we return from the notifications (including the recursive ones) we'll be up to date. 
            // If anyone else comes out of the recursion, they'll be up to date when they return to this thread.
            // There could be others who enter on other threads once we've left here, and they will still
            // find the new monitor in our collection. Just as long as we fire the add before the endpoint event.

            if (added)
            {
                // Notify the system that a PCMonitorObject has been created and is ready for use.
                _eventAggregator.GetEvent<PcmMonitorEvents.PcmMonitorAdded>().Publish(mon);
            }
            // Published after PcmMonitorAdded so a subscriber never sees an endpoint change for a
            // monitor it was not told about.
            if (firstEndpointFound)
            {
                // Notify that there is a new computer to list in the collection.
                // The TA collection probably needs to update for a mew new machine.
                _eventAggregator.GetEvent<PcmMonitorEvents.PcmMonitorEndpointChanged>().Publish(mon);
            }
            // Can only be true when firstEndpointFound is also true, so the endpoint change always
            // goes out first.
            if (wasFirstendpoint) 
            {
                _ts.TraceCaller($"First endpoint added to {pcmAddress.HostName} in a driven transfer", "OnEndpointFound");

                _eventAggregator.GetEvent<PcmMonitorEvents.PcmMonitorFirstEndpointDuringTransfer>().Publish(mon);
            }
        }

        /// <summary>
        /// Runs without taking the collection lock apart from the lookup itself.
        /// </summary>
        private void OnEndpointLost(PcmoverEndpointAddress pcmAddress)
        {
            // Note: PcmServiceModels manages the association between a PcmMonitor and a PcmoverEndpointAddress
            PcmMonitor mon = FindPcmMonitor(pcmAddress);
            if (mon == null)
            {
                // Losing an endpoint of an unknown host is ignored.
                return;
            }

            // Remove the endpoint from the monitor
            mon.Model.Endpoints.Remove(pcmAddress);


            // Notify the monitor that the endpoint was lost
            if (mon.HasEndpoints)
            {
                // The monitor still has other endpoints, so it stays in the collection.
                _eventAggregator.GetEvent<PcmMonitorEvents.PcmMonitorEndpointChanged>().Publish(mon);
            }
            else
            {
                //
                // There are no endpoints associated with this monitor.
                //

                if (mon.IsInDrivenTransfer)
                {
                    // The monitor is kept with no endpoints; OnTransferChanged removes it once the
                    // driven transfer ends if nothing came back.
                    _ts.TraceCaller($"Last endpoint removed from {pcmAddress.HostName}, but it is in a driven transfer", "OnEndpointLost");

                    // This condition is special for driven transfers, since we dont want to delete
                    // the monitor just because we lost the last endpoint. (It might come back)
                    _eventAggregator.GetEvent<PcmMonitorEvents.PcmMonitorNoEndpointsDuringTransfer>().Publish(mon);
                }
                else
                {
                    // Notify the drive monitor that the computer is being removed from the monitors collection
                    RemoveMonitor(mon);
                }
            }
        }

        /// <summary>
        /// Takes it out of the list before Dispose and the event, so PcmMonitorRemoved subscribers
        /// no longer find it through this collection.
        /// </summary>
        private void RemoveMonitor(PcmMonitor mon)
        {
            _ts.TraceCaller($"Removing PcmMonitor object for {mon.HostName}", "RemoveMonitor");

            lock (_monitors)
            {
                _monitors.Remove(mon);
            }

            mon.Dispose();
            // Subscribers receive a monitor that has already been disposed.
            _eventAggregator.GetEvent<PcmMonitorEvents.PcmMonitorRemoved>().Publish(mon);
        }

        /// <summary>
        /// Second half of the driven-transfer rule: a monitor kept only for its transfer is removed
        /// once it is neither in a transfer nor has endpoints.
        /// </summary>
        private void OnTransferChanged(PcmMonitor mon)
        {
            if (!mon.IsInDrivenTransfer && !mon.HasEndpoints)
            {
                RemoveMonitor(mon);
            }
        }

        /// <summary>
        /// Get a copy of the known list of monitors
        /// </summary>
        /// <returns></returns>
        public List<PcmMonitor> GetMonitorList()
        {
            lock (_monitors)
            {
                // Returns a snapshot, so callers can iterate without the lock while endpoints come
                // and go.
                return _monitors.ToList();
            }
        }

        public PcmMonitor FindMonitorByHostName(String hostName)
        {
            lock (_monitors)
            {
                // Case-insensitive match; returns null when no host matches.
                return _monitors.FirstOrDefault(m => String.Compare(m.HostName, hostName, true) == 0);
            }
        }

        /// <summary>
        /// Find the monitors utilized by a given address
        /// </summary>
        /// <param name="machineName"></param>
        /// <returns></returns>
        public List<PcmMonitor> FindMonitorsByMachineName(String machineName)
        {
            lock (_monitors)
            {
                // Unlike the host name lookup, several monitors may share a machine name, so all
                // of them are returned.
                return _monitors.Where(m => String.Compare(m.MachineName, machineName, true) == 0).ToList();
            }
        }

        public bool Contains(PcmMonitor mon)
        {
            lock (_monitors)
            {
                return _monitors.Contains(mon);
            }
        }

        #region IDisposable Support
        private bool disposedValue = false; // To detect redundant calls

        /// <summary>
        /// The monitors are disposed but stay in the list, and no event subscriptions are removed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                lock (_monitors)
                {
                    foreach (PcmMonitor monitor in _monitors)
                    {
                        monitor.Dispose();
                    }
                }

                // Set only after all monitors are disposed, so a second call does nothing.
                disposedValue = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
        }
        #endregion
    }
}
