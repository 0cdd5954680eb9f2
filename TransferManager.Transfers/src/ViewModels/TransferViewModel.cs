/*
 * Wraps one TransferModel for display and derives names, control state, spinner flag and status
 * text from the model, its master PcmMonitor and its drive transfer. It listens to PropertyChanged
 * on all three and recomputes the matching derived values in its handlers. The MasterMonitor and
 * DriveTransfer setters move the subscription from the old object to the new one, and Dispose sets
 * both to null and detaches from the model. Each command first marks this view model active and
 * then acts on the model or its machines, or publishes selection events.
 */
using System;
using System.ComponentModel;
using Elretra.Tools.Helpers;
using Unity;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using TransferManager.Infrastructure.UiEvents;
using TransferManager.PcmMonitors.Computers;
using static TransferManager.PcmMonitors.PcmMonitorEvents;
using TransferManager.PcmMonitors.Transfers;
using TransferManager.Transfers.Properties;

namespace TransferManager.Transfers.ViewModels
{
    public class TransferViewModel : BindableBase, IDisposable
    {
        #region Fields

        public LlTraceSource Ts { get; }


        /// <summary>
        /// Null when the model has no old machine; a change of OldMachine raises this and HasTwo
        /// again.
        /// </summary>
        public string OldMachineName => Transfer.OldMachine?.DisplayName;

        public string NewMachineName => Transfer.NewMachine?.DisplayName;

        public DateTime StartTime => Transfer.CreatedTime;

        public bool HasTwo => Transfer.HasTwo;

        public TransferModel Transfer { get; }

        private IDriveTransfer _driveTransfer;
        /// <summary>
        /// The setter detaches from the old instance and attaches to the new one; assigning the
        /// same instance returns early, which prevents a duplicate subscription.
        /// </summary>
        private IDriveTransfer DriveTransfer
        {
            get { return _driveTransfer; }
            set
            {
                if (_driveTransfer == value) return;
                if (_driveTransfer != null) _driveTransfer.PropertyChanged -= DriveTransfer_PropertyChanged;
                _driveTransfer = value;
                if (_driveTransfer != null) _driveTransfer.PropertyChanged += DriveTransfer_PropertyChanged;
            }
        }

        protected bool _isSpinnerActive;
        public bool IsSpinnerActive
        {
            get => _isSpinnerActive;
            set
            {
                // State depends on the spinner, because CalculateState shows the callbacks-pending
                // text only while the spinner is off.
                if (SetProperty(ref _isSpinnerActive, value)) CalculateState();
            }
        }

        private void CalculateSpinnerState()
        {
            var driveTransfer = DriveTransfer;
            // The spinner runs only when a drive transfer exists and its state is Transferring.
            IsSpinnerActive = driveTransfer != null && driveTransfer.State == DriveTransferState.Transferring;
        }

