/*
 * Keeps one TransferViewModel for each transfer model, plus a filtered and sorted copy of that
 * list for display. The constructor wraps every model from GetTransferList and subscribes on the
 * UI thread to add, remove and tab-changed events, so the collections change on that thread. An
 * added model is appended to Transfers and Filter then rebuilds FilteredTransfers, which Sort
 * reorders in place. A removed model is taken out of both collections and disposed. Changing the
 * sort index, sort direction or filter index re-sorts or re-filters.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Elretra.Pcmover.ClientEngine;
using Elretra.Tools.Helpers;
using Unity;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using TransferManager.Infrastructure;
using TransferManager.Infrastructure.ComputerUiEvents;
using TransferManager.Infrastructure.UiEvents;
using TransferManager.PcmMonitors.Computers;
using static TransferManager.PcmMonitors.PcmMonitorEvents;
using TransferManager.PcmMonitors.Transfers;

namespace TransferManager.Transfers.ViewModels
{
    public class TransferListViewModel : BindableBase, ITabActiveAware
    {
        #region Fields

        /// <summary>
        /// FilterIndex is cast straight to this enum, so the declared order fixes which index picks
        /// which filter; index -1 is mapped to All.
        /// </summary>
        public enum FilterOptions
        {
            All,
            ControlledHere,
            ControlledElsewhere,
            Uncontrolled
        }

        /// <summary>
        /// SortIndex is cast straight to this enum in declared order; None leaves the current order
        /// as it is, and index -1 is mapped to None.
        /// </summary>
        public enum SortOrder
        {
            None,
            TimeStarted,
            OldComputerName,
            NewComputerName,
            Progress,
            Control
        }

        /// <summary>
        /// The selection is kept apart from the raw index so that index changes mapping to the same
        /// selection, such as -1 then 0, do not trigger another sort or filter.
        /// </summary>
        private SortOrder _sortSelection;
        private int _sortIndex;
        private bool _isSortReversed;
        private FilterOptions _filterSelection;
        private int _filterIndex;
        private TransferViewModel _selectedTransfer;
        private bool _isActive;

        public int NumTotalTransfers => Transfers.Count;

        /// <summary>
        /// Holds every view model; it is the source Filter reads from and the only list
        /// FindTransfer searches.
        /// </summary>
        public ObservableCollection<TransferViewModel> Transfers { get; } = new ObservableCollection<TransferViewModel>();

        private ObservableCollection<TransferViewModel> _filteredTransfers = new ObservableCollection<TransferViewModel>();
        /// <summary>
        /// Each Filter call replaces this collection and raises PropertyChanged for it, but Sort
        /// reorders it in place and RemoveTransferViewModel removes from it directly.
        /// </summary>
        public ObservableCollection<TransferViewModel> FilteredTransfers
        {
            get { return _filteredTransfers; }
            private set
            {
                SetProperty(ref _filteredTransfers, value);
            }
        }

        public int NumDisplayedTransfers => FilteredTransfers?.Count ?? 0;

        #endregion

        private readonly IUnityContainer _container;
        private readonly LlTraceSource _ts;
        private readonly IEventAggregator _eventAggregator;

        #region Constructors

        public TransferListViewModel()
        {
            Init();
        }

        public TransferListViewModel(IUnityContainer container, IEventAggregator eventAggregator, TransferModelCollection transfers, LlTraceSource ts)
        {
            _eventAggregator = eventAggregator;
            _container = container;
            _ts = ts;
            Init();
            // ThreadOption.UIThread makes these handlers run on the UI thread, where the bound
            // ObservableCollections are changed.
            _eventAggregator.GetEvent<TransferModelAdded>().Subscribe(OnTransferModelAdded, ThreadOption.UIThread);
            _eventAggregator.GetEvent<TransferModelRemoved>().Subscribe(OnTransferModelRemoved, ThreadOption.UIThread);
            _eventAggregator.GetEvent<TransferTabChanged>().Subscribe(OnTransferTabChanged, ThreadOption.UIThread);

            // Each existing model goes through AddTransferViewModel, so Filter and Sort run once
            // per model while the list is built.
            foreach (var transfer in transfers.GetTransferList())
            {
                AddTransferViewModel(new TransferViewModel(_container, _eventAggregator, transfer, ts));
            }
        }
        #endregion

        #region Event handlers

        private void OnTransferModelAdded(TransferModel transferModel)
        {
            // Publishes false on ShowComputerList, the opposite of NewTransferExecute, before the
            // new transfer is added.
            _eventAggregator.GetEvent<ShowComputerList>().Publish(false);
            var trans = new TransferViewModel(_container, _eventAggregator, transferModel, _ts);
            AddTransferViewModel(trans);
        }

        private void AddTransferViewModel(TransferViewModel transfer)
        {
            _ts.TraceCaller($"{transfer}", "AddTransferViewModel");
            Transfers.Add(transfer);
            RaisePropertyChanged(nameof(NumTotalTransfers));
            // Rebuilding through Filter places the new item in its filtered and sorted position
            // instead of just appending it.
            Filter();
        }

        private void OnTransferModelRemoved(TransferModel transferModel)
        {
            // FindTransfer returns null when no view model wraps the model, and
            // RemoveTransferViewModel then does nothing.
            RemoveTransferViewModel(FindTransfer(transferModel));
        }

        private void RemoveTransferViewModel(TransferViewModel transfer)
        {
            if(transfer != null)
            {
                _ts.TraceCaller($"{transfer}", "RemoveTransferViewModel");
                Transfers.Remove(transfer);
                RaisePropertyChanged(nameof(NumTotalTransfers));
                // Removing an item keeps the others in order, so no re-filter or re-sort is needed
                // here.
                FilteredTransfers.Remove(transfer);
                RaisePropertyChanged(nameof(NumDisplayedTransfers));
                // Dispose runs after removal and detaches the view model from its model, master
                // monitor and drive transfer.
                transfer.Dispose();
            }
        }

        private TransferViewModel FindTransfer(TransferModel transferModel)
        {
            // Compares with ==, and the first match wins.
            return Transfers.FirstOrDefault(tvm => tvm.Transfer == transferModel);
        }
        #endregion

        #region Commands

        /// <summary>
        /// Shared by both constructors, so the commands exist even when the parameterless
        /// constructor is used.
        /// </summary>
        private void Init()
        {
            NewTransferCommand = new DelegateCommand(NewTransferExecute);
            OnViewClicked = new DelegateCommand(OnViewClickedCommand);
        }

        public DelegateCommand NewTransferCommand { get; set; }

        private void NewTransferExecute()
        {
            _eventAggregator.GetEvent<ShowComputerList>().Publish(true);
        }

        public DelegateCommand OnViewClicked { get; private set; }

        private void OnViewClickedCommand()
        {
            _eventAggregator.GetEvent<ShowServicesRegion>().Publish(true);
        }

        #endregion

        #region Properties

        public int SortIndex
        {
            get => _sortIndex;
            set
            {
                if (SetProperty(ref _sortIndex, value))
                {
                    // For example, index 3 gives OldComputerName and starts a sort, while moving
                    // from -1 to 0 changes the index but keeps None, so no sort runs. Values
                    // outside the enum fall to Sort's default branch and keep the current order.
                    var newSelection = (SortOrder)(value == -1 ? 0 : value);
                    if (_sortSelection != newSelection)
                    {
                        _sortSelection = newSelection;
                        Sort();
                    }
                }
            }
        }
        public bool IsSortReversed
        {
            get => _isSortReversed;
            set
            {
                // Reversal reuses the current sort key; with None the default branch of Sort never
                // calls SortBy, so the direction has no visible effect.
                if (SetProperty(ref _isSortReversed, value)) Sort();
            }
        }

        public int FilterIndex
        {
            get => _filterIndex;
            set
            {
                if (SetProperty(ref _filterIndex, value))
                {
                    // Out-of-range values reach Filter's default branch, which shows all
                    // transfers.
                    var newSelection = (FilterOptions)(value == -1 ? 0 : value);
                    if (_filterSelection != newSelection)
                    {
                        _filterSelection = newSelection;
                        Filter();
                    }
                }
            }
        }
        public TransferViewModel SelectedTransfer
        {
            get { return _selectedTransfer; }
            set
            {
                var old = _selectedTransfer;
                // The new selection is activated first and the previous one deactivated after it;
                // setting null only deactivates the old one.
                if (SetProperty(ref _selectedTransfer, value))
                {
                    if (_selectedTransfer != null) _selectedTransfer.IsActive = true;
                    if (old != null) old.IsActive = false;
                }
            }
        }

        #endregion

        #region ViewModel

        /// <summary>
        /// A new collection is always built from Transfers, so any earlier order is lost; the sort
        /// flag, which every call here leaves true, restores it.
        /// </summary>
        private void Filter(bool sort = true)
        {
            IEnumerable<TransferViewModel> filteredTransfers;
            switch (_filterSelection)
            {
                case FilterOptions.ControlledHere:
                    filteredTransfers = Transfers.Where(t => t.IsControlledHere);
                    break;
                case FilterOptions.ControlledElsewhere:
                    filteredTransfers = Transfers.Where(t => t.IsControlledElsewhere);
                    break;
                case FilterOptions.Uncontrolled:
                    filteredTransfers = Transfers.Where(t => t.IsNotControlled);
                    break;
                default:
                    filteredTransfers = Transfers;
                    break;
            }
            // Where is lazy, and this line runs it, so membership reflects each view model's
            // control state at this moment and changes only when Filter runs again.
            FilteredTransfers = new ObservableCollection<TransferViewModel>(filteredTransfers);
            if (sort) Sort();
            RaisePropertyChanged(nameof(NumDisplayedTransfers));
        }

        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                if (SetProperty(ref _isActive, value))
                {
                    // Only leaving the tab publishes anything: ShowPcmDetail with false. Becoming
                    // active publishes nothing.
                    if (!_isActive)
                    {
                        var e = _eventAggregator.GetEvent<ShowPcmDetail>();
                        e.Publish(false);
                    }
                }
            }
        }

        #endregion


        #region Sorting

        /// <summary>
        /// LINQ's OrderBy and OrderByDescending are stable, so ties keep their current relative
        /// order. The query is lazy and is only run by Sort's ToList.
        /// </summary>
        private IEnumerable<TransferViewModel> SortBy<TKey>(Func<TransferViewModel, TKey> keySelector)
        {
            return IsSortReversed ? 
                FilteredTransfers.OrderByDescending(keySelector) : 
                FilteredTransfers.OrderBy(keySelector);
        }

        /// <summary>
        /// Ranks control with the same precedence as the view model's CalculateControlledState: 0
        /// for a local drive transfer, 1 for a controller elsewhere, 2 for none. An ascending sort
        /// therefore lists controlled-here first.
        /// </summary>
        private int QuantifyControl(TransferViewModel t)
        {
            if (t.Transfer.DriveTransfer != null) return 0;
            if (t.Transfer.HasController) return 1;
            return 2;
        }

        private int QuantifyProgress(TransferViewModel t)
        {
            // Orders by the numeric value of the master monitor's analysis step.
            return (int)t.Transfer.Master.Analysis.Step;
        }

        private void Sort()
        {
            // An empty or one-item list needs no reordering.
            if (FilteredTransfers.Count < 2) return;

            IEnumerable<TransferViewModel> sorted;
            switch (_sortSelection)
            {
                case SortOrder.OldComputerName:
                    sorted = SortBy(x => x.OldMachineName);
                    break;
                case SortOrder.NewComputerName:
                    sorted = SortBy(x => x.NewMachineName);
                    break;
                case SortOrder.TimeStarted:
                    sorted = SortBy(t => t.StartTime);
                    break;
                case SortOrder.Control:
                    sorted = SortBy(QuantifyControl);
                    break;
                case SortOrder.Progress:
                    sorted = SortBy(QuantifyProgress);
                    break;
                default:
                    sorted = FilteredTransfers;
                    break;
            }

            // The sorted query reads FilteredTransfers itself, so it is copied first; enumerating
            // it while Move changes the collection would throw.
            var orderedList = sorted.ToList();
            var index = 0;
            foreach (var transfer in orderedList)
            {
                // Moving each item to its target slot keeps the same collection instance and
                // raises Move notifications instead of a reset. Example: [C,A,B] sorted to
                // [A,B,C]: A moves 1→0 giving [A,C,B], B moves 2→1 giving [A,B,C], C moves 2→2.
                FilteredTransfers.Move(FilteredTransfers.IndexOf(transfer), index++);
            }
        }
        #endregion


        private void OnTransferTabChanged(string title)
        {
            // Go find the transfer VM for the tab
            foreach (var xferVm in Transfers)
            {
                // Title matching ignores case. If several transfers share a title, the last one in
                // Transfers ends up selected. A one-computer transfer's tab is named after its
                // computer alone.
                var tabTitle = xferVm.Transfer.HasOnlyOne ? xferVm.Transfer.OnlyMachine.DisplayName : xferVm.Transfer.Title;
                if (string.Compare(tabTitle, title, StringComparison.CurrentCultureIgnoreCase) == 0)
                {
                    // Going through the SelectedTransfer setter also flips IsActive on the old and
                    // new view models; with no match the selection stays as it was.
                    SelectedTransfer = xferVm;
                }
            }
        }
    }
}
