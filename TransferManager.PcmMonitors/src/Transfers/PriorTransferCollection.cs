/*
 * Keeps the transfer history as a list of PriorTransfer entries. The list is loaded from an XML
 * file in the work folder at construction, or converted from an older history file, and is written
 * back whole after each change driven by transfer events. A started transfer either attaches to
 * the entry with the same id or adds a new entry; an ended transfer updates the matching
 * in-progress entry. Handlers run on background threads, so they and the add, remove and save
 * methods lock the list itself. Changes are announced through PriorTransferModelAdded,
 * PriorTransferModelRemoved or PriorTransferModelChanged.
 */
using Elretra.Pcmover.ClientEngine;
using PCmover.Infrastructure;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Elretra.Tools.Helpers;
using System.Diagnostics;
using System.Runtime.Serialization;
using TransferManager.Infrastructure;


namespace TransferManager.PcmMonitors.Transfers
{
    /// <summary>
    /// PriorTransferCollection contains the PriorTransfers list, a list of instances of the PriorTransfer class, deserialized from the TransferHistory.xml file
    /// (or converted from the older TransferHistory.dat file, which is then deleted).
    /// 
    /// EventAggregator PcmMonitorEvents.DriveTransferStarted and PcmMonitorEvents.DriveTransferEnded indicate that a 
    /// transfer has started or ended. A started transfer is added to or attached to an entry of this list, and an ended
    /// transfer updates its matching entry.
    /// </summary>
    public class PriorTransferCollection
    {
        public List<PriorTransfer> PriorTransfers { get; set; }
        private IEventAggregator _eventAggregator;
        private LlTraceSource _ts;
        private string _historyFileName;
        /// <summary>
        /// Set by SaveTransferHistory and read by the constructor to decide whether the old history
        /// file may be deleted.
        /// </summary>
        private bool _lastSaveSucceeded;
        public PriorTransferCollection(IEventAggregator eventAggregator, ITransferManagerConfiguration config, LlTraceSource ts)
        {
            _eventAggregator = eventAggregator;
            _ts = ts;
            _historyFileName = Path.Combine(config.WorkFolder, "TransferHistory.xml");
            // If the XML history cannot be read, for example when the file does not exist, the
            // list is reset to empty and the older format is tried next.
            if (!LoadTransferHistory())
            {
                string historyFileName = Path.Combine(config.WorkFolder, "TransferHistory.dat");
                if (LoadOldTransferHistory(historyFileName))
                {
                    SaveTransferHistory();
                    // Deleted only after a successful read and a successful save, so a failed save
                    // keeps the old file on disk.
                    if (_lastSaveSucceeded)
                    {
                        File.Delete(historyFileName);
                    }
                }
            }
            // subscribe to live transfer start and transfer end events
            _eventAggregator.GetEvent<PcmMonitorEvents.DriveTransferStarted>().Subscribe(OnDriveTransferStarted, ThreadOption.BackgroundThread);
            // Subscriptions come after loading, so the handlers find PriorTransfers already set on
            // every load path. BackgroundThread makes them run on a pool thread rather than the
            // publisher's.
            _eventAggregator.GetEvent<PcmMonitorEvents.DriveTransferEnded>().Subscribe(OnDriveTransferEnded, ThreadOption.BackgroundThread);
        }

