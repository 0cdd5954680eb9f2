/*
 * Keeps the list of transfer models and decides, as analysis events arrive, which monitored
 * computers are paired into a transfer. A monitor that becomes active is placed in an existing
 * transfer or a new one, a monitor whose role no longer fits is moved, and an inactive or removed
 * monitor is taken out. Transfers left empty are removed and disposed. Each monitor's Transfer
 * property is kept pointing at the model that holds it, and AddTransfer refuses monitors that
 * already have one. The lock on the list guards only the list itself; the monitors'
 * back-references are set outside it, except in AddTransfer.
 */
using Elretra.Pcmover.ClientEngine;
using Elretra.Service.Contracts;
using Elretra.Tools.Helpers;
using Unity;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using TransferManager.Infrastructure;
using TransferManager.PcmMonitors.Computers;

namespace TransferManager.PcmMonitors.Transfers {
    public class TransferModelCollection : ITransferCollection, IDisposable {
        private readonly IUnityContainer _container;
        private IEventAggregator     _eventAggregator;
        private PcmMonitorCollection _monitors;
        private bool disposedValue;
        private LlTraceSource Ts { get; }

        //==========================================================================================
        //----- IsDrivingAnyTransfers
        public bool IsDrivingAnyTransfers {
            get {
                lock (_transfers) {
                    return _transfers.FirstOrDefault(t => t.DriveTransfer != null) != null;
                }
            }
        }

        #region Private Fields
        private List<TransferModel> _transfers = new List<TransferModel>();
        #endregion Private Fields

        #region Construction and Destruction
        public TransferModelCollection(
                IUnityContainer container,
                IEventAggregator eventAggregator,
                PcmMonitorCollection monitors,
                LlTraceSource ts) {

            _container = container;
            _eventAggregator = eventAggregator;
            _monitors = monitors;
            Ts = ts;
            // Analysis changes are handled on the UI thread, while monitor removal uses the
            // event's default thread option, which in Prism is the publisher's thread.
            _eventAggregator.GetEvent<PcmMonitorEvents.AnalysisChanged>().Subscribe(OnAnalysisChanged, ThreadOption.UIThread);
            _eventAggregator.GetEvent<PcmMonitorEvents.PcmMonitorRemoved>().Subscribe(OnMonitorRemoved);
        }
        #endregion Construction and Destruction

        #region Private Methods
        /// <summary>
        /// Does nothing when mon is not in a transfer. The monitor's back-reference is cleared and
        /// PcmMonitorTransferChanged is published before an emptied transfer is removed and
        /// disposed.
        /// </summary>
        private void RemoveMonFromTransfer(PcmMonitor mon) {
            var transfer = mon.Transfer;
            if (transfer == null) return;
            Ts.TraceCaller($"Removing {mon} from {transfer}");
            transfer.Remove(mon);
            mon.Transfer = null;
            _eventAggregator.GetEvent<PcmMonitorEvents.PcmMonitorTransferChanged>().Publish(mon);
            if (!transfer.HasAny) {
                Ts.TraceCaller("Removing transfer because it is now empty");
                RemoveTransfer(transfer);
            }
        }

