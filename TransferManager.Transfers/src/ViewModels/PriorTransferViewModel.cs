/*
 * Row view model for one history entry. It exposes the wrapped PriorTransfer's machine names,
 * start time and formatted times for display, along with two commands. The reports command
 * publishes the entry's report folder through the event aggregator. The remove command asks for
 * confirmation and, on Yes, removes the entry from the shared collection and saves the history.
 */
using Unity;
using Prism.Commands;
using Prism.Mvvm;
using TransferManager.Infrastructure.UiEvents;
using System;
using System.Windows;
using Elretra.Tools.Popups;
using TransferManager.Transfers.Properties;
using Prism.Events;
using TransferManager.PcmMonitors;
using TransferManager.PcmMonitors.Transfers;

namespace TransferManager.Transfers.ViewModels
{
    public class PriorTransferViewModel : BindableBase, IDisposable
    {

        private readonly PriorTransferCollection _priorTransferCollection;
        private readonly IUnityContainer _container;
        private readonly IEventAggregator _eventAggregator;

        public PriorTransfer PriorTransfer { get; }

        /// <summary>
        /// EndTime still at DateTime.MinValue means no end was recorded, so only the start time is
        /// formatted.
        /// </summary>
        public string TimesText
        {
            get
            {
                return PriorTransfer.EndTime == DateTime.MinValue ?
                     string.Format(Resources.StartedAt, PriorTransfer.StartTime) :
                    string.Format(Resources.StartEndTime, PriorTransfer.StartTime, PriorTransfer.EndTime);
            }
        }

        public string OldMachineName => PriorTransfer.OldMachine.DisplayName;
        public string NewMachineName => PriorTransfer.NewMachine.DisplayName;
        public DateTime StartTime => PriorTransfer.StartTime;

        /// <summary>
        /// True only when both machine display names are non-empty.
        /// </summary>
        public bool HasTwo => !string.IsNullOrEmpty(OldMachineName) && !string.IsNullOrEmpty(NewMachineName);

        public DelegateCommand ReportsCommand { get; private set; }
        private void ReportsExecute()
        {
            _eventAggregator.GetEvent<ShowReports>().Publish(PriorTransfer.ReportFolder);
        }

        public string TransferTypeString => PriorTransfer.TransferType.ToDisplayString();

        public DelegateCommand RemoveCommand { get; set; }
        /// <summary>
        /// Declared async void as a command handler; the dialog is awaited, and any answer other
        /// than Yes leaves the history unchanged.
        /// </summary>
        private async void RemoveExecute()
        {
            var response = await WPFMessageBox.ShowDialogAsync(_container, _eventAggregator,
                string.Format(Resources.RemoveHistoryAreYouSure, NewMachineName),
                Resources.TransferHistoryTitle,
                PopupEvents.MBType.YesNo);
            if (response == MessageBoxResult.Yes)
            {
                _priorTransferCollection.RemovePriorTransfer(PriorTransfer);
                // The removal is written out at once by saving the whole history after the
                // collection changes.
                _priorTransferCollection.SaveTransferHistory();
            }
        }

        /// <summary>
        /// The error flag makes any call from compiled code fail to build; the body fills in sample
        /// data that needs no container, events or collection.
        /// </summary>
        [Obsolete("Constructor designed for design mode only", true)]
        public PriorTransferViewModel() 
        {
            // for designer mode only
            PriorTransfer = new PriorTransfer()
            {
                OldMachine = new PcmMonitors.Computers.ComputerNames() {
                    HostName = Resources.Old,
                    MachineName = Resources.Old,
                },
                NewMachine = new PcmMonitors.Computers.ComputerNames() {
                    HostName = Resources.New,
                    MachineName = Resources.New,
                },
                State = TransferResultEnum.Success,
                StartTime = DateTime.Now - TimeSpan.FromHours(1),
                EndTime = DateTime.Now - TimeSpan.FromMinutes(5),
                ReportFolder = "x"
            };
        }

        public PriorTransferViewModel(IUnityContainer container, IEventAggregator eventAggregator, PriorTransfer priorTransferModel, PriorTransferCollection priorTransferCollection)
        {
            _container = container;
            _eventAggregator = eventAggregator;
            PriorTransfer = priorTransferModel;
            _priorTransferCollection = priorTransferCollection;

            ReportsCommand = new DelegateCommand(ReportsExecute);
            RemoveCommand = new DelegateCommand(RemoveExecute);
        }
        /// <summary>
        /// Holds nothing to release, yet the list view model still calls Dispose on each removed
        /// row, so resources added here would be freed then.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public override string ToString() => 
            string.Format(Resources.PriorTransfer, PriorTransfer.ToString());
    }
}
