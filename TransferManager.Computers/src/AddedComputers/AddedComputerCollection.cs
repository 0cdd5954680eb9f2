/*
 * Keeps a list of user-added computers, matched case-insensitively by host, and drives each one's
 * endpoint registration on the WCF layer from event-aggregator events. AddComputer creates and
 * checks an AddedComputerDiscovery, allows the host and stores it, then registers its loader
 * endpoints. After that, load-state changes add or remove its Pcmover endpoints, discovery starts
 * re-push whatever is registered, and remove requests drop and dispose the entry. The list is the
 * only shared state: every read or change takes its lock, while the calls into each computer run
 * outside it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elretra.PcmoverLoader.Infrastructure;
using Elretra.PcmoverService.Infrastructure;
using Elretra.Tools.Helpers;
using Elretra.Tools.Helpers.Wcf;
using Prism.Events;
using TransferManager.Infrastructure;
using TransferManager.PcmMonitors;
using TransferManager.PcmMonitors.Computers;

namespace TransferManager.Computers.AddedComputers
{
    public class AddedComputerCollection
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IPcmoverWcf _pcmoverWcf;
        private readonly LlTraceSource _ts;
        /// <summary>
        /// Shared by event handlers and public callers. The nested Get calls inside AddComputer and
        /// RemoveComputer take this same lock again on the same thread, which Monitor allows.
        /// </summary>
        private List<AddedComputerDiscovery> _addedComputers = new List<AddedComputerDiscovery>();

        /// <summary>
        /// The three subscriptions are made here, so an instance starts handling discovery,
        /// load-state and removal events as soon as it is built.
        /// </summary>
        public AddedComputerCollection(IEventAggregator eventAggregator, IPcmoverWcf pcmoverWcf, LlTraceSource ts)
        {
            _eventAggregator = eventAggregator;
            _pcmoverWcf = pcmoverWcf;
            _ts = ts;

            // For refreshing connectivity on all non-found computers
            _eventAggregator.GetEvent<DiscoveryEvents.StartDiscovery>().Subscribe(RefreshAll);

            // For turning on pcmover communication to the user-added computer

            _eventAggregator.GetEvent<PcmMonitorEvents.LoadStateChanged>().Subscribe(OnLoadStateChanged);

            // For removing an added computer btn ui request

            _eventAggregator.GetEvent<DiscoveryEvents.RemoveComputerRequest>().Subscribe(OnRemoveComputerRequest);
        }

        public AddedComputerDiscovery Get(string host)
        {
            lock (_addedComputers)
            {
                // The comparison ignores case, so "PC1" and "pc1" find the same entry; a host not
                // in the list gives null.
                return _addedComputers.FirstOrDefault(c => string.Compare(c.Host, host, true) == 0);
            }
        }

        /// <summary>
        ///     Makes sure that the endpoint information is populated on PcmoverWcf for the added computer and handles AddedComputer collection
        /// </summary>
        public bool AddComputer(string host)
        {
            AddedComputerDiscovery addedComputer;
            lock (_addedComputers)
            {
                // Looking up and adding under one lock keeps two callers with the same host from
                // both creating an entry.
                addedComputer = Get(host);
                if (addedComputer == null)
                {
                    addedComputer = new AddedComputerDiscovery(host, _pcmoverWcf, _ts);
                    // IsValid is false when the loader service address could not be built; then
                    // nothing is allowed or stored and the caller gets false.
                    if (!addedComputer.IsValid)
                    {
                        return false;
                    }

                    _pcmoverWcf.AllowHost(host);
                    _addedComputers.Add(addedComputer);
                }
            }

            // This is added regardless so that the loader will come back as if it was always there.  Other Pcmover endpoints are added below
            addedComputer.AddLoaderEndpoints();

            // Also true when the host was already present; a duplicate adds no entry and only
            // re-pushes the loader endpoints.
            return true;
        }

        public void AddLoaderEndpoint(string host)
        {
            // These wrappers do nothing for a host that is not in the list.
            Get(host)?.AddLoaderEndpoints();
        }

        public void RemoveLoaderEndpoint(string host)
        {
            Get(host)?.RemoveLoaderEndpoints();
        }

        public void AddPcmoverEndpoints(string host)
        {
            Get(host)?.AddPcmoverEndpoints();
        }

        public void RemovePcmoverEndpoints(string host)
        {
            Get(host)?.RemovePcmoverEndpoints();
        }

        public void RemoveComputer(string host)
        {
            AddedComputerDiscovery addedComputer;
            lock (_addedComputers)
            {
                addedComputer = Get(host);
                if (addedComputer == null)
                {
                    return;
                }
                // The entry is removed under the lock but disposed after it, so the endpoint
                // removal calls run without holding the lock.
                _addedComputers.Remove(addedComputer);
            }

            addedComputer.Dispose();
        }

        private void RefreshAll()
        {
            List<AddedComputerDiscovery> list;
            lock (_addedComputers)
            {
                // Refresh runs on a copy, so the lock is not held during WCF calls and the list
                // may change meanwhile.
                list = _addedComputers.ToList();
            }

            foreach (var item in list)
            {
                item.Refresh();
            }
        }

        private void OnLoadStateChanged(PcmMonitor mon)
        {
            // Only Connected and NotRunning act; any other load state leaves the endpoints
            // unchanged, and a monitor whose host is not in the list changes nothing.
            switch (mon.MonitorState.LoadState)
            {
                case Elretra.PcmoverLoad.Contracts.LoadState.Connected:
                    AddPcmoverEndpoints(mon.HostName);
                    break;

                case Elretra.PcmoverLoad.Contracts.LoadState.NotRunning:
                    RemovePcmoverEndpoints(mon.HostName);
                    break;
            }
        }

        private void OnRemoveComputerRequest(string host)
        {
            RemoveComputer(host);
        }
    }
}