        /// <summary>
        /// Decision tree for one analysis change. Active and unassigned: create or join a transfer.
        /// Active but mismatched and not driven: split it out if it is single-machine inside a
        /// pair, otherwise look for a better partner. Inactive: leave it when a driver is attached,
        /// otherwise take it out. A transfer that has a driver is never regrouped here; it is only
        /// traced.
        /// </summary>
        private void OnAnalysisChanged(PcmMonitor mon) {
            var transfer = mon.Transfer;
            transfer?.OnMachinesChanged();
            if (mon.MonitorState.IsPcmoverActive) {
                if (transfer != null) {
                    if (!transfer.MatchesRole(mon)) {
                        if (transfer.DriveTransfer != null) {
                            Ts.TraceCaller("Odd situation: " + mon.HostName + " is active and does not match its role, but we are driving it");
                        } else {
                            bool? sngl = mon.Analysis.SingleMachineTransfer;
                            if (sngl == true) {
                                if (transfer.HasTwo) {
                                    Ts.TraceCaller("Odd situation: " + mon.HostName + " is active and is a SingleMachineTransfer, but it is a 2 machine transfer. Remove it.");
                                    RemoveMonFromTransfer(mon);
                                    // The transfer mon just left is refreshed before transfer is
                                    // reassigned to mon's new one.
                                    transfer.OnAnalysisChanged(mon);
                                    transfer = CreateOrFindTransfer(mon);
                                } else {
                                    Ts.TraceCaller("Odd situation: " + mon.HostName + " is active and single machine and does not match its role, but it is the wrong transfer. Leave it alone.");                                    
                                }
                            } else {
                                Ts.TraceCaller($"{mon} does not match its role in {transfer}, and we are not driving it. Find a better transfer.");
                                transfer = FindBetterTransfer(mon);
                            }
                        }
                    }
                } else {
                    transfer = CreateOrFindTransfer(mon);
                }
            } else {
                if (transfer != null) {
                    if (transfer.DriveTransfer != null) {
                        Ts.TraceCaller("Odd situation: " + mon.HostName + " is not active, but it is still being driven by us");
                    } else {
                        Ts.TraceCaller("Removing " + mon.HostName + " from its transfer because it is no longer active");
                        RemoveMonFromTransfer(mon);                        
                    }
                }
            }
            // Refreshes whatever transfer the variable holds at this point: the new one after a
            // move, or the one the monitor just left in the inactive branch.
            transfer?.OnAnalysisChanged(mon);
        }

        /// <summary>
        /// Returns mon's current transfer when it has one. Otherwise a single-machine analysis, an
        /// incompatible pair or a partner already in a two-machine transfer each yield a new
        /// one-machine transfer. A partner that is alone in its transfer is merged: that model is
        /// changed to hold the pair and both back-references are pointed at it. Otherwise a new
        /// paired transfer is added. AddTransfer can return null, so this can too.
        /// </summary>
        private TransferModel CreateOrFindTransfer(PcmMonitor mon) {
            var transfer = mon.Transfer;

            if (transfer != null) {
                return transfer;
            }
            if (mon.Analysis.IsSingleMachineTransfer) {
                Ts.TraceCaller(mon.HostName + " is a single machine transfer, so creating a single machine transfer object");
                return AddTransfer(new TransferMonitors(mon));
            }
            // otherMon may be null when no partner is found; the pair is then built with an empty
            // slot and passed to AreCompatible like any other pair.
            var otherMon = FindMon(mon.Analysis.OtherComputerHostName, mon.Analysis.OtherComputerMachineName);
            var tms = CreateTransferMonitors(mon, otherMon);
            if (!tms.AreCompatible()) {
                Ts.TraceCaller(tms.OldMachine?.HostName + " and " + tms.NewMachine?.HostName + " are not compatible. Creating a single machine transfer object for " + mon.HostName);
                return AddTransfer(new TransferMonitors(mon));
            }
            if (otherMon?.Transfer != null) {
                var t = otherMon.Transfer;
                if (t.HasOnlyOne) {
                    Ts.TraceCaller("Combining " + tms.OldMachine?.HostName + " and " + tms.NewMachine?.HostName + " into an existing transfer");
                    t.Change(tms);
                    if (tms.OldMachine != null) tms.OldMachine.Transfer = t;
                    if (tms.NewMachine != null) tms.NewMachine.Transfer = t;
                    FireTransferChanged(t);
                    return t;
                }
                Ts.TraceCaller("I want to make a new transfer with " + tms.OldMachine?.HostName + " and " + tms.NewMachine?.HostName
                    + ", but " + otherMon?.HostName + " is already in a transfer, so making a new transfer for " + mon.HostName);
                return AddTransfer(new TransferMonitors(mon));
            }
            Ts.TraceCaller("Creating a new transfer for " + tms.OldMachine?.HostName + " and " + tms.NewMachine?.HostName);
            return AddTransfer(tms);
        }

