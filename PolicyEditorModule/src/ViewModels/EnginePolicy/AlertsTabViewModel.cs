/*
 * Backs the engine-policy alerts tab by mirroring the alert section's name, email, message and
 * interactive flag into bindable properties and keeping an editable list of alert entries.
 * RefreshPage loads these values from either the live policy or a clone of the unchanged policy.
 * SetTabImage compares the unchanged and live alert sections to set IsModified. Adding or editing
 * an entry opens a popup. The popup's save command checks the email before closing, and cancel
 * either drops a newly added entry or restores a snapshot taken when editing began.
 */
using Unity;
using PCmover.Infrastructure;
using static PCmover.Infrastructure.EnginePolicy;
using Elretra.Tools.Popups;
using Prism.Commands;
using Prism.Events;
using System.Collections.ObjectModel;
using System.Windows;

namespace PolicyEditorModule.ViewModels.EnginePolicy
{
    public class AlertsTabViewModel : TabViewModelBase
    {
        /// <summary>
        /// Snapshot of the entry being edited. Null means the open popup belongs to a new entry,
        /// and OnAlertCanceledCommand uses this to choose between removing and restoring.
        /// </summary>
        AlertData _OriginalAlert;

        private string _Name;

        private string _Email;

        private string _Message;

        ObservableCollection<AlertData> _Alerts;

        AlertData _SelectedAlert;

        bool _IsAlertPopupOpen;

        /// <summary>
        /// Position of the selected entry in Alerts, set by the view. Cancel writes the restored
        /// copy back at this index, so it has to match SelectedAlert while the popup is open.
        /// </summary>
        int _SelectedIndex;

        bool _IsInteractiveEnabled;

        public AlertsTabViewModel(IUnityContainer container, IEventAggregator eventAggregator) : base(container, eventAggregator) 
        {
            Title = Properties.Resources.AlertsTitleEngine;
            HelpHtml = Properties.Resources.EngAlertsHelp;
            HelpURL = Properties.Resources.EngAlertsHelpURL;
            HelpBottom = Properties.Resources.EngAlertsHelpBottom;

            OnAdd = new DelegateCommand(OnAddCommand, CanOnAddCommand);
            OnEdit = new DelegateCommand(OnEditCommand, CanOnEditCommand);
            OnRemove = new DelegateCommand(OnRemoveCommand, CanOnRemoveCommand);
            OnAlertChanged = new DelegateCommand(OnAlertChangedCommand, CanOnAlertChangedCommand);
            OnAlertCanceled = new DelegateCommand(OnAlertCanceledCommand, CanOnAlertCanceledCommand);
        }

        public string Name
        {
            get { return _Name; }
            // Each policy-backed setter passes SetPolicyProperty the member name and owning policy
            // section along with the backing field. SelectedAlert, IsAlertPopupOpen and
            // SelectedIndex use plain SetProperty instead.
            set { SetPolicyProperty(nameof(policy.enginePolicy.Alerts.Name), policy.enginePolicy.Alerts, ref _Name, value, "Name"); }
        }

        public string Email
        {
            get { return _Email; }
            set { SetPolicyProperty(nameof(policy.enginePolicy.Alerts.Email), policy.enginePolicy.Alerts, ref _Email, value, "Email"); }
        }

        public string Message
        {
            get { return _Message; }
            set { SetPolicyProperty(nameof(policy.enginePolicy.Alerts.Message), policy.enginePolicy.Alerts, ref _Message, value, "Message"); }
        }

        public ObservableCollection<AlertData> Alerts
        {
            get { return _Alerts;  }
            set { SetPolicyProperty(nameof(policy.enginePolicy.Alerts.AlertList), policy.enginePolicy.Alerts, ref _Alerts, value, "Alerts"); }
        }

        public AlertData SelectedAlert
        {
            get { return _SelectedAlert; }
            set
            {
                // Add, Edit and Remove test the selection or the popup flag in their can-execute
                // checks, so this setter and the popup setter re-raise CanExecuteChanged to
                // refresh their enabled state.
                SetProperty(ref _SelectedAlert, value, "SelectedAlert");

                OnAdd.RaiseCanExecuteChanged();
                OnEdit.RaiseCanExecuteChanged();
                OnRemove.RaiseCanExecuteChanged();
            }
        }

        public bool IsAlertPopupOpen
        {
            get { return _IsAlertPopupOpen; }
            set
            {
                SetProperty(ref _IsAlertPopupOpen, value, "IsAlertPopupOpen");

                OnAdd.RaiseCanExecuteChanged();
                OnEdit.RaiseCanExecuteChanged();
                OnRemove.RaiseCanExecuteChanged();
            }

        }

