/*
 * Tests the history list's view model against a prior-transfer collection built on a mock
 * configuration whose work folder is a fresh temporary folder, deleted with its contents in
 * Dispose. The first test fills the collection directly and hands it to the list. It then changes
 * the sort settings and removes an entry through the collection, checking that the list follows
 * each change. The second test leaves an old-format history file in place, blocks the XML file's
 * path with a folder, and only constructs the collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using Elretra.Pcmover.Contracts;
using Elretra.Tools.Helpers;
using Prism.Events;
using TransferManager.Infrastructure;
using TransferManager.PcmMonitors.Transfers;
using TransferManager.Transfers.ViewModels;
using Unity;
using Xunit;

namespace Elretra.Tests.TransferManagerShell
{
    /// <summary> The HISTORY tab's list (the Transfers module) over the transfer history of the monitors module. </summary>
    public class TransferHistoryTests : IDisposable
    {
        /// <summary>
        /// Settings for the collection; the work folder is where it looks for its history files, as
        /// the file names in the second test show.
        /// </summary>
        private class Configuration : ITransferManagerConfiguration
        {
            public Configuration(string workFolder) => WorkFolder = workFolder;
            public bool UseMock => true;
            public bool UseTransferManager => true;
            public bool UsePolicyManager => false;
            public string WorkFolder { get; }
            public int SimulatorSpeed => 1;
            public PcmoverEdition PcmoverEngineEdition => PcmoverEdition.Enterprise;
        }

        private static readonly LlTraceSource Ts = new LlTraceSource("TransferHistoryTests");
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "TransferHistoryTests" + Guid.NewGuid().ToString("N"));

        public TransferHistoryTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose() => Directory.Delete(_folder, true);

        /// <summary>
        /// The nested initializers set properties on machine objects PriorTransfer already holds,
        /// so its constructor must create OldMachine and NewMachine; entries differ only in their
        /// names.
        /// </summary>
        private static PriorTransfer Entry(string oldName, string newName) => new PriorTransfer
        {
            OldMachine = { HostName = oldName, MachineName = oldName },
            NewMachine = { HostName = newName, MachineName = newName },
            State = TransferResultEnum.Succeeded,
        };

        [Fact]
        public void TheListSortsByTheChosenComputerEitherWayAndDropsARemovedEntry()
        {
            // Made off xunit's synchronization context (which Mono's pool threads may also carry from an
            // earlier test), so UI-thread subscribers run on the publisher's thread.
            SynchronizationContext.SetSynchronizationContext(null);
            var ea = new EventAggregator();
            var history = new PriorTransferCollection(ea, new Configuration(_folder), Ts);
            history.PriorTransfers.AddRange(new[] { Entry("B", "Y"), Entry("C", "X"), Entry("A", "Z") });
            var list = new PriorTransferListViewModel(new UnityContainer(), ea, history, Ts);
            // Reads the list's displayed order as old computer names, so each assertion below
            // shows the effect of one change.
            string[] OldNames() => list.FilteredTransfers.Select(t => t.OldMachineName).ToArray();

            // Before any sort is chosen, the list keeps the collection's insertion order.
            Assert.Equal(new[] { "B", "C", "A" }, OldNames());
            list.SortIndex = (int)PriorTransferListViewModel.SortOrder.OldComputerName;
            Assert.Equal(new[] { "A", "B", "C" }, OldNames());
            list.IsSortReversed = true;
            Assert.Equal(new[] { "C", "B", "A" }, OldNames());
            // Reversal stays on, so the new names Y, X, Z sort descending to Z, Y, X, which gives
            // old names A, B, C.
            list.SortIndex = (int)PriorTransferListViewModel.SortOrder.NewComputerName;
            Assert.Equal(new[] { "A", "B", "C" }, OldNames());

            // What an entry's Remove does once the user says Yes.
            Assert.True(history.RemovePriorTransfer(history.PriorTransfers[0]));

            // Removing the first entry, B to Y, leaves Z (old A) and X (old C) in reversed
            // new-name order, and both counts drop to two.
            Assert.Equal(new[] { "A", "C" }, OldNames());
            Assert.Equal(2, list.NumTotalTransfers);
            Assert.Equal(2, list.NumDisplayedTransfers);
        }

        [Fact]
        public void AnOldHistoryFileStaysWhenItsConversionCannotBeSaved()
        {
            var oldFile = Path.Combine(_folder, "TransferHistory.dat");
            using (var stream = File.Create(oldFile))
            {
                // An empty list written with DataContractSerializer is enough to count as an old
                // history file.
                new DataContractSerializer(typeof(List<PriorTransferModel>)).WriteObject(stream, new List<PriorTransferModel>());
            }
            // A folder where the XML history goes: it cannot be read, so the old file is converted, and it
            // cannot be written.
            Directory.CreateDirectory(Path.Combine(_folder, "TransferHistory.xml"));

            // Construction alone triggers the conversion, and the test fails if the failed save
            // escapes as an exception.
            new PriorTransferCollection(new EventAggregator(), new Configuration(_folder), Ts);

            // Nothing replaced the old file, so it must still be there.
            Assert.True(File.Exists(oldFile));
        }
    }
}