        /// <summary>
        /// Returns mon's current transfer unchanged unless the named partner exists, is active and
        /// forms a compatible pair. Only then are both monitors pulled out of their transfers, each
        /// refreshed after the removal, and a new pair is added. The removals must come first
        /// because AddTransfer refuses monitors whose Transfer is still set.
        /// </summary>
        private TransferModel FindBetterTransfer(PcmMonitor mon) {
            var transfer = mon.Transfer;
            if (string.IsNullOrEmpty(mon.Analysis.OtherComputerMachineName)) {
                Ts.TraceCaller(TraceEventType.Verbose, mon.HostName + " has no other machine name");
                return transfer;
            }
            var otherMon = FindMon(mon.Analysis.OtherComputerHostName, mon.Analysis.OtherComputerMachineName);
            if (otherMon == null) {
                Ts.TraceCaller(TraceEventType.Verbose, mon.HostName + " cannot find its other machine: " + mon.Analysis.OtherComputerHostName);
                return transfer;
            }
            if (!otherMon.MonitorState.IsPcmoverActive) {
                Ts.TraceCaller(TraceEventType.Verbose, $"{mon} found its other machine, {otherMon}, but the other machine is not running PCmover");
                return transfer;
            }
            var tms = CreateTransferMonitors(mon, otherMon);
            if (!tms.AreCompatible()) {
                Ts.TraceCaller(TraceEventType.Verbose, tms.OldMachine?.HostName + " and " + tms.NewMachine?.HostName + " are not compatible.");
                return transfer;
            }
            Ts.TraceCaller("Creating a new transfer for " + tms.OldMachine?.HostName + " and " + tms.NewMachine?.HostName + ". Removing monitored machine from its transfer.");
            RemoveMonFromTransfer(mon);
            transfer.OnAnalysisChanged(mon);
            transfer = otherMon.Transfer;
            if (transfer != null) {
                Ts.TraceCaller("Removing other machine from its transfer.");
                RemoveMonFromTransfer(otherMon);
                transfer.OnAnalysisChanged(otherMon);
            }
            return AddTransfer(tms);
        }

        /// <summary>
        /// Places the two monitors by role. mon's own role decides first; if it has none, the
        /// partner's role decides; if neither has a role, mon becomes the old computer, e.g. mon
        /// unknown and partner NewComputer gives mon old. With no partner and no role, mon is old
        /// and the new slot stays null.
        /// </summary>
        private TransferMonitors CreateTransferMonitors(PcmMonitor mon, PcmMonitor otherMon) {
            PcmMonitor oldMon = null, newMon = null;
            switch (mon.Analysis.Role) {
                case PcmoverTransferState.TransferRole.OldComputer:
                    oldMon = mon;
                    newMon = otherMon;
                    break;
                case PcmoverTransferState.TransferRole.NewComputer:
                    oldMon = otherMon;
                    newMon = mon;
                    break;
                default:
                    if (otherMon != null) {
                        switch (otherMon.Analysis.Role) {
                            case PcmoverTransferState.TransferRole.OldComputer:
                                oldMon = otherMon;
                                newMon = mon;
                                break;
                            case PcmoverTransferState.TransferRole.NewComputer:
                                oldMon = mon;
                                newMon = otherMon;
                                break;
                            default:
                                oldMon = mon;
                                newMon = otherMon;
                                break;
                        }
                    } else {
                        oldMon = mon;
                    }
                    break;
            }
            return new TransferMonitors(oldMon, newMon);
        }

        private void FireTransferChanged(TransferMonitors tms) {
            if (tms.OldMachine != null) _eventAggregator.GetEvent<PcmMonitorEvents.PcmMonitorTransferChanged>().Publish(tms.OldMachine);
            // The second check keeps one monitor from being announced twice when it fills both
            // slots.
            if (tms.NewMachine != null && tms.NewMachine != tms.OldMachine) _eventAggregator.GetEvent<PcmMonitorEvents.PcmMonitorTransferChanged>().Publish(tms.NewMachine);
        }