        public int SelectedIndex
        {
            get { return _SelectedIndex; }
            set { SetProperty(ref _SelectedIndex, value, "SelectedIndex"); }
        }

        public bool IsInteractiveEnabled
        {
            get { return _IsInteractiveEnabled; }
            set { SetPolicyProperty(nameof(policy.enginePolicy.Alerts.EnableInteractive), policy.enginePolicy.Alerts, ref _IsInteractiveEnabled, value, "IsInteractiveEnabled"); }
        }

        #region Commands

        public DelegateCommand OnAdd { get; set; }

        bool CanOnAddCommand()
        {
            return !IsAlertPopupOpen;
        }
        /// <summary>
        /// The blank entry is appended before the popup opens, so it is already in the list while
        /// being filled in. Clearing the snapshot marks this as an add, so cancelling removes the
        /// entry again.
        /// </summary>
        void OnAddCommand()
        {
            _OriginalAlert = null;
            SelectedAlert = new AlertData();
            Alerts.Add(SelectedAlert);
            IsAlertPopupOpen = true;
        }

        public DelegateCommand OnEdit { get; set; }

        bool CanOnEditCommand()
        {
            return (SelectedAlert != null) && !IsAlertPopupOpen;
        }
        void OnEditCommand()
        {
            // Copies only Name, Email and Message, and these three fields are all that a cancel
            // restores.
            _OriginalAlert = new AlertData()
            {
                Name = SelectedAlert.Name,
                Email = SelectedAlert.Email,
                Message = SelectedAlert.Message
            };
            IsAlertPopupOpen = true;
        }

        public DelegateCommand OnRemove { get; set; }

        bool CanOnRemoveCommand()
        {
            return ((SelectedAlert != null) && !IsAlertPopupOpen);
        }
        /// <summary>
        /// Removal changes the list at once, so the modified flag is recomputed here rather than on
        /// a popup save.
        /// </summary>
        void OnRemoveCommand()
        {
            Alerts.Remove(SelectedAlert);
            SetTabImage();
        }

        public DelegateCommand OnAlertChanged { get; private set; }

        bool CanOnAlertChangedCommand()
        {
            return true;
        }
        void OnAlertChangedCommand()
        {
            // A null or empty email keeps the popup open and shows an error. Name and message are
            // not checked before the popup closes.
            if (string.IsNullOrEmpty(SelectedAlert.Email))
            {
                WPFMessageBox.ShowDialogAsync(container, eventAggregator, "Email address required", Properties.Resources.ERROR, PopupEvents.MBType.Normal, MessageBoxImage.None, MessageBoxResult.None).ConfigureAwait(false);
            }
            else
            {
                IsAlertPopupOpen = false;
                SetTabImage();
            }
        }

        public DelegateCommand OnAlertCanceled { get; private set; }

        bool CanOnAlertCanceledCommand()
        {
            return true;
        }
        void OnAlertCanceledCommand()
        {
            // With no snapshot the blank added entry is removed and the selection cleared.
            // Otherwise a new AlertData built from the snapshot replaces the item at
            // SelectedIndex; for example, cancelling an edit of the item at index 2 puts a fresh
            // copy of its old values back at index 2. IsModified is not recomputed on this path.
            if (_OriginalAlert == null)
            {
                Alerts.Remove(SelectedAlert);
                SelectedAlert = null;
            }
            else
            {
                Alerts[SelectedIndex] = new AlertData()
                {
                    Name = _OriginalAlert.Name,
                    Email = _OriginalAlert.Email,
                    Message = _OriginalAlert.Message
                };
            }
            IsAlertPopupOpen = false;
        }
        #endregion

        public override void RefreshPage(bool setDefault)
        { 
        
            // When setDefault is true the values come from a clone of UnchangedPolicy, otherwise
            // from the live policy. The list is copied into a new ObservableCollection, so the tab
            // gets its own collection holding the same items.
            DefaultPolicy pc = setDefault == true ? UnchangedPolicy.Clone() : policy;
            Name = pc.enginePolicy.Alerts.Name;
            Email = pc.enginePolicy.Alerts.Email;
            Message = pc.enginePolicy.Alerts.Message;
            IsInteractiveEnabled = pc.enginePolicy.Alerts.EnableInteractive;
            Alerts = new ObservableCollection<AlertData>(pc.enginePolicy.Alerts.AlertList);
        }

        protected override void SetTabImage()
        {
            // Compares the whole alert section of the unchanged policy with the live one.
            IsModified = Changed(UnchangedPolicy.enginePolicy.Alerts, policy.enginePolicy.Alerts);
        }

    }
}