        protected bool _isActive;
        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                // The value is pushed to the current drive transfer only when it changes; the
                // DriveTransfer setter does not copy it to a drive transfer attached later.
                if (SetProperty(ref _isActive, value))
                {
                    var driveTransfer = DriveTransfer;
                    if (driveTransfer != null) driveTransfer.IsActive = _isActive;
                }
            }
        }

        public enum Controlled
        {
            Not, Here, Elsewhere
        }

        private readonly IUnityContainer _container;
        private readonly IEventAggregator _eventAggregator;
        private Controlled _controlledState;
        public Controlled ControlledState
        {
            get => _controlledState;
            set
            {
                // The text and three flags are computed from ControlledState and have no backing
                // fields, so each is raised here.
                if (SetProperty(ref _controlledState, value))
                {
                    Ts.TraceInformation($"ControlledState of {Transfer} = {value}");
                    RaisePropertyChanged(nameof(ControlledText));
                    RaisePropertyChanged(nameof(IsControlledHere));
                    RaisePropertyChanged(nameof(IsControlledElsewhere));
                    RaisePropertyChanged(nameof(IsNotControlled));
                }
            }
        }
        public string ControlledText
        {
            get
            {
                switch (ControlledState)
                {
                    case Controlled.Not:
                        return Resources.ControlledNot;
                    case Controlled.Here:
                        return Resources.ControlledHere;
                    case Controlled.Elsewhere:
                        return Resources.ControlledElsewhere;
                    default:
                        // Reached only for values outside the three declared members.
                        return null;
                }
            }
        }
        public bool IsControlledHere => ControlledState == Controlled.Here;
        public bool IsControlledElsewhere => ControlledState == Controlled.Elsewhere;
        public bool IsNotControlled => ControlledState == Controlled.Not;

        private void CalculateControlledState()
        {
            // A local drive transfer wins over HasController, the same precedence QuantifyControl
            // uses for sorting.
            if (Transfer.DriveTransfer != null) ControlledState = Controlled.Here;
            else ControlledState = Transfer.HasController ? Controlled.Elsewhere : Controlled.Not;
        }

        private string _state;
        public string State
        {
            get => _state;
            set
            {
                if (SetProperty(ref _state, value))
                {
                    Ts.TraceInformation($"Transfer state of {Transfer} = {value}");
                }
            }
        }

        /// <summary>
        /// Order of checks: an invalid model shows ControlledInvalid; a valid one with the spinner
        /// off and a pending callback or no running activity shows CallbacksPending; otherwise the
        /// master monitor's TransferState, null without a master. Example: valid, spinner off,
        /// IsActivityRunning false gives CallbacksPending even when no callback is pending. Any
        /// exception is traced and leaves an empty string.
        /// </summary>
        private void CalculateState()
        {
            try
            {
                if (Transfer.IsValid)
                {
                    if (!IsSpinnerActive)
                    {
                        if (Transfer.IsCallbackPending || !Transfer.IsActivityRunning)
                        {
                            State = TransferManager.PcmMonitors.Properties.Resources.CallbacksPending;
                            return;
                        }
                    }

                    // Also reached while the spinner is on, so an active drive transfer shows the
                    // monitor's state even when a callback is pending.
                    State = MasterMonitor?.TransferState;
                }
                else
                {
                    State = Resources.ControlledInvalid;
                }
            }
            catch (Exception e)
            {
                Ts.TraceException(e, nameof(CalculateState));
                State = string.Empty;
            }
        }

        private PcmMonitor _masterMonitor;
        private PcmMonitor MasterMonitor
        {
            get { return _masterMonitor; }
            set
            {
                if (_masterMonitor == value) return;
                if(_masterMonitor != null) _masterMonitor.PropertyChanged -= Master_PropertyChanged;
                _masterMonitor = value;
                if(_masterMonitor != null) _masterMonitor.PropertyChanged += Master_PropertyChanged;
                // The status text comes from the monitor, so replacing it, including with null,
                // recomputes State.
                CalculateState();
            }
        }

        #endregion

        #region Constructors
        /// <summary>
        /// Passing true makes any use of this constructor a compile error; it leaves Transfer and
        /// the trace source null.
        /// </summary>
        [Obsolete("Constructor designed for design mode only", true)]
        public TransferViewModel()
        {
            
        }

        public TransferViewModel(IUnityContainer container, IEventAggregator eventAggregator, TransferModel transferModel, LlTraceSource ts)
        {
            _container = container;
            _eventAggregator = eventAggregator;
            Ts = ts;

            // Transfer must be set before MasterMonitor, whose setter calls CalculateState, which
            // reads Transfer.
            Transfer = transferModel;
            Transfer.PropertyChanged += TransferModel_PropertyChanged;
            // Both setters subscribe to change events; Dispose clears both.
            MasterMonitor = Transfer.Master;
            DriveTransfer = Transfer.DriveTransfer;

            RemoveTransferCommand = new DelegateCommand(RemoveTransferExecute);
            TakeControlCommand = new DelegateCommand(TakeControlExecute);
            ResetCommand = new DelegateCommand(ResetExecute);
            SelectMonitorCommand = new DelegateCommand<PcmMonitor>(SelectMonitorExecute, SelectMonitorCanExecute);
            // The spinner is computed before State because CalculateState reads it; the spinner
            // setter only recalculates on a change, so the explicit CalculateState covers the case
            // where it stays false.
            CalculateSpinnerState();
            CalculateState();
            CalculateControlledState();
        }

        public void Dispose()
        {
            if(Transfer != null) Transfer.PropertyChanged -= TransferModel_PropertyChanged;
            DriveTransfer = null;
            // Clearing MasterMonitor runs CalculateState one last time.
            MasterMonitor = null;
        }

        public override string ToString()
        {
            return $"Live transfer {Transfer}";
        }
        #endregion

        #region Event handlers

        private void TransferModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(TransferModel.DriveTransfer):
                    // The subscription is moved to the new drive transfer first, so the spinner
                    // and control state read the current one.
                    DriveTransfer = Transfer.DriveTransfer;
                    CalculateSpinnerState();
                    CalculateControlledState();
                    break;
                case nameof(TransferModel.HasController):
                    CalculateControlledState();
                    break;
                case nameof(TransferModel.OldMachine):
                    RaisePropertyChanged(nameof(OldMachineName));
                    RaisePropertyChanged(nameof(HasTwo));
                    break;
                case nameof(TransferModel.NewMachine):
                    RaisePropertyChanged(nameof(NewMachineName));
                    RaisePropertyChanged(nameof(HasTwo));
                    break;
                case nameof(TransferModel.Master):

                    MasterMonitor = Transfer.Master;
                    break;
                case nameof(TransferModel.IsCallbackPending):
                case nameof(TransferModel.IsActivityRunning):
                case nameof(TransferModel.IsValid):
                    CalculateState();
                    break;
            }
        }

        private void Master_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(PcmMonitor.TransferState))
            {
                CalculateState();
            }
        }

        private void DriveTransfer_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // nameof gives "State", which matches the drive transfer's State change notification.
            if (e.PropertyName == nameof(DriveTransfer.State))
            {
                CalculateSpinnerState();
            }
        }
        #endregion

        #region Commands
        public DelegateCommand RemoveTransferCommand { get; private set; }

        private void RemoveTransferExecute()
        {
            IsActive = true;
            // Acts only when this machine holds a drive transfer; otherwise nothing happens beyond
            // activation.
            Transfer?.DriveTransfer?.Close();
        }

        public DelegateCommand TakeControlCommand { get; private set; }


        public bool TakeControlCanExecute()
        {
            // True only when no drive transfer exists here and no controller exists elsewhere. It
            // is not given to the DelegateCommand, so TakeControlExecute checks it itself.
            return Transfer != null && Transfer.DriveTransfer == null && !Transfer.HasController;
        }

        private void TakeControlExecute()
        {
            IsActive = true;
            if (!TakeControlCanExecute()) return;

            var info = new LaunchTransferRequestInfo
            {
                Machines = Transfer
            };
            Transfer.StartNewTransfer(info);
        }

        public DelegateCommand ResetCommand { get; private set; }

        private void ResetExecute()
        {
            IsActive = true;

            var xfer = Transfer;
            if (xfer == null) return;

            // Reset acts only on an invalid transfer. Each machine is reset once, even when old
            // and new are the same object, and the returned operations are not awaited.
            if (!xfer.IsValid)
            {
                var oldMachine = xfer.OldMachine;
                var newMachine = xfer.NewMachine;
                oldMachine?.ResetAsync();
                if (newMachine != null && newMachine != oldMachine)
                {
                    newMachine.ResetAsync();
                }
            }
        }

        public DelegateCommand<PcmMonitor> SelectMonitorCommand { get; private set; }

        public bool SelectMonitorCanExecute(PcmMonitor mon)
        {
            // Always true, so the command is enabled for any argument, including null.
            return true;
        }

        private void SelectMonitorExecute(PcmMonitor mon)
        {
            // Activation happens before the null check, so a null monitor still activates this
            // view model.
            IsActive = true;

            if (mon == null) return;
            // The detail view is shown first and the selected monitor is published after it.
            _eventAggregator?.GetEvent<ShowPcmDetail>().Publish(true);
            _eventAggregator?.GetEvent<PcmMonitorSelected>().Publish(mon);
        }
        #endregion
    }
}
