/*
 * Backs the engine-policy auto-run tab, which edits the policy's list of run entries. Each entry
 * has a name, file, parameters, timeout, trigger and timing. RefreshPage fills the list from the
 * live policy or a clone of the unchanged one, and SetTabImage compares that list with the
 * unchanged list to set IsModified. Entries are added or edited in a popup: save requires a name
 * and then a file, and cancel either removes a new entry or restores the snapshot taken when
 * editing began.
 */
using Unity;
using PCmover.Infrastructure;
using Elretra.Tools.Popups;
using Prism.Commands;
using Prism.Events;
using System.Collections.ObjectModel;
using System.Windows;

namespace PolicyEditorModule.ViewModels.EnginePolicy
{
    public class AutoRunTabViewModel : TabViewModelBase
    {
        /// <summary>
        /// Snapshot of the run entry under edit. Null marks the open popup as belonging to a
        /// freshly added entry.
        /// </summary>
        private DefaultPolicy.Run _Original;

        private ObservableCollection<DefaultPolicy.Run> _RunSettings;

        private DefaultPolicy.Run _SelectedRunItem;

        private bool _IsPopupOpen;

        /// <summary>
        /// Index of the selected run entry in RunSettings, set by the view. Cancel restores the
        /// snapshot at this position.
        /// </summary>
        private int _SelectedIndex;

        public AutoRunTabViewModel(IUnityContainer container, IEventAggregator eventAggregator) : base(container, eventAggregator)
        {
            Title = Properties.Resources.AutoRunTitle;
            HelpHtml = Properties.Resources.EngARHelp;
            HelpURL = Properties.Resources.EngARHelpURL;
            HelpBottom = Properties.Resources.EngARHelpBottom;

            OnAdd = new DelegateCommand(OnAddCommand, CanOnAddCommand);
            OnEdit = new DelegateCommand(OnEditCommand, CanOnEditCommand);
            OnDelete = new DelegateCommand<DefaultPolicy.Run>(OnDeleteCommand, CanOnDeleteCommand);
            OnSave = new DelegateCommand(OnSaveCommand, CanOnSaveCommand);
            OnCancel = new DelegateCommand(OnCancelCommand, CanOnCancelCommand);
        }

        public ObservableCollection<DefaultPolicy.Run> RunSettings
        {
            get { return _RunSettings; }
            // Unlike the other tabs, the owning object passed here is enginePolicy itself, since
            // AutoRun is a list directly on it.
            set { SetPolicyProperty(nameof(policy.enginePolicy.AutoRun), policy.enginePolicy, ref _RunSettings, value, "RunSettings");}
        }

        public DefaultPolicy.Run SelectedRunItem
        {
            get { return _SelectedRunItem; }
            set
            {
                // Delete and Edit need a selection and Add needs a closed popup, so both this
                // setter and IsPopupOpen re-raise CanExecuteChanged.
                SetProperty(ref _SelectedRunItem, value, "SelectedRunItem");

                OnDelete.RaiseCanExecuteChanged();
                OnEdit.RaiseCanExecuteChanged();
                OnAdd.RaiseCanExecuteChanged();
            }
        }

        public bool IsPopupOpen
        {
            get { return _IsPopupOpen; }
            set
            {
                SetProperty(ref _IsPopupOpen, value, "IsPopupOpen");

                OnDelete.RaiseCanExecuteChanged();
                OnEdit.RaiseCanExecuteChanged();
                OnAdd.RaiseCanExecuteChanged();
            }

        }

        public int SelectedIndex
        {
            get { return _SelectedIndex; }
            set { SetProperty(ref _SelectedIndex, value, "SelectedIndex"); }
        }

        #region Commands

        public DelegateCommand OnAdd { get; }

        bool CanOnAddCommand()
        {
            return !IsPopupOpen;
        }
        void OnAddCommand()
        {
            // The blank entry joins the list before the popup opens. A null snapshot lets cancel
            // know to remove it.
            _Original = null;
            SelectedRunItem = new DefaultPolicy.Run();
            RunSettings.Add(SelectedRunItem);
            IsPopupOpen = true;
        }

        public DelegateCommand OnEdit { get; }

        bool CanOnEditCommand()
        {
            return (SelectedRunItem != null) && !IsPopupOpen;
        }
        void OnEditCommand()
        {
            // All six fields are captured so a cancel can rebuild the entry exactly.
            _Original = new DefaultPolicy.Run()
            {
                File = SelectedRunItem.File,
                Name = SelectedRunItem.Name,
                Parameters = SelectedRunItem.Parameters,
                Timeout = SelectedRunItem.Timeout,
                Trigger = SelectedRunItem.Trigger,
                When = SelectedRunItem.When
            };
            IsPopupOpen = true;
        }

        public DelegateCommand<DefaultPolicy.Run> OnDelete { get; }

        bool CanOnDeleteCommand(DefaultPolicy.Run arg)
        {
            return (SelectedRunItem != null) && !IsPopupOpen;
        }
        /// <summary>
        /// The command parameter is not used; the entry removed is always SelectedRunItem.
        /// </summary>
        void OnDeleteCommand(DefaultPolicy.Run obj)
        {
            RunSettings.Remove(SelectedRunItem);
            SetTabImage();
        }

        public DelegateCommand OnSave { get; }

        bool CanOnSaveCommand()
        {
            return true;
        }
        void OnSaveCommand()
        {
            // Name is checked before File, so when both are blank only the name message is shown.
            // The popup stays open until both are filled in.
            if (string.IsNullOrWhiteSpace(SelectedRunItem.Name))
            {
                WPFMessageBox.ShowDialogAsync(container, eventAggregator, Properties.Resources.ARunEnterName, Properties.Resources.ERROR, PopupEvents.MBType.Normal, MessageBoxImage.None, MessageBoxResult.None).ConfigureAwait(false);
            }
            else if (string.IsNullOrWhiteSpace(SelectedRunItem.File))
            {
                WPFMessageBox.ShowDialogAsync(container, eventAggregator, Properties.Resources.RepEnterFilename, Properties.Resources.ERROR, PopupEvents.MBType.Normal, MessageBoxImage.None, MessageBoxResult.None).ConfigureAwait(false);
            }
            else
            {
                IsPopupOpen = false;
                SetTabImage();
            }
        }

        public DelegateCommand OnCancel { get; }

        bool CanOnCancelCommand()
        {
            return true;
        }
        void OnCancelCommand()
        {
            // An add is undone by removing the new entry. An edit is undone by writing a new Run
            // copied from the snapshot at SelectedIndex. IsModified is not recomputed here.
            if (_Original == null)
            {
                RunSettings.Remove(SelectedRunItem);
            }
            else
            {
                RunSettings[SelectedIndex] = new DefaultPolicy.Run()
                {
                    File = _Original.File,
                    Name = _Original.Name,
                    Parameters = _Original.Parameters,
                    Timeout = _Original.Timeout,
                    Trigger = _Original.Trigger,
                    When = _Original.When
                };
            }
            IsPopupOpen = false;
        }
        #endregion

        public override void RefreshPage(bool setDefault)
        {
            // setDefault true copies from a clone of UnchangedPolicy, otherwise from the live
            // policy, into a new ObservableCollection holding the same Run items.
            DefaultPolicy pc = setDefault == true ? UnchangedPolicy.Clone() : policy;
            RunSettings = new ObservableCollection<DefaultPolicy.Run>(pc.enginePolicy.AutoRun);
        }

        protected override void SetTabImage()
        {
            IsModified = Changed(UnchangedPolicy.enginePolicy.AutoRun, policy.enginePolicy.AutoRun);
        }

    }
}
