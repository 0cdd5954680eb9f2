/*
 * View model for the transfer history list. It wraps each PriorTransfer from the shared
 * PriorTransferCollection in a PriorTransferViewModel, keeps all of them in PriorTransfers, and
 * exposes a filtered, sorted subset in FilteredTransfers. The injecting constructor first
 * subscribes to added, removed and changed events, delivered on the UI thread, and then seeds the
 * list from the collection. Every add, change or filter choice rebuilds FilteredTransfers through
 * Filter, which then calls Sort. A new sort choice or direction only reorders the current filtered
 * collection in place.
 */
using TransferManager.Infrastructure.UiEvents;
using Elretra.Tools.Helpers;
using Unity;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using TransferManager.PcmMonitors;
using TransferManager.PcmMonitors.Transfers;

namespace TransferManager.Transfers.ViewModels
{
    public class PriorTransferListViewModel : BindableBase
    {
        /// <summary>
        /// SortIndex casts the combo box index straight to this enum, so index 1 is TimeStarted and
        /// 3 is NewComputerName; None leaves the filtered order as it was.
        /// </summary>
        public enum SortOrder
        {
            None,
            TimeStarted,
            OldComputerName,
            NewComputerName,
        }

        /// <summary>
        /// FilterIndex casts the combo box index straight to this enum, so index 0 is All and 7 is
        /// OlderThan7.
        /// </summary>
        public enum FilterOptions
        {
            All,
            Complete,
            Succeeded,
            Failed,
            Incomplete,
            Today,
            Past7,
            OlderThan7
        }

        /// <summary>
        /// Counts every wrapped entry, including those with state None that Filter never shows; it
        /// is computed, so its change notice is raised by hand after PriorTransfers changes.
        /// </summary>
        public int NumTotalTransfers => PriorTransfers.Count;

        public ObservableCollection<PriorTransferViewModel> PriorTransfers { get; } =
            new ObservableCollection<PriorTransferViewModel>();


        /// <summary>
        /// Replaced wholesale by each Filter call rather than cleared and refilled; Sort and
        /// RemoveTransferViewModel act on whichever instance is current.
        /// </summary>
        private ObservableCollection<PriorTransferViewModel> _filteredTransfers =
            new ObservableCollection<PriorTransferViewModel>();

        public ObservableCollection<PriorTransferViewModel> FilteredTransfers
        {
            get => _filteredTransfers;
            private set => SetProperty(ref _filteredTransfers, value);
        }

        /// <summary>
        /// Last applied sort choice, kept apart from _sortIndex so that -1 and 0, which both mean
        /// None, do not trigger a needless Sort.
        /// </summary>
        SortOrder _sortSelection = SortOrder.None;
        int _sortIndex;

        public int NumDisplayedTransfers
        {
            // Computed from the current filtered collection, so Filter and RemoveTransferViewModel
            // raise its change notice themselves.
            get => FilteredTransfers?.Count ?? 0;
        }

        public int SortIndex
        {
            get => _sortIndex;
            set
            {
                // when we get -1, index is hidden on title
                // it causes comboboox title to become blank
                if (SetProperty(ref _sortIndex, value))
                {
                    // Example: index -1 and index 0 both give SortOrder.None, so going from 0 to
                    // -1 updates _sortIndex but skips Sort.
                    var selection = (SortOrder)(value == -1 ? 0 : value);
                    if (_sortSelection != selection)
                    {
                        _sortSelection = selection;
                        Sort();
                    }
                }
            }
        }


        bool _isSortReversed;
        public bool IsSortReversed
        {
            get => _isSortReversed;
            set
            {
                // Reversal affects only the key-based orders; with SortOrder.None, Sort keeps the
                // current order either way.
                if( SetProperty(ref _isSortReversed, value))
                {
                    Sort();
                }
            }
        }


        int _filterIndex;

