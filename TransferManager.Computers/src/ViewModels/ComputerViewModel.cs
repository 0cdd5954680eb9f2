/*
 * Wraps one PcmMonitor as a row in the computer list and derives selection, uninstall and remove
 * availability from the monitor. IsSelectable follows Monitor.CanStartTransfer through
 * OnMonitorPropertyChanged. IsUninstallable is recomputed when the monitor state's LoadState or
 * State changes. IsRemovable is re-raised when a PcmMonitorTransferChanged event names this
 * monitor. Selection swaps the box image, uninstall asks for confirmation before sending the
 * loader command, and remove is published as a RemoveComputerRequest carrying the host name. The
 * transfer subscription is dropped in Dispose.
 */
using Elretra.Tools.Helpers;
using Elretra.Tools.Popups;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using System;
using System.ComponentModel;
using System.Windows;
using Unity;
using Prism.Regions;
using Elretra.PcmoverLoad.Contracts;
using TransferManager.Computers.AddedComputers;
using TransferManager.Computers.Properties;
using TransferManager.Infrastructure;
using static TransferManager.Infrastructure.DiscoveryEvents;
using TransferManager.MockServices;
using TransferManager.PcmMonitors;
using TransferManager.PcmMonitors.Computers;
using static TransferManager.PcmMonitors.PcmMonitorEvents;

namespace TransferManager.Computers.ViewModels
{
    public class ComputerViewModel : PcmMonitorViewModel
    {
        private static readonly string _deselectedImage = "/TransferManager.Computers;component/Assets/BoxLarge.png";
        private static readonly string _selectedImage = "/TransferManager.Computers;component/Assets/OKBoxLarge.png";

        private string _BoxUri;
        public string BoxUri
        {
            get => _BoxUri;
            set => SetProperty(ref _BoxUri, value);
        }

        private bool _isSelected;
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                // A row that cannot be selected is forced to false, so setting true on it has no
                // effect.
                if(!IsSelectable)
                {
                    value = false;
                }
                // The image changes only on a real change; for example, setting false on an
                // unselected row leaves BoxUri as Init set it.
                if(SetProperty(ref _isSelected, value))
                {
                    BoxUri = value ? _selectedImage : _deselectedImage;
                }
            }
        }

        private bool _isSelectable;
        public bool IsSelectable
        {
            get => _isSelectable;
            private set
            {
                if (SetProperty(ref _isSelectable, value))
                {
                    // Losing selectability also clears an existing selection, which resets the
                    // image.
                    if (!_isSelectable && IsSelected)
                    {
                        IsSelected = false;
                    }
                }
            }
        }

        private void CalculateIsSelectable()
        {
            IsSelectable = Monitor.CanStartTransfer;
        }

        private bool _isUninstallable;
        public bool IsUninstallable
        {
            get => _isUninstallable;
            set => SetProperty(ref _isUninstallable, value);
        }

        private void CalculateIsUninstallable()
        {
            IsUninstallable = DetermineIsUninstallable();
        }

        private bool DetermineIsUninstallable()
        {
            // Uninstall is not offered without a reachable loader or while the state is still
            // Unknown; otherwise only an UnInstalled load state allows it.
            if(!Monitor.IsLoaderAvailable)
            {
                return false;
            }
            // The monitor state stays Unknown while the monitor is still connecting.
            if (Monitor.MonitorState.State == PcmMonitorState.MonitorState.Unknown)
            {
                return false;
            }
            return Monitor.MonitorState.LoadState == LoadState.UnInstalled;
        }

        /// <summary>
        /// A row is removable only while its monitor has no transfer.
        /// </summary>
        public bool IsRemovable
        {
            get
            {
                return Monitor.Transfer == null;
            }
        }

        /// <summary>
        /// Design constructor: builds on a mock service and passes a null container and a null
        /// aggregator.
        /// </summary>
        [Obsolete("For design purposes only")]
        public ComputerViewModel()
            :base(new PcmMonitor(new PcmServiceModel(), MockPcmoverWcf.Create(), null, null, false), null, null)
        {
            Init();
        }

        public ComputerViewModel(PcmMonitor monitor, IUnityContainer container, IEventAggregator eventAggregator)
            :base(monitor, container, eventAggregator)
        {
            // Init must set the image first. IsSelected starts false, so its setter would not
            // change BoxUri, which would stay null.
            Init();
            Monitor.MonitorState.PropertyChanged += MonitorState_PropertyChanged;
            UninstallCommand = new DelegateCommand(OnUninstallCommand);
            OnSelectedCommand = new DelegateCommand(OnSelected);
            OnRemove = new DelegateCommand(OnRemoveExecute);
            _eventAggregator.GetEvent<PcmMonitorTransferChanged>().Subscribe(OnTransferChanged);
            // Both flags are computed once here, because the handlers only react to later changes.
            CalculateIsSelectable();
            CalculateIsUninstallable();
        }

        private void OnTransferChanged(PcmMonitor mon)
        {
            // The event is shared by every monitor, so only a reference match with this row's
            // monitor raises IsRemovable.
            if (mon == Monitor)
            {
                RaisePropertyChanged(nameof(IsRemovable));
            }
        }

        private void MonitorState_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Monitor.MonitorState.LoadState) ||
                e.PropertyName == nameof(Monitor.MonitorState.State))
            {
                CalculateIsUninstallable();
            }
        }

        protected override void OnMonitorPropertyChanged(PropertyChangedEventArgs e)
        {
            base.OnMonitorPropertyChanged(e);
            if (e.PropertyName == nameof(Monitor.CanStartTransfer))
            {
                CalculateIsSelectable();
            }
        }

        private void Init()
        {
            BoxUri = _deselectedImage;
        }

        #region UninstallCommand
        public DelegateCommand UninstallCommand { get; }

        /// <summary>
        /// Uninstall runs only after the user answers Yes on the confirmation dialog. The loader
        /// call goes through IssueLoadCommandsAsync, and a false result from UninstallLoader shows
        /// an error box.
        /// </summary>
        private async void OnUninstallCommand()
        {
            MessageBoxResult result = await WPFMessageBox.ShowDialogAsync(_container, _eventAggregator, Resources.UninstallWarning, string.Format(Resources.RUSure, DisplayName), PopupEvents.MBType.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.Yes)
            {
                Monitor.IssueLoadCommandsAsync(pcmoverLoad =>
                {
                    if (!pcmoverLoad.UninstallLoader())
                    {
                        WPFMessageBox.ShowDialogAsync(_container, _eventAggregator, "Unable to uninstall", "", PopupEvents.MBType.ok, MessageBoxImage.None);
                    }
                });
            }
        }
        #endregion UninstallCommand

        #region OnSelectedCommand
        public DelegateCommand OnSelectedCommand { get; }

        private void OnSelected()
        {
            IsSelected = !IsSelected;
        }

        #endregion OnSelectedCommand

        #region OnRemove
        public DelegateCommand OnRemove { get; }

        private void OnRemoveExecute()
        {
            // The command checks this as well, so a row with a transfer never publishes a removal
            // request.
            if (IsRemovable)
            {
                _eventAggregator.GetEvent<RemoveComputerRequest>().Publish(HostName);
            }
        }

        #endregion OnRemove

        protected override void Dispose(bool disposing)
        {
            // Unsubscribes only on the first Dispose; the null-conditional covers an absent
            // aggregator, since the design constructor passes null.
            if (!disposedValue)
            {
                _eventAggregator?.GetEvent<PcmMonitorTransferChanged>().Unsubscribe(OnTransferChanged);
            }
            base.Dispose(disposing);
        }
    }
}