        /// <summary>
        /// The back-references are cleared before the events are published, so subscribers see the
        /// monitors as unassigned. Dispose comes last and clears any driver through the model's
        /// setter.
        /// </summary>
        private void RemoveTransfer(TransferModel transfer) {
            if (transfer == null) return;
            lock (_transfers) _transfers.Remove(transfer);
            if (transfer.OldMachine != null) transfer.OldMachine.Transfer = null;
            if (transfer.NewMachine != null) transfer.NewMachine.Transfer = null;
            _eventAggregator.GetEvent<PcmMonitorEvents.TransferModelRemoved>().Publish(transfer);
            FireTransferChanged(transfer);
            transfer.Dispose();
        }
        #endregion Private Methods
        #region Public Methods
        /// <summary>
        /// Returns null for a null argument or when either monitor already has a transfer, so the
        /// one-transfer-per-monitor rule holds. The model's constructor computes its flags before
        /// the model is added to the list. The back-references and the list entry are set under one
        /// lock, and the events are published after it is released.
        /// </summary>
        public TransferModel AddTransfer(TransferMonitors tms) {
            if (tms == null) return null;
            if (tms.OldMachine?.Transfer != null) {
                Ts.TraceCaller("Trying to add a transfer, but " + tms.OldMachine.HostName + " is already in a transfer");
                return null;
            }
            if (tms.NewMachine?.Transfer != null) {
                Ts.TraceCaller("Trying to add a transfer, but " + tms.NewMachine.HostName + " is already in a transfer");
                return null;
            }
            Ts.TraceCaller($"Creating transfer for {tms}");
            var transfer = new TransferModel(_container, _eventAggregator, tms, Ts);
            lock (_transfers) {
                if (tms.OldMachine != null) tms.OldMachine.Transfer = transfer;
                if (tms.NewMachine != null) tms.NewMachine.Transfer = transfer;
                _transfers.Add(transfer);
            }
            _eventAggregator.GetEvent<PcmMonitorEvents.TransferModelAdded>().Publish(transfer);
            FireTransferChanged(tms);
            return transfer;
        }

        /// <summary>
        /// A blank machine name finds nothing. One match is returned even if its host differs. With
        /// several matches the one with the given host name wins, else the first, e.g. two "PC1"
        /// monitors on hosts "a" and "b" with hostName "b" give the second.
        /// </summary>
        private PcmMonitor FindMon(string hostName, string machineName) {
            if (string.IsNullOrWhiteSpace(machineName)) return null;
            var monitors = _monitors.FindMonitorsByMachineName(machineName);
            if (monitors.Count == 0) return null;
            if (monitors.Count == 1) return monitors[0];
            var foundByName = monitors.FirstOrDefault(m => m.HostName == hostName);
            return foundByName ?? monitors[0];
        }

        /// <summary>
        /// Scans both slots of every transfer under the lock, using PcmMonitor's == comparison.
        /// </summary>
        private TransferModel FindTransfer(PcmMonitor mon) {
            lock (_transfers) {
                return _transfers.FirstOrDefault(t => t.OldMachine == mon || t.NewMachine == mon);
            }
        }

        private void OnMonitorRemoved(PcmMonitor mon) {
            Ts.TraceCaller(mon.HostName);
            // Captured first because RemoveMonFromTransfer clears mon.Transfer, and the left
            // transfer still needs a refresh.
            var transfer = mon.Transfer;
            RemoveMonFromTransfer(mon);
            transfer?.OnAnalysisChanged(mon);
        }

        /// <summary>
        /// Returns a copy taken under the lock, so callers can iterate it while the collection
        /// changes.
        /// </summary>
        public List<TransferModel> GetTransferList() {
            lock (_transfers) {
                return _transfers.ToList();
            }
        }
        #endregion Public Methods

        #region Dispose
        /// <summary>
        /// The disposedValue flag makes a second call do nothing; each transfer's Dispose clears
        /// any driver attached to it.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if (!disposedValue) {
                lock (_transfers) {
                    foreach (var transfer in _transfers) {
                        transfer.Dispose();
                    }
                }
                disposedValue = true;
            }
        }

        ~TransferModelCollection() {
            Dispose(false);
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion Dispose
    }
}