        public int FilterIndex
        {
            get => _filterIndex;
            set
            {
                if (SetProperty(ref _filterIndex, value))
                {
                    // Same mapping as SortIndex: -1 counts as FilterOptions.All, and Filter runs
                    // only when the resulting option differs from the one last applied.
                    var selection = (FilterOptions)(value == -1 ? 0 : value);
                    if (_filterSelection != selection)
                    {
                        _filterSelection = selection;
                        Filter();
                    }
                }
            }
        }

        PriorTransferViewModel _selectedTransfer;
        public PriorTransferViewModel SelectedTransfer
        {
            get => _selectedTransfer;
            set => SetProperty(ref _selectedTransfer, value);
        }

        /// <summary>
        /// History source: the initial list is read from it, and each row receives it so its remove
        /// command can delete the entry and save.
        /// </summary>
        public PriorTransferCollection TransferHistory { get; set; }

        private FilterOptions _filterSelection = FilterOptions.All;
        private readonly IUnityContainer _container;
        private readonly LlTraceSource _ts;
        private readonly IEventAggregator _eventAggregator;

        /// <summary>
        /// Only creates the command; no events are subscribed, no history is loaded, and the
        /// injected fields stay null.
        /// </summary>
        public PriorTransferListViewModel()
        {
            Init();
        }

        public PriorTransferListViewModel(IUnityContainer container, IEventAggregator eventAggregator, PriorTransferCollection priorTransferCollection, LlTraceSource ts)
        {
            _eventAggregator = eventAggregator;
            _container = container;
            TransferHistory = priorTransferCollection;
            _ts = ts;
            Init();

            // Subscriptions are made before the initial load, and UIThread delivery keeps every
            // change to the bound collections on the UI thread.
            _eventAggregator.GetEvent<PcmMonitorEvents.PriorTransferModelAdded>().Subscribe(OnPriorTransferModelAdded, ThreadOption.UIThread);
            _eventAggregator.GetEvent<PcmMonitorEvents.PriorTransferModelRemoved>().Subscribe(OnPriorTransferModelRemoved, ThreadOption.UIThread);
            _eventAggregator.GetEvent<PcmMonitorEvents.PriorTransferModelChanged>().Subscribe(OnPriorTransferModelChanged, ThreadOption.UIThread);

            // initial content of transfer list is everything PcmMonitor knows on startup
            foreach (var priorTransferModel in TransferHistory.PriorTransfers)
            {
                // Each initial entry takes the same path as a live add, so each one triggers a
                // full Filter and Sort.
                OnPriorTransferModelAdded(priorTransferModel);
            }
        }

        private void OnPriorTransferModelAdded(PriorTransfer priorTransferModel)
        {
            AddPriorTransferViewModel(new PriorTransferViewModel(_container, _eventAggregator, priorTransferModel, TransferHistory));
        }

        private void OnPriorTransferModelRemoved(PriorTransfer priorTransferModel)
        {
            // FindTransfer returns null when no row wraps the model, and RemoveTransferViewModel
            // then does nothing.
            RemoveTransferViewModel(FindTransfer(priorTransferModel));
        }

        private void OnPriorTransferModelChanged(PriorTransfer priorTransferModel)
        {
            // A changed state or date can move an entry in or out of the current filter, so the
            // whole filtered view is rebuilt.
            Filter();
        }

        private void AddPriorTransferViewModel(PriorTransferViewModel transfer)
        {
            _ts.TraceCaller($"{transfer}", nameof(AddPriorTransferViewModel));

            PriorTransfers.Add(transfer);
            RaisePropertyChanged(nameof(NumTotalTransfers));

            Filter();
        }

        private void RemoveTransferViewModel(PriorTransferViewModel transfer)
        {
            if (transfer !=null)
            {
                _ts.TraceCaller($"{transfer}", nameof(RemoveTransferViewModel));

                PriorTransfers.Remove(transfer);
                RaisePropertyChanged(nameof(NumTotalTransfers));

                // Removed from the current filtered collection directly instead of re-filtering,
                // which keeps the existing order; the row is then disposed.
                FilteredTransfers.Remove(transfer);
                RaisePropertyChanged(nameof(NumDisplayedTransfers));
                transfer.Dispose();
            }
        }

