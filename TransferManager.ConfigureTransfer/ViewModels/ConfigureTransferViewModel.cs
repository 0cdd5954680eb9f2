using System.Collections.Generic;
using System.IO;
using Elretra.Pcmover.Contracts;
using PCmover.Infrastructure;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using TransferManager.Infrastructure;
using TransferManager.Infrastructure.UiEvents;
using TransferManager.PcmMonitors.Computers;
using TransferManager.PcmMonitors.Transfers;
using static TransferManager.PcmMonitors.PcmMonitorEvents;

namespace TransferManager.ConfigureTransfer.ViewModels
{
    /// <summary>
    /// The transfer to create from the computers selected in the computer list: which of two is the
    /// old and which the new computer (one selected computer is the only one), the serial number and
    /// e-mail the transfer is authorized with, and its policy. Create publishes it as a
    /// LaunchTransferRequest, which the computer list carries out.
    /// </summary>
    public class ConfigureTransferViewModel : BindableBase
    {
        private readonly IEventAggregator _eventAggregator;
        private IReadOnlyList<PcmMonitor> _monitors = new List<PcmMonitor>();
        private PcmMonitor _oldMachine;
        private PcmMonitor _newMachine;
        private string _serialNumber;
        private string _email;
        private string _policyPath;
        /// <summary>
        /// Set while the shell's policy picker answers this view's request; PolicySelected answers
        /// to other requesters are ignored.
        /// </summary>
        private bool _isPolicyChanging;

        public ConfigureTransferViewModel(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            CreateTransferCommand = new DelegateCommand(CreateTransfer, CanCreateTransfer);
            ChangePolicyCommand = new DelegateCommand(ChangePolicy);
            _eventAggregator.GetEvent<SelectedComputersChanged>().Subscribe(OnSelectedComputersChanged, ThreadOption.UIThread);
            _eventAggregator.GetEvent<PolicySelected>().Subscribe(OnPolicySelected, ThreadOption.UIThread);
        }

        /// <summary> The selected computers, in the computer list's order. </summary>
        public IReadOnlyList<PcmMonitor> Monitors
        {
            get => _monitors;
            private set
            {
                SetProperty(ref _monitors, value);
                RaisePropertyChanged(nameof(HasOne));
                RaisePropertyChanged(nameof(HasTwo));
                RaisePropertyChanged(nameof(OnlyMachine));
            }
        }

        public bool HasOne => Monitors.Count == 1;

        public bool HasTwo => Monitors.Count == 2;

        /// <summary> The computer of a one-computer transfer. </summary>
        public PcmMonitor OnlyMachine => HasOne ? Monitors[0] : null;

        /// <summary> Choosing the computer that is the new one makes the other one new: they swap. </summary>
        public PcmMonitor OldMachine
        {
            get => _oldMachine;
            set
            {
                var old = _oldMachine;
                if (SetProperty(ref _oldMachine, value))
                {
                    if (value != null && value == _newMachine)
                    {
                        NewMachine = old;
                    }
                    CreateTransferCommand.RaiseCanExecuteChanged();
                }
            }
        }

        /// <summary> Choosing the computer that is the old one makes the other one old: they swap. </summary>
        public PcmMonitor NewMachine
        {
            get => _newMachine;
            set
            {
                var old = _newMachine;
                if (SetProperty(ref _newMachine, value))
                {
                    if (value != null && value == _oldMachine)
                    {
                        OldMachine = old;
                    }
                    CreateTransferCommand.RaiseCanExecuteChanged();
                }
            }
        }

        public string SerialNumber
        {
            get => _serialNumber;
            set => SetProperty(ref _serialNumber, value);
        }

        public string Email
        {
            get => _email;
            set => SetProperty(ref _email, value);
        }

        /// <summary> The policy file of the transfer; the computer list's default policy until the user picks another. </summary>
        public string PolicyPath
        {
            get => _policyPath;
            private set
            {
                if (SetProperty(ref _policyPath, value))
                {
                    RaisePropertyChanged(nameof(PolicyFile));
                }
            }
        }

        public string PolicyFile => string.IsNullOrEmpty(PolicyPath) ? null : Path.GetFileName(PolicyPath);

        public DelegateCommand CreateTransferCommand { get; }

        public DelegateCommand ChangePolicyCommand { get; }

        /// <summary>
        /// A new selection: two computers start as old and new in the list's order, and the policy
        /// goes back to the default one.
        /// </summary>
        private void OnSelectedComputersChanged(SelectedComputersInfo info)
        {
            Monitors = info.Monitors;
            _oldMachine = HasTwo ? Monitors[0] : null;
            _newMachine = HasTwo ? Monitors[1] : null;
            RaisePropertyChanged(nameof(OldMachine));
            RaisePropertyChanged(nameof(NewMachine));
            PolicyPath = info.DefaultPolicyPath;
            CreateTransferCommand.RaiseCanExecuteChanged();
        }

        private bool CanCreateTransfer()
        {
            return HasOne || (HasTwo && OldMachine != null && NewMachine != null && OldMachine != NewMachine);
        }

        private void CreateTransfer()
        {
            var info = new LaunchTransferRequestInfo
            {
                Machines = HasTwo ? new TransferMonitors(OldMachine, NewMachine) : new TransferMonitors(OnlyMachine),
                AuthInfo = new AuthorizationRequestData { SerialNumber = SerialNumber, Email = Email },
                // Load gives no policy object for a file it cannot read; the path still names it.
                PolicyInfo = new PolicyInfo { PolicyPath = PolicyPath, Policy = DefaultPolicy.Load(PolicyPath) },
            };
            _eventAggregator.GetEvent<LaunchTransferRequest>().Publish(info);
        }

        /// <summary> Asks the shell's policy picker for the transfer's policy, starting from the current one. </summary>
        private void ChangePolicy()
        {
            _isPolicyChanging = true;
            _eventAggregator.GetEvent<PolicyRequested>().Publish(PolicyPath);
        }

        /// <summary> Null means the transfer uses no policy file. </summary>
        private void OnPolicySelected(PolicyFileName policy)
        {
            if (_isPolicyChanging)
            {
                PolicyPath = policy?.FilePath;
            }
            _isPolicyChanging = false;
        }
    }
}
