/*
 * Drives the popup that adds a computer by network name. The Add command first checks for an
 * existing monitor, then adds the name to the shared added-computer collection and waits on
 * aggregator events for the outcome. While IsAdding is true, the view model is subscribed to
 * MachineInfoChanged and InitialConnectionFailed. The first matching event, a cancel or a rejected
 * host name ends the attempt. Each of those paths sets the messages, removes the entry where one
 * was added, unsubscribes and clears IsAdding. Command availability follows IsAdding and
 * NetworkName through RaiseCanExecuteChanged.
 */
using System;
using Prism.Commands;
using Prism.Events;
using Elretra.Tools.Popups;
using System.Windows.Controls.Primitives;
using TransferManager.PcmMonitors;
using Elretra.Tools.Helpers;
using TransferManager.PcmMonitors.Computers;
using static TransferManager.PcmMonitors.PcmMonitorEvents;
using TransferManager.Computers.AddedComputers;
using TransferManager.Computers.Properties;

namespace TransferManager.Computers.ViewModels
{
    public class AddComputerPopupViewModel : PopupViewModelBase
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly AddedComputerCollection _addedComputers;
        private readonly PcmMonitorCollection _pcmMonitors;

        private string _networkName;
        private string _statusMessage;
        private string _errorMessage;
        private bool _isAdding;
        /// <summary>
        /// Guards Subscribe and Unsubscribe so the handlers are never attached twice and never
        /// detached when they are not attached.
        /// </summary>
        private bool _subscribed;
        /// <summary>
        /// The name captured when Add ran; events are matched against it, not against NetworkName,
        /// which the user may edit while the attempt is pending.
        /// </summary>
        private string _addingName;

        public string NetworkName
        {
            get => _networkName;
            set
            {
                // Only a real change re-queries Add, which needs a non-empty name.
                if (SetProperty(ref _networkName, value))
                {
                    AddCommand.RaiseCanExecuteChanged();
                }
            }
        }

        public string StatusMessage
        {
            get => _statusMessage;
            private set => SetProperty(ref _statusMessage, value);
        }

        public string ErrorMessage
        {
            get => _errorMessage;
            private set => SetProperty(ref _errorMessage, value);
        }
        