        private PriorTransferViewModel FindTransfer(PriorTransfer priorTransferModel)
        {
            // Matches by the == comparison on PriorTransfer and returns the first hit, or null.
            return PriorTransfers.FirstOrDefault(tvm => tvm.PriorTransfer == priorTransferModel);
        }

        private void Init()
        {
            OnViewClicked = new DelegateCommand(OnViewClickedCommand);
        }


        public DelegateCommand OnViewClicked { get; private set; }


        private void OnViewClickedCommand()
        {
            _eventAggregator.GetEvent<ShowServicesRegion>().Publish(true);
        }

        private void Filter(bool sort = true)
        {
            // Entries whose State is None are dropped before any option applies, so no filter, All
            // included, ever shows them.
            var filtered = PriorTransfers.Where(t => t.PriorTransfer.State != TransferResultEnum.None);

            switch (_filterSelection)
            {
                case FilterOptions.Complete:
                    filtered = filtered.Where(t => t.PriorTransfer.IsComplete);
                    break;
                case FilterOptions.Succeeded:
                    filtered = filtered.Where(t => t.PriorTransfer.State == TransferResultEnum.Success);
                    break;
                case FilterOptions.Failed:
                    filtered = filtered.Where(t => t.PriorTransfer.State == TransferResultEnum.Error);
                    break;
                case FilterOptions.Incomplete:
                    filtered = filtered.Where(t => !t.PriorTransfer.IsComplete);
                    break;
                case FilterOptions.Today:
                    // Compares calendar days only, so a transfer last dated late yesterday is
                    // excluded even if it was under 24 hours ago.
                    filtered = filtered.Where(t => t.PriorTransfer.LatestDate.Date == DateTime.Today);
                    break;
                case FilterOptions.Past7:
                    // Example: a latest date six days back gives Days 6 and is kept here; seven
                    // days back gives 7 and falls under OlderThan7, so the two options never
                    // overlap.
                    filtered = filtered.Where(t => (DateTime.Today - t.PriorTransfer.LatestDate.Date).Days < 7);
                    break;
                case FilterOptions.OlderThan7:
                    filtered = filtered.Where(t => (DateTime.Today - t.PriorTransfer.LatestDate.Date).Days >= 7);
                    break;
                default:
                    break;
            }

            // A new collection replaces the old one, so the setter raises FilteredTransfers and
            // bindings pick up the new instance; it starts in PriorTransfers order.
            FilteredTransfers = new ObservableCollection<PriorTransferViewModel>(filtered);

            if (sort)
            {
                Sort();
            }

            RaisePropertyChanged(nameof(NumDisplayedTransfers));
        }

        /// <summary>
        /// OrderBy and OrderByDescending are stable, so entries with equal keys keep their current
        /// relative order.
        /// </summary>
        private IEnumerable<PriorTransferViewModel> SortBy<TKey>(Func<PriorTransferViewModel, TKey> keySelector)
        {
            return IsSortReversed
                ? FilteredTransfers.OrderByDescending(keySelector)
                : FilteredTransfers.OrderBy(keySelector);
        }

        private void Sort()
        {
            if (FilteredTransfers.Count < 2) return;

            IEnumerable<PriorTransferViewModel> sorted;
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
                default:
                    // With no key the current order is kept, so the loop below moves each entry
                    // onto its own index.
                    sorted = FilteredTransfers;
                    break;
            }

            // Materialized first because the loop below moves items within FilteredTransfers,
            // which the lazy ordering would otherwise read while it changes.
            var transfers = sorted.ToList();

            int newIndex = 0;
            foreach (var t in transfers)
            {
                // Moves in place so the bound list gets move notices instead of a reset. Example:
                // current [A,B,C], sorted [C,A,B]; C moves from 2 to 0, giving [C,A,B], and A and
                // B are already at 1 and 2.
                FilteredTransfers.Move(FilteredTransfers.IndexOf(t), newIndex++);
            }

        }
    }
}
