/*
 * Presents the computers reported by the PC monitors as a sortable, filterable list and turns the
 * user's selection into events that drive the transfer configuration view. Monitor events,
 * delivered on the UI thread, add or remove ComputerViewModel entries in Computers; each change
 * rebuilds FilteredComputers, re-sorts it in place and recounts the selection. Only selected
 * computers that pass the current filter count, and each change in that count is published with
 * the active policy path. The view model also launches transfers on request and keeps a default
 * policy path in the machine-wide registry, reading it once at construction and rewriting it
 * whenever it changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using Unity;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using TransferManager.PcmMonitors;
using TransferManager.PcmMonitors.Computers;
using static TransferManager.PcmMonitors.PcmMonitorEvents;
using TransferManager.PcmMonitors.Transfers;
using TransferManager.Computers.Views;
using TransferManager.Infrastructure;
using TransferManager.Infrastructure.UiEvents;
using Elretra.Tools.Helpers;
using Elretra.Tools.Popups;

namespace TransferManager.Computers.ViewModels
{
    public class ComputerListViewModel : BindableBase, ILoaded, ITabActiveAware
    {
        #region Private Variables

        private readonly IPcmoverWcf _pcmoverWcf;
        private readonly IRegionManager _regionManager;
        private readonly IUnityContainer _container;
        private readonly PcmMonitorCollection _pcmMonitors;
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// Set when this view model asks for a policy file, so that only the next PolicySelected
        /// reply changes the default policy path.
        /// </summary>
        private bool IsDefaultPolicyChanging = false;

        #endregion

        #region Public Properties
        /// <summary>
        /// Pack URIs of the header arrow images; SortImage picks up or down, and noIcon marks a
        /// column that is not the sort key.
        /// </summary>
        private static readonly String _upImage = "/TransferManager.Computers;component/Assets/up.png";
        private static readonly String _downImage = "/TransferManager.Computers;component/Assets/down.png";
        private static readonly String _noImage = "/TransferManager.Computers;component/Assets/noIcon.png";

        private bool _ShowComputers = false;
        public bool ShowComputers
        {
            get { return _ShowComputers; }
            private set { SetProperty(ref _ShowComputers, value); }
        }

        private int _numComputersSelected = 0;

        /// <summary>
        /// Counts only selected computers that pass the current filter; a changed count publishes
        /// the selection and refreshes the four visibility properties that depend on it.
        /// </summary>
        public int NumComputersSelected
        {
            get { return _numComputersSelected; }
            private set
            {
                if (SetProperty(ref _numComputersSelected, value))
                {
                    UpdateSelectedComputers();
                    RaisePropertyChanged(nameof(TransferVisibility));
                    RaisePropertyChanged(nameof(OneMachineVisibility));
                    RaisePropertyChanged(nameof(TwoMachineVisibility));
                    RaisePropertyChanged(nameof(TooManyMachineVisibility));                    
                }
            }
        }

        public int NumTotalComputers => Computers.Count;

        public ObservableCollection<ComputerViewModel> Computers { get; } = new ObservableCollection<ComputerViewModel>();

        private ObservableCollection<ComputerViewModel> _filteredComputers = new ObservableCollection<ComputerViewModel>();

        public ObservableCollection<ComputerViewModel> FilteredComputers
        {
            get { return _filteredComputers; }
            private set { SetProperty(ref _filteredComputers, value); }
        }

        public int NumDisplayedComputers => FilteredComputers.Count;

        /// <summary>
        /// Visible for one or two selected computers, the counts a transfer can be built from.
        /// </summary>
        public Visibility TransferVisibility
        {
            get
            {
                if ((NumComputersSelected == 1)
                    || (NumComputersSelected == 2))
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        public Visibility OneMachineVisibility
        {
            get
            {
                if (NumComputersSelected == 1)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        public Visibility TwoMachineVisibility
        {
            get
            {
                if (NumComputersSelected == 2)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        public Visibility TooManyMachineVisibility
        {
            get
            {
                if (NumComputersSelected > 2)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        #endregion

        #region SortOptions

        /// <summary>
        /// The numeric order matters: SortIndex casts a list index straight to this enum, so 0 is
        /// None, 1 is Name and 2 is InATransfer.
        /// </summary>
        public enum SortOrder
        {
            None,
            Name,
            InATransfer,
        }
        /// <summary>
        /// A reversed sort shows the up arrow and a normal sort the down arrow.
        /// </summary>
        string SortImage => IsSortReversed ? _upImage : _downImage;

        private SortOrder _sortSelection = SortOrder.None;

        SortOrder SortSelection
        {
            get { return _sortSelection; }
            // Choosing the current key again only flips the direction, and the IsSortReversed
            // setter re-sorts; a new key resets to ascending through the backing field, so no
            // extra sort or notification fires before the single Sort call.
            set
            {
                if (_sortSelection == value)
                {
                    // toggle but don't sort unneccessarily
                    IsSortReversed = !IsSortReversed;
                }
                else
                {
                    _sortSelection = value;
                    _isSortReversed = false;
                    Sort();
                }

                // After sorting, only the column that holds the sort key shows an arrow; the other
                // shows the empty image.
                switch (_sortSelection)
                {
                    default:
                        break;
                    case SortOrder.None:
                        ComputerListDirection = _noImage;
                        StateListDirection = _noImage;
                        break;
                    case SortOrder.Name:
                        ComputerListDirection = SortImage;
                        StateListDirection = _noImage;
                        break;
                    case SortOrder.InATransfer:
                        ComputerListDirection = _noImage;
                        StateListDirection = SortImage;
                        break;
                }
            }
        }

        private int _sortIndex;

        public int SortIndex
        {
            get { return _sortIndex; }
            set
            {
                // A value of -1, as a list reports when nothing is chosen, maps to None; for
                // example 2 becomes InATransfer and sorts by transfer state.
                if (SetProperty(ref _sortIndex, value))
                {
                    SortOrder so = (SortOrder)((value == -1) ? 0 : value);
                    if (_sortSelection != so)
                    {
                        _sortSelection = so;
                        Sort();
                    }
                }
            }
        }

        private bool _isSortReversed;

        public bool IsSortReversed
        {
            get { return _isSortReversed; }
            set
            {
                if (SetProperty(ref _isSortReversed, value))
                {
                    Sort();
                }
            }
        }

        /// <summary>
        /// Cast directly from FilterIndex, so the order must match the filter list: 0 All, 1
        /// InATransfer, 2 NotInATransfer.
        /// </summary>
        public enum FilterOptions
        {
            All,
            InATransfer,
            NotInATransfer,
        }

        private FilterOptions _filterSelection = FilterOptions.All;

        public int FilterIndex
        {
            get { return _filterIndex; }
            set
            {
                if (SetProperty(ref _filterIndex, value))
                {
                    // As with SortIndex, -1 falls back to All, and an unchanged option skips the
                    // rebuild.
                    var filterOption = (FilterOptions)((value == -1) ? 0 : value);
                    if (_filterSelection != filterOption)
                    {
                        _filterSelection = filterOption;
                        Filter();
                    }
                }
            }
        }


        private int _filterIndex;

        private string _ComputerListDirection;

        public string ComputerListDirection
        {
            get { return _ComputerListDirection; }
            set { SetProperty(ref _ComputerListDirection, value); }
        }

        private string _StateListDirection;
        public string StateListDirection
        {
            get { return _StateListDirection; }
            set { SetProperty(ref _StateListDirection, value); }
        }

        #endregion

        #region Data Members

        readonly TransferModelCollection _transferModels;
        readonly LlTraceSource _ts;

        /// <summary>
        /// Guards OnLoaded so the initial population from the monitor collection runs once.
        /// </summary>
        bool _hasLoaded;
        bool _isActive;

        private static string _policySettingsKeyPath = @"Software\Elretra\TransferManager\Settings";
        private static string _defaultPolicyPathValueName = "DefaultPolicyPath";

        #endregion

        #region Constructors

        /// <summary>
        /// Passing true makes any call from code a compile error; this constructor only sets up a
        /// mock service and the add command.
        /// </summary>
        [Obsolete("Constructor designed for design mode only", true)]
        public ComputerListViewModel()
        {
            _pcmoverWcf = MockServices.MockPcmoverWcf.Create();
            OnAddComputer = new DelegateCommand(OnAddComputerCommand);
        }

        #region Implementing Interfaces

        public ComputerListViewModel(
                IPcmoverWcf pcmoverWcf,
                IEventAggregator eventAggregator,
                IRegionManager regionManager,
                IUnityContainer container,
                PcmMonitorCollection pcmMonitors,
                TransferModelCollection transferModels,
                LlTraceSource ts)
        {
            _pcmoverWcf = pcmoverWcf;
            _regionManager = regionManager;
            _container = container;
            _eventAggregator = eventAggregator;
            _pcmMonitors = pcmMonitors;
            _transferModels = transferModels;
            _ts = ts;

            OnSort = new DelegateCommand<string>(OnSortCommand);

            OnAddComputer = new DelegateCommand(OnAddComputerCommand);

            // Loaded before the commands and subscriptions so the first published selection
            // already carries the stored default policy.
            _defaultPolicyPath = LoadDefaultPolicyPath();
            OnChangeDefaultPolicy = new DelegateCommand(OnChangeDefaultPolicyCommand, CanOnChangeDefaultPolicyCommand);

            // Every subscription uses ThreadOption.UIThread, so the handlers change the bound
            // collections on the UI thread whatever thread publishes the event.
            _eventAggregator.GetEvent<MachineInfoChanged>().Subscribe(OnMachineInfoChanged, ThreadOption.UIThread);
            _eventAggregator.GetEvent<PcmMonitorRemoved>().Subscribe(OnPcmMonitorRemoved, ThreadOption.UIThread);
            _eventAggregator.GetEvent<PcmMonitorTransferChanged>().Subscribe(OnTransferChanged, ThreadOption.UIThread);
            _eventAggregator.GetEvent<LaunchTransferRequest>().Subscribe(OnCreateTransferCommand, ThreadOption.UIThread);
            _eventAggregator.GetEvent<PolicySelected>().Subscribe(OnPolicySelected, ThreadOption.UIThread);
            _eventAggregator.GetEvent<PopulateComputerList>().Subscribe(OnPopulate, ThreadOption.UIThread);

            ComputerListDirection = _noImage;
            StateListDirection = _noImage;
        }


        /// <summary>
        /// Shows the list and runs the one-time population; OnLoaded ignores its view argument, so
        /// null is passed.
        /// </summary>
        private void OnPopulate()
        {
            ShowComputers = true;

            OnLoaded(null);
        }
        #endregion
        #endregion

        #region Public Methods

        /// <summary>
        /// Clearing IsSelected on each computer raises PropertyChanged, which recounts the
        /// selection; setting the count to 0 afterwards publishes the empty selection only if the
        /// count is not already 0.
        /// </summary>
        public void ResetProperties()
        {
            lock (Computers)
            {
                foreach (var computerVm in Computers)
                {
                    computerVm.IsSelected = false;
                }
            }

            NumComputersSelected = 0;
        }

        public void OnLoaded(UserControl view)
        {
            lock (Computers)
            {
                // Monitors without ThisMachineInfo are skipped here and are added later when
                // MachineInfoChanged fires for them.
                if (!_hasLoaded)
                {
                    IList<PcmMonitor> monitors = _pcmMonitors?.GetMonitorList();

                    if (monitors != null)
                    {
                        foreach (var monitor in monitors.Where(m => m.ThisMachineInfo != null))
                        {
                            OnMachineInfoChanged(monitor);
                        }
                    }
                }
                // Set even when no monitor list was available, so a later call does not retry.
                _hasLoaded = true;
            }
        }

        /// <summary>
        /// Locks on Computers like its callers; Monitor locks are re-entrant, so calling this while
        /// already holding the lock does not deadlock.
        /// </summary>
        ComputerViewModel FindComputerViewModelByHostName(PcmMonitor monitor)
        {
            string hostName = monitor.HostName;
            lock (Computers)
            {
                return Computers.FirstOrDefault(vm => vm.HostName == hostName);
            }            
        }

        ComputerViewModel FindComputerViewModelByMachineName(PcmMonitor monitor)
        {
            string machineName = monitor.MachineName;
            lock (Computers)
            {
                return Computers.FirstOrDefault(vm => vm.MachineName == machineName);
            }            
        }

        private void OnMachineInfoChanged(PcmMonitor monitor)
        {
            lock (Computers)
            {
                // A monitor matching an existing entry by host name or by machine name is ignored,
                // so each computer appears once and later info changes do not replace its view
                // model.
                if (FindComputerViewModelByHostName(monitor) != null)
                {
                    return;
                }

                if (FindComputerViewModelByMachineName(monitor) != null)
                {
                    return;
                }

                _ts?.TraceCaller("Creating Computer for " + monitor.HostName, nameof(OnMachineInfoChanged));

                var computerVm = new ComputerViewModel(monitor, _container, _eventAggregator);
                // Selection changes on each computer flow back through this handler to recount the
                // selection.
                computerVm.PropertyChanged += ComputerViewModel_PropertyChanged;
                Computers.Add(computerVm);
                RaisePropertyChanged(nameof(NumTotalComputers));

                // Rebuilding the filtered list also sorts it and recounts the selection, so the
                // new computer lands in its sorted place.
                Filter();
            }
        }

        private void RecalculateSelectedComputers()
        {
            int numSelected;
            // Counts over FilteredComputers rather than Computers, so a selected computer hidden
            // by the filter is not part of the selection.
            lock (FilteredComputers)
            {
                numSelected = FilteredComputers.Where(vm => vm.IsSelected).Count();
            }
            NumComputersSelected = numSelected;
        }

        /// <summary>
        /// Publishes the selected monitors with PolicyPath; the configuration panel is shown only
        /// when this tab is active and at least one computer is selected.
        /// </summary>
        private void UpdateSelectedComputers()
        {
            var info = new SelectedComputersInfo()
            {
                Monitors = FilteredComputers
                                    .Where(vm => vm.IsSelected)
                                    .Select(vm => vm.Monitor)
                                    .ToList(),

                DefaultPolicyPath = PolicyPath,
            };

            _eventAggregator.GetEvent<SelectedComputersChanged>().Publish(info);
            _eventAggregator.GetEvent<ShowTransferConfiguration>().Publish(IsActive && (info.Monitors.Count > 0));
        }

        /// <summary>
        /// Tab activation republishes the current selection, so the configuration panel reappears;
        /// deactivation hides the panel without changing the selection.
        /// </summary>
        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                if (SetProperty(ref _isActive, value))
                {
                    if (_isActive)
                    {
                        UpdateSelectedComputers();
                    }
                    else
                    {
                        _eventAggregator.GetEvent<ShowTransferConfiguration>().Publish(false);
                    }
                }
            }
        }

        private void ComputerViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ComputerViewModel.IsSelected))
            {
                RecalculateSelectedComputers();
            }
        }

        /// <summary>
        /// Looks up the entry by host name only, removes it from both lists, recounts if it was
        /// selected, and disposes the removed view model.
        /// </summary>
        private void OnPcmMonitorRemoved(PcmMonitor monitor)
        {
            lock (Computers)
            {
                ComputerViewModel computerViewModel = FindComputerViewModelByHostName(monitor);

                if (computerViewModel != null)
                {
                    _ts.TraceCaller("Removing Computer for " + monitor.HostName, nameof(OnPcmMonitorRemoved));

                    Computers.Remove(computerViewModel);
                    RaisePropertyChanged(nameof(NumTotalComputers));

                    FilteredComputers.Remove(computerViewModel);
                    RaisePropertyChanged(nameof(NumDisplayedComputers));

                    if (computerViewModel.IsSelected)
                    {
                        RecalculateSelectedComputers();
                    }
                    computerViewModel.Dispose();
                }                
            }
        }

        /// <summary>
        /// Only the transfer-based filters depend on transfer state, so the All filter needs no
        /// rebuild.
        /// </summary>
        private void OnTransferChanged(PcmMonitor mon)
        {
            if ((_filterSelection == FilterOptions.InATransfer) || (_filterSelection == FilterOptions.NotInATransfer))
            {
                Filter();
            }
        }

        /// <summary>
        /// Builds a new collection each time, so the FilteredComputers setter notifies the view,
        /// which rebinds; Sort then reorders that new instance in place.
        /// </summary>
        private void Filter(bool sort = true)
        {
            if (_filterSelection == FilterOptions.All)
            {
                FilteredComputers = new ObservableCollection<ComputerViewModel>(Computers);
            }
            else
            {
                IEnumerable<ComputerViewModel> filteredList = null;
                switch (_filterSelection)
                {
                    case FilterOptions.InATransfer:
                        filteredList = Computers.Where(c => c.Monitor.Transfer != null);
                        break;
                    case FilterOptions.NotInATransfer:
                        filteredList = Computers.Where(c => c.Monitor.Transfer == null);
                        break;
                    default:
                        filteredList = Computers;
                        break;
                }

                FilteredComputers = new ObservableCollection<ComputerViewModel>(filteredList);
            }

            if (sort)
            {
                Sort();
            }

            RaisePropertyChanged(nameof(NumDisplayedComputers));
            // A selected computer the filter now hides no longer counts as selected.
            RecalculateSelectedComputers();
        }

        /// <summary>
        /// Sorts a snapshot of FilteredComputers by the key, descending when IsSortReversed is set;
        /// the result is enumerated lazily.
        /// </summary>
        private IEnumerable<ComputerViewModel> SortBy<TKey>(Func<ComputerViewModel, TKey> keySelector)
        {
            if (IsSortReversed)
            {
                return FilteredComputers.OrderByDescending(keySelector);
            }

            return FilteredComputers.OrderBy(keySelector);
        }

        /// <summary>
        /// Reorders FilteredComputers with Move instead of replacing it, so bound items stay in
        /// place and only their positions change.
        /// </summary>
        private void Sort()
        {
            if (FilteredComputers.Count < 2)
            {
                // nothing to sort
                return;
            }

            IEnumerable<ComputerViewModel> sorted;
            switch (_sortSelection)
            {
                case SortOrder.Name:
                    sorted = SortBy(c => c.DisplayName);
                    break;
                case SortOrder.InATransfer:
                    // The key is true when a computer has no transfer; since false sorts before
                    // true, computers in a transfer come first in ascending order.
                    sorted = SortBy(c => c.Monitor.Transfer == null);
                    break;
                // None keeps the current order.
                default:
                    return;
            }

            // ToList fixes the target order before any Move changes the collection being
            // reordered.
            var sortedList = sorted.ToList();

            // Each item moves to its final slot in turn; for example [C, A, B] becomes [A, C, B]
            // when A moves to 0, then [A, B, C] when B moves to 1, and C is already at 2.
            int i = 0;
            foreach (var item in sortedList)
            {
                FilteredComputers.Move(FilteredComputers.IndexOf(item), i++);
            }
        }

        /// <summary>
        /// A missing machine (null) does not block the transfer; a machine that cannot start one
        /// gets an error dialog, which is not awaited, and returns false.
        /// </summary>
        bool CanStartTransfer(PcmMonitor mon)
        {
            if (mon == null)
                return true;

            if (mon.CanStartTransfer)
                return true;

            // If we can't start a transfer on the machine, display an error to the user and return false.

            string error = string.Format(Properties.Resources.Error_CantStartTransfer, mon.DisplayName);
            WPFMessageBox.ShowDialogAsync(_container, _eventAggregator, error);
            return false;
        }

        #region Create Transfer
        private void OnCreateTransferCommand(LaunchTransferRequestInfo info)
        {
            try
            {
                PcmMonitor oldMon = info.Machines.OldMachine;
                PcmMonitor newMon = info.Machines.NewMachine;

                // Short-circuit evaluation checks the old machine first, so when it fails only one
                // error dialog is shown.
                if (!CanStartTransfer(oldMon) || !CanStartTransfer(newMon))
                    return;

                // A null result means the transfer collection would not create the transfer; the
                // user sees an error with its title and nothing is started.
                TransferModel transfer = _transferModels.AddTransfer(info.Machines);

                if (transfer == null)
                {
                    string error = string.Format(Properties.Resources.Error_CreateTransfer, info.Machines);
                    WPFMessageBox.ShowDialogAsync(_container, _eventAggregator, error, Properties.Resources.Error_CreateTransferTitle);
                    return;
                }
                transfer.StartNewTransfer(info);
                // Once the transfer starts, the selection is cleared so the configuration panel
                // hides and the list is ready for the next pair.
                ResetProperties();
            }
            catch (Exception x)
            {
                // Any failure while launching is traced and not rethrown, so the UI thread event
                // handler keeps running.
                _ts.TraceException(x);
            }
        }

        #endregion

        #region Commands

        public DelegateCommand<String> OnSort { get; }

        /// <summary>
        /// The parameter comes from the column header: "Computer" sorts by name, "State" by
        /// transfer state, and any other value is ignored.
        /// </summary>
        private void OnSortCommand(string what)
        {
            switch (what)
            {
                case "Computer":
                    SortSelection = SortOrder.Name;
                    break;
                case "State":
                    SortSelection = SortOrder.InATransfer;
                    break;
                default:
                    break;
            }
        }

        public DelegateCommand OnAddComputer { get; }

        private void OnAddComputerCommand()
        {
            // The popup is requested by view type through an event, not opened here.
            var info = new PopupEvents.ResolveInfo(typeof(AddComputerPopupView));
            _eventAggregator.GetEvent<PopupEvents.ShowPopup>().Publish(info);
        }

        /// <summary>
        /// Reads the stored default policy path from the machine-wide hive, opened read-only; a
        /// missing key or value, or any exception, yields an empty string.
        /// </summary>
        string LoadDefaultPolicyPath()
        {
            try
            {
                using (var subkey = Registry.LocalMachine.OpenSubKey(_policySettingsKeyPath, false))
                {
                    if (subkey != null)
                    {
                        object path = subkey.GetValue(_defaultPolicyPathValueName);
                        if (path != null)
                        {
                            return path.ToString();
                        }
                    }
                }
            }
            catch (Exception x)
            {
                _ts.TraceException(x);
            }
            return string.Empty;
        }

        /// <summary>
        /// CreateSubKey opens the key for writing, creating it if absent; any exception, such as
        /// lacking write access to the machine-wide hive, is traced, and the in-memory value stays
        /// as set.
        /// </summary>
        void SaveDefaultPolicyPath(string path)
        {
            try
            {
                using (var subkey = Registry.LocalMachine.CreateSubKey(_policySettingsKeyPath))
                {
                    if (subkey != null)
                    {
                        subkey.SetValue(_defaultPolicyPathValueName, path);
                    }
                }
            }
            catch (Exception x)
            {
                _ts.TraceException(x);
            }
        }


        /// <summary>
        /// Relative policy file names given to PolicyPath are resolved under this folder in the
        /// user's local application data.
        /// </summary>
        private readonly string _policyFolder = Path.Combine(
                                                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                                                    @"Elretra\PCmover");


        /// <summary>
        /// Falls back to DefaultPolicyPath when no path is set; the setter joins a file name with
        /// the policy folder but keeps null or empty as is, and since Path.Combine returns a rooted
        /// second argument unchanged, an absolute path is kept.
        /// </summary>
        public string PolicyPath
        {
            get { return string.IsNullOrEmpty(_policyPath) ? DefaultPolicyPath : _policyPath; }
            private set { SetProperty(ref _policyPath, string.IsNullOrEmpty(value) ? value : Path.Combine(_policyFolder, value)); }
        }

        public string DefaultPolicyPath
        {
            get { return _defaultPolicyPath; }
            set
            {
                // Every actual change is written to the registry at once, and the file-name
                // property is refreshed for the view.
                if (SetProperty(ref _defaultPolicyPath, value))
                {
                    SaveDefaultPolicyPath(_defaultPolicyPath);
                    RaisePropertyChanged(nameof(DefaultPolicyFile));
                }
            }
        }

        /// <summary>
        /// Shows only the file name of the default path; a path Path.GetFileName rejects yields an
        /// empty string, and a null path yields null.
        /// </summary>
        public string DefaultPolicyFile
        {
            get
            {
                try
                {
                    return Path.GetFileName(_defaultPolicyPath);
                }
                catch
                {
                    return string.Empty;
                }
            }
        }

        private string _policyPath;
        private string _defaultPolicyPath;


        public DelegateCommand OnChangeDefaultPolicy { get; private set; }

        private bool CanOnChangeDefaultPolicyCommand()
        {
            return true;
        }
        
        /// <summary>
        /// Marks the request so the reply in OnPolicySelected is applied to the default path, and
        /// sends the current default as the starting choice.
        /// </summary>
        private void OnChangeDefaultPolicyCommand()
        {
            IsDefaultPolicyChanging = true;
            _eventAggregator.GetEvent<PolicyRequested>().Publish(DefaultPolicyPath);
        }

        private void OnPolicySelected(PolicyFileName policyPath)
        {
            // A reply arriving while no request is pending is ignored.
            if (IsDefaultPolicyChanging)
            {
                if (policyPath != null)
                {
                    DefaultPolicyPath = policyPath.FilePath;
                }
                else
                {
                    // A null reply clears the default: the setter also tries to save, and
                    // ForgetPolicy then writes an empty string to the same registry value.
                    DefaultPolicyPath = null;
                    ForgetPolicy();
                }
            }
            // Cleared in every case, so only one reply follows each request.
            IsDefaultPolicyChanging = false;
        }
        /// <summary>
        /// Writes an empty string instead of deleting the value, so LoadDefaultPolicyPath later
        /// reads it back as an empty path; exceptions are dropped without tracing.
        /// </summary>
        private void ForgetPolicy()
        {
            try
            {
                using (var subkey = Registry.LocalMachine.CreateSubKey(_policySettingsKeyPath))
                {
                    if (subkey != null)
                    {
                        subkey.SetValue(_defaultPolicyPathValueName, "");
                    }
                }
            }
            catch (Exception)
            {
            }
        }


        #endregion

        #endregion
    }
}