        public bool IsAdding
        {
            get => _isAdding;
            private set
            {
                // Re-queries all three commands: while adding, Add and Close are disabled and
                // Cancel is enabled, and afterwards the reverse, with Add also depending on
                // NetworkName.
                if (SetProperty(ref _isAdding, value))
                {
                    AddCommand.RaiseCanExecuteChanged();
                    CancelCommand.RaiseCanExecuteChanged();
                    CloseCommand.RaiseCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// Design-time constructor: the services and commands are left unset.
        /// </summary>
        [Obsolete("For design only")]
        public AddComputerPopupViewModel()
        {
        }

        public AddComputerPopupViewModel(IEventAggregator eventAggregator, AddedComputerCollection addedComputers, PcmMonitorCollection pcmMonitors)
        {
            _eventAggregator = eventAggregator;
            _addedComputers = addedComputers;
            _pcmMonitors = pcmMonitors;

            PopupData.Animation = PopupAnimation.Scroll;
            PopupData.IsBlackout = true;
            PopupData.UseOverlay = true;
            // Opens the popup as soon as the view model is built.
            PopupData.IsOpen = true;

            AddCommand = new DelegateCommand(ExecuteAdd, CanExecuteAdd);
            CancelCommand = new DelegateCommand(ExecuteCancel, CanExecuteCancel);
            CloseCommand = new DelegateCommand(ExecuteClose, CanExecuteClose);
        }

        void Subscribe()
        {
            if (!_subscribed)
            {
                _eventAggregator.GetEvent<MachineInfoChanged>().Subscribe(OnMachineInfoChanged);
                _eventAggregator.GetEvent<InitialConnectionFailed>().Subscribe(OnInitialConnectionFailed);
                _subscribed = true;
            }
        }

        void Unsubscribe()
        {
            if (_subscribed)
            {
                _eventAggregator.GetEvent<MachineInfoChanged>().Unsubscribe(OnMachineInfoChanged);
                _eventAggregator.GetEvent<InitialConnectionFailed>().Unsubscribe(OnInitialConnectionFailed);
                _subscribed = false;
            }
        }

        /// <summary>
        /// Ends an attempt whose first connection failed by reporting the error and removing the
        /// name from the added-computer collection.
        /// </summary>
        private void OnInitialConnectionFailed(PcmMonitor monitor)
        {
            if (!IsAdding)
            {
                return;
            }
            // Case-insensitive match, so a monitor for "pc1" answers an attempt typed as "PC1".
            if (string.Compare(monitor.HostName, _addingName, true) != 0)
            {
                // not for us
                return;
            }

            StatusMessage = string.Empty;
            ErrorMessage = string.Format(Resources.Error_CannotConnect, _addingName);
            _addedComputers.RemoveComputer(_addingName);
            Unsubscribe();
            IsAdding = false;
        }

        /// <summary>
        /// Ends an attempt once machine information arrives for the host being added.
        /// </summary>
        private void OnMachineInfoChanged(PcmMonitor monitor)
        {
            if (!IsAdding)
            {
                return;
            }
            if (string.Compare(monitor.HostName, _addingName, true) != 0)
            {
                // not for us
                return;
            }
            // Another monitor already reporting the same machine name means the host was reached
            // under a second name, so the new entry is a duplicate.
            // MachineName falls back to the host name when the loader gives no machine name.
            var monitors = _pcmMonitors.FindMonitorsByMachineName(monitor.MachineName);
            // Any count other than one, including zero, is treated as a duplicate. For example,
            // two monitors reporting "WS01" give 2, so the entry is removed and the duplicate
            // error is shown.
            if (monitors.Count != 1) // it will include the one we added
            {
                StatusMessage = string.Empty;
                ErrorMessage = string.Format(Resources.Error_DuplicateComputer, _addingName, monitor.MachineName);
                _addedComputers.RemoveComputer(_addingName);
            }
            else
            {
                StatusMessage = string.Format(Resources.Status_AddedSuccessfully, monitor.DisplayName);
                // Clearing the name also disables Add, through the NetworkName setter, until a new
                // name is typed.
                NetworkName = string.Empty;
            }
            Unsubscribe();
            IsAdding = false;
        }

        #region AddCommand

        public DelegateCommand AddCommand { get; private set; }

        private bool CanExecuteAdd()
        {
            return !IsAdding && !string.IsNullOrEmpty(NetworkName);
        }

        private void ExecuteAdd()
        {
            // Rejects a second Add while one attempt is still in progress.
            if (IsAdding)
            {
                return;
            }
            _addingName = NetworkName;

            // check if this monitor already exists
            if (_pcmMonitors.FindMonitorByHostName(_addingName) != null)
            {
                StatusMessage = string.Empty;
                ErrorMessage = string.Format(Resources.Error_HostAlreadyExists, _addingName);
                return;
            }

            ErrorMessage = string.Empty;
            StatusMessage = string.Format(Resources.AddComputerStatusMessage, _addingName);
            // IsAdding and the subscriptions are in place before AddComputer runs, so any event
            // raised for the host, even during the call, passes the handlers' IsAdding check.
            IsAdding = true;
            Subscribe();
            // A false result means the name was rejected; the attempt is rolled back without
            // calling RemoveComputer.
            if (!_addedComputers.AddComputer(_addingName))
            {
                StatusMessage = string.Empty;
                ErrorMessage = Resources.Error_InvalidHostName;
                Unsubscribe();
                IsAdding = false;
            }
        }

        #endregion AddCommand

        #region CancelCommand

        public DelegateCommand CancelCommand { get; private set; }

        private bool CanExecuteCancel()
        {
            return IsAdding;
        }

        private void ExecuteCancel()
        {
            if (!IsAdding)
            {
                return;
            }
            StatusMessage = string.Empty;
            ErrorMessage = string.Format(Resources.Error_Canceled, _addingName);
            // Cancel removes the name that was already added, so the collection keeps no entry for
            // the abandoned attempt.
            _addedComputers.RemoveComputer(_addingName);
            Unsubscribe();
            IsAdding = false;
        }

        #endregion CancelCommand

        #region CloseCommand

        public DelegateCommand CloseCommand { get; private set; }

        /// <summary>
        /// Close is unavailable while adding, so the popup cannot close while the handlers are
        /// still subscribed.
        /// </summary>
        private bool CanExecuteClose()
        {
            return !IsAdding;
        }

        private void ExecuteClose()
        {
            PopupData.IsOpen = false;
        }

        #endregion CloseCommand
    }
}