        /// <summary>
        /// Reads the older format as PriorTransferModel records and converts each one. Any failure,
        /// including a missing file or a root type that leaves the cast null, is traced and leaves
        /// an empty list.
        /// </summary>
        private bool LoadOldTransferHistory(string historyFileName)
        {
            try
            {
                using (XmlReader reader = XmlReader.Create(historyFileName))
                {
                    DataContractSerializer xmlser = new DataContractSerializer(typeof(List<PriorTransferModel>));

                    var priorTransferModels = xmlser.ReadObject(reader) as List<PriorTransferModel>;
                    PriorTransfers = new List<PriorTransfer>();
                    foreach (var ptm in priorTransferModels)
                    {
                        PriorTransfer pt = new PriorTransfer(ptm);
                        PriorTransfers.Add(pt);
                        // OnLoaded runs after conversion, so entries saved while in progress come
                        // back as Lost.
                        pt.OnLoaded();
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                _ts.TraceException(ex);
                PriorTransfers = new List<PriorTransfer>();
                return false;
            }
        }
        private bool LoadTransferHistory()
        {
            try
            {
                using (XmlReader reader = XmlReader.Create(_historyFileName))
                {
                    DataContractSerializer xmlser = new DataContractSerializer(typeof(List<PriorTransfer>));

                    // The as cast yields null for a different root type, which makes the loop
                    // below throw and lands in the catch with an empty list.
                    PriorTransfers = xmlser.ReadObject(reader) as List<PriorTransfer>;
                    foreach (PriorTransfer pt in PriorTransfers)
                    {
                        pt.OnLoaded();
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                _ts.TraceException(ex);
                PriorTransfers = new List<PriorTransfer>();
                return false;
            }
        }
        public void SaveTransferHistory()
        {
            // Cleared first so the flag reflects only this call. It becomes true only if the
            // lambda runs to its end, after the writer has been disposed and the file flushed.
            _lastSaveSucceeded = false;
            CodeHelper.trycatch(_ts, () =>
            {
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Indent = true;

                // The whole list is rewritten on every save, replacing the previous file.
                using (XmlWriter writer = XmlWriter.Create(_historyFileName, settings))
                {
                    DataContractSerializer xmlser = new DataContractSerializer(typeof(List<PriorTransfer>));

                    // Holding the lock during serialization stops a background handler from
                    // changing the list mid-write.
                    lock (PriorTransfers)
                    {
                        xmlser.WriteObject(writer, PriorTransfers);
                    }
                }
                _lastSaveSucceeded = true;
            }
            );
        }

        private void OnDriveTransferStarted(TransferModel liveTransfer)
        {
            _ts.TraceCaller(liveTransfer.ToString(), "OnDriveTransferStarted");
            PriorTransfer priorTransfer = null;
            // A transfer with a null id never matches an entry and always gets a new one.
            if (liveTransfer.TransferId != null)
            {
                lock (PriorTransfers)
                {
                    priorTransfer = PriorTransfers.FirstOrDefault(pt => pt.TransferId == liveTransfer.TransferId);
                }
            }

            if (priorTransfer == null)
            {
                _ts.TraceCaller("New transfer history entry", "OnDriveTransferStarted");
                priorTransfer = AddPriorTransfer(liveTransfer);

            }
            else
            {
                _ts.TraceCaller("Attaching to existing transfer history entry", "OnDriveTransferStarted");
                // Reusing the entry keeps one history row per transfer id; Attach overwrites its
                // times, names and state with the live values.
                priorTransfer.Attach(liveTransfer);
            }
            // Saved before publishing, so listeners are told of a change already written when the
            // save works. A new entry gets PriorTransferModelAdded from AddPriorTransfer and then
            // this Changed event.
            SaveTransferHistory();
            _eventAggregator.GetEvent<PcmMonitorEvents.PriorTransferModelChanged>().Publish(priorTransfer);
        }

        private void OnDriveTransferEnded(TransferModel liveTransfer)
        {
            PriorTransfer priorTransfer;
            lock (PriorTransfers)
            {
                // Only an entry still InProgress with the same id is updated. If none matches, for
                // example one already finished or marked Lost, the end is ignored and nothing is
                // saved.
                priorTransfer = PriorTransfers.FirstOrDefault(pt => pt.State == TransferResultEnum.InProgress && pt.TransferId == liveTransfer.TransferId);
            }
            if (priorTransfer != null)
            {
                priorTransfer.Detach(liveTransfer);
                _ts.TraceCaller(TraceEventType.Verbose, $"Detached live transfer from {priorTransfer}");
                SaveTransferHistory();
                _eventAggregator.GetEvent<PcmMonitorEvents.PriorTransferModelChanged>().Publish(priorTransfer);
            }
        }

        /// <summary>
        /// Adds without saving to disk; OnDriveTransferStarted saves right after, while an entry
        /// added elsewhere reaches the file on the next SaveTransferHistory call.
        /// </summary>
        public PriorTransfer AddPriorTransfer(TransferModel transferModel)
        {
            PriorTransfer priorTransferModel = new PriorTransfer(transferModel);
            lock (PriorTransfers)
            {
                PriorTransfers.Add(priorTransferModel);
            }
            _eventAggregator.GetEvent<PcmMonitorEvents.PriorTransferModelAdded>().Publish(priorTransferModel);
            return priorTransferModel;
        }

        /// <summary>
        /// Returns false and publishes nothing when the entry is not in the list. Like
        /// AddPriorTransfer, it does not save, and the event is published after the lock is
        /// released.
        /// </summary>
        public bool RemovePriorTransfer(PriorTransfer priorTransferModel)
        {
            lock (PriorTransfers)
            {
                if (!PriorTransfers.Contains(priorTransferModel))
                {
                    return false;
                }
                PriorTransfers.Remove(priorTransferModel);
            }
            _eventAggregator.GetEvent<PcmMonitorEvents.PriorTransferModelRemoved>().Publish(priorTransferModel);
            return true;
        }

    }



}
