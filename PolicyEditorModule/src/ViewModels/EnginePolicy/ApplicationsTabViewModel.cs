/*
 * Backs the engine-policy applications tab. It exposes the migrate-by-default flag, the
 * untested-migration setting and an editable list of application entries taken from the policy's
 * application-selection section. RefreshPage fills these from the live policy or a clone of the
 * unchanged policy. SetTabImage sets IsModified by comparing that section with its unchanged copy.
 * Entries are added or edited in a popup whose save command needs at least one identifying field,
 * and whose cancel either removes a new entry or restores the snapshot made when editing started.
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
    public class ApplicationsTabViewModel : TabViewModelBase
    {
        /// <summary>
        /// Edit snapshot. Null tells OnAppCanceledCommand that the popup is showing a newly added
        /// entry that should be removed on cancel.
        /// </summary>
        AppData _OriginalApplication;

        private bool _MigrateByDefault;

        private string _MigrateUntested;

        ObservableCollection<AppData> _Applications;

        AppData _SelectedApplication;

        bool _IsAppPopupOpen;

        /// <summary>
        /// Index of the selected entry in Applications, set by the view. Cancel restores the
        /// snapshot at this position, so it has to point at SelectedApplication while the popup is
        /// open.
        /// </summary>
        int _SelectedIndex;

        public ApplicationsTabViewModel(IUnityContainer container, IEventAggregator eventAggregator) : base(container, eventAggregator)
        {
            Title = Properties.Resources.AppTitleEngine;
            HelpHtml = Properties.Resources.EngAppHelp;
            HelpURL = Properties.Resources.EngAppHelpURL;
            HelpBottom = Properties.Resources.EngAppHelpBottom;

            OnAdd = new DelegateCommand(OnAddCommand, CanOnAddCommand);
            OnEdit = new DelegateCommand(OnEditCommand, CanOnEditCommand);
            OnRemove = new DelegateCommand(OnRemoveCommand, CanOnRemoveCommand);
            OnAppChanged = new DelegateCommand(OnAppChangedCommand, CanOnAppChangedCommand);
            OnAppCanceled = new DelegateCommand(OnAppCanceledCommand, CanOnAppCanceledCommand);
        }

        public bool MigrateByDefault
        {
            get { return _MigrateByDefault; }
            // The policy-backed setters pass the AppSel member name and section to
            // SetPolicyProperty together with the backing field.
            set { SetPolicyProperty(nameof(policy.enginePolicy.AppSel.MigrateByDefault), policy.enginePolicy.AppSel, ref _MigrateByDefault, value, "MigrateByDefault"); }
        }

        public string MigrateUntested
        {
            get { return _MigrateUntested; }
            set { SetPolicyProperty(nameof(policy.enginePolicy.AppSel.MigrateUntested), policy.enginePolicy.AppSel, ref _MigrateUntested, value, "MigrateUntested"); }
        }

        public ObservableCollection<AppData> Applications
        {
            get { return _Applications;  }
            set { SetPolicyProperty(nameof(policy.enginePolicy.AppSel.Applications), policy.enginePolicy.AppSel, ref _Applications, value, "Applications"); }
        }

        public AppData SelectedApplication
        {
            get { return _SelectedApplication; }
            set
            {
                // Edit and Remove need a selection and Add needs a closed popup, so this setter
                // and the IsAppPopupOpen setter re-raise CanExecuteChanged on all three.
                SetProperty(ref _SelectedApplication, value, "SelectedApplication");

                OnAdd.RaiseCanExecuteChanged();
                OnEdit.RaiseCanExecuteChanged();
                OnRemove.RaiseCanExecuteChanged();
            }
        }

        public bool IsAppPopupOpen
        {
            get { return _IsAppPopupOpen; }
            set
            {
                SetProperty(ref _IsAppPopupOpen, value, "IsAppPopupOpen");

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

        #region Commands

        public DelegateCommand OnAdd { get; set; }

        bool CanOnAddCommand()
        {
            return !IsAppPopupOpen;
        }
        void OnAddCommand()
        {
            // Clearing the snapshot marks the popup as an add. The new AppData is in the list
            // before the popup opens, so cancel has to remove it.
            _OriginalApplication = null;
            SelectedApplication = new AppData();
            Applications.Add(SelectedApplication);
            IsAppPopupOpen = true;
        }

        public DelegateCommand OnEdit { get; set; }

        bool CanOnEditCommand()
        {
            return (SelectedApplication != null) && !IsAppPopupOpen;
        }
        void OnEditCommand()
        {
            // Captures Id, Name, Publisher, Migrate and Modify, and these are the fields a cancel
            // puts back.
            _OriginalApplication = new AppData()
            {
                Id = SelectedApplication.Id,
                Name = SelectedApplication.Name,
                Publisher = SelectedApplication.Publisher,
                Migrate = SelectedApplication.Migrate,
                Modify = SelectedApplication.Modify
            };
            IsAppPopupOpen = true;
        }

        public DelegateCommand OnRemove { get; set; }

        bool CanOnRemoveCommand()
        {
            return ((SelectedApplication != null) && !IsAppPopupOpen);
        }
        void OnRemoveCommand()
        {
            // The list changes immediately, so the modified flag is recomputed here.
            Applications.Remove(SelectedApplication);
            SetTabImage();
        }

        public DelegateCommand OnAppChanged { get; private set; }

        bool CanOnAppChangedCommand()
        {
            return true;
        }
        void OnAppChangedCommand()
        {
            // Save is refused only when Id, Publisher and Name are all null, empty or whitespace.
            // For example, Id "", Publisher "  " and Name "" show the error, while Name "Viewer"
            // alone is enough to close the popup.
            if (string.IsNullOrWhiteSpace(SelectedApplication.Id) &&
                string.IsNullOrWhiteSpace(SelectedApplication.Publisher) &&
                string.IsNullOrWhiteSpace(SelectedApplication.Name))
            {
                WPFMessageBox.ShowDialogAsync(container, eventAggregator, Properties.Resources.AppEngEnterName, Properties.Resources.ERROR, PopupEvents.MBType.Normal, MessageBoxImage.None, MessageBoxResult.None).ConfigureAwait(false);
            }
            else
            {
                IsAppPopupOpen = false;
                SetTabImage();
            }
        }

        public DelegateCommand OnAppCanceled { get; private set; }

        bool CanOnAppCanceledCommand()
        {
            return true;
        }
        void OnAppCanceledCommand()
        {
            // An add is undone by removing the entry and clearing the selection. An edit is undone
            // by replacing the item at SelectedIndex with a new AppData copied from the snapshot.
            // IsModified is not recomputed on either path.
            if (_OriginalApplication == null)
            {
                Applications.Remove(SelectedApplication);
                SelectedApplication = null;
            }
            else
            {
                Applications[SelectedIndex] = new AppData()
                {
                    Id = _OriginalApplication.Id,
                    Migrate = _OriginalApplication.Migrate,
                    Modify = _OriginalApplication.Modify,
                    Name = _OriginalApplication.Name,
                    Publisher = _OriginalApplication.Publisher
                };
            }
            IsAppPopupOpen = false;
        }
        #endregion

        public override void RefreshPage(bool setDefault)
        { 
        
            // setDefault true reads from a clone of UnchangedPolicy, false from the live policy.
            // The application list is copied into a new ObservableCollection that holds the same
            // AppData items.
            DefaultPolicy pc = setDefault == true ? UnchangedPolicy.Clone() : policy;
            MigrateByDefault = pc.enginePolicy.AppSel.MigrateByDefault;
            MigrateUntested = pc.enginePolicy.AppSel.MigrateUntested;
            Applications = new ObservableCollection<AppData>(pc.enginePolicy.AppSel.Applications);
        }

        protected override void SetTabImage()
        {
            // Compares the whole AppSel section, so changes to either flag or to the list mark the
            // tab modified.
            IsModified = Changed(UnchangedPolicy.enginePolicy.AppSel, policy.enginePolicy.AppSel);
        }

    }
}
