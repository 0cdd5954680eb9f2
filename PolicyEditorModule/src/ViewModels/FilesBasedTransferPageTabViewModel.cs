/*
 * Edits the filesBasedTransferPagePolicy section: a page-displayed flag, a transfer file name, a
 * three-state flag and a list of source/target/file transfers. Add puts a blank entry into the
 * list and opens the popup, while Edit snapshots the selected entry first. Closing the popup with
 * OnTransferChanged keeps the edits; OnTransferCancelled removes an added entry or restores the
 * snapshot. Opening the popup or changing the selection re-evaluates Add, Edit and Remove. After
 * the first RefreshPage, CheckAutoNavigation sets IsPageDisplayed to true whenever no transfer
 * file is set but at least one transfer exists.
 */
using ElretraPopups = Elretra.Tools.Popups;
using Unity;
using PCmover.Infrastructure;
using static PCmover.Infrastructure.DefaultPolicy;
using PolicyEditorModule.Properties;
using Prism.Commands;
using Prism.Events;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Animation;

namespace PolicyEditorModule.ViewModels
{
    public class FilesBasedTransferPageTabViewModel : TabViewModelBase
    {
        /// <summary>
        /// Becomes true at the end of the first RefreshPage and is never cleared, so setters called
        /// during that first refresh skip the auto-navigation check.
        /// </summary>
        private bool _RefreshComplete = false;
        /// <summary>
        /// Null means the popup was opened by Add; otherwise it holds the copy that Edit takes for
        /// a cancel to restore.
        /// </summary>
        private FileBasedTransferData _OriginalTransfer = null;

        public FilesBasedTransferPageTabViewModel(IUnityContainer container,
            IEventAggregator eventAggregator) : base(container, eventAggregator)
        {
            Title = Resources.FBTTitle;

            HelpHtml = Resources.UiFBTHelpTop;
            HelpURL = Resources.UiFBTHelpURL;
            HelpBottom = Resources.UiFBTHelpBottom;

            OnAdd = new DelegateCommand(OnAddCommand, CanOnAddCommand);
            OnEdit = new DelegateCommand(OnEditCommand, CanOnEditCommand);
            OnRemove = new DelegateCommand(OnRemoveCommand, CanOnRemoveCommand);
            OnTransferChanged = new DelegateCommand(OnTransferChangedCommand, CanOnTransferChangedCommand);
            OnTransferCancelled = new DelegateCommand(OnTransferCancelledCommand, CanOnTransferCancelledCommand);
        }


        #region Page Control Properties
        private bool _IsPageDisplayed;
        public bool IsPageDisplayed
        {
            get { return _IsPageDisplayed; }
            set
            {
                this.SetPolicyProperty(nameof(IsPageDisplayed), policy.filesBasedTransferPagePolicy,
                    ref _IsPageDisplayed, value, nameof(IsPageDisplayed));
            }
        }

        public bool CanAutoNavigate
        {
            get
            {
                // False only when the file name is blank and the list has entries; for example, an
                // empty file with 2 transfers gives false, and a null list gives true.
                return (string.IsNullOrWhiteSpace(FbtTransferFile) && Transfers?.Count > 0 ? false : true);
            }
        }
        #endregion


        #region FilesBasedTransferPage Properties
        private string _FbtTransferFile;
        public string FbtTransferFile
        {
            get { return _FbtTransferFile; }
            set
            {
                this.SetPolicyProperty(nameof(FbtTransferFile), policy.filesBasedTransferPagePolicy,
                    ref _FbtTransferFile, value, nameof(FbtTransferFile));
                CheckAutoNavigation();
            }
        }

        /// <summary>
        /// Has no backing field: the getter reads the policy directly and returns null when there
        /// is no policy.
        /// </summary>
        public bool? FbtOldSelected
        {
            get
            {
                if (policy != null)
                    return ConvertTristateToThreeState(policy.filesBasedTransferPagePolicy.FbtOldSelected);
                else
                    return null;
            }
            set
            {
                // The setter assumes a policy exists and recomputes IsModified right after
                // writing.
                policy.filesBasedTransferPagePolicy.FbtOldSelected = ConvertThreeStateToTristate(value);
                SetTabImage();
                RaisePropertyChanged(nameof(FbtOldSelected));
            }
        }


        private ObservableCollection<FileBasedTransferData> _Transfers;
        public ObservableCollection<FileBasedTransferData> Transfers
        {
            get { return _Transfers; }
            private set
            {
                // Stored under the policy name "TransferList"; only whole-list replacements pass
                // through here, while Add/Remove on the existing collection change it in place.
                this.SetPolicyProperty("TransferList", policy.filesBasedTransferPagePolicy,
                    ref _Transfers, value, nameof(Transfers));
                CheckAutoNavigation();
            }
        }
        #endregion

        #region Toolbox properties and commands
        private bool _IsTransferPopupOpen;
        public bool IsTransferPopupOpen
        {
            get { return _IsTransferPopupOpen; }
            set
            {
                // While the popup is open, Add, Edit and Remove are all disabled.
                SetProperty(ref _IsTransferPopupOpen, value);
                OnAdd.RaiseCanExecuteChanged();
                OnEdit.RaiseCanExecuteChanged();
                OnRemove.RaiseCanExecuteChanged();
                CheckAutoNavigation();
            }
        }

        private FileBasedTransferData _SelectedItem;
        public FileBasedTransferData SelectedItem
        {
            get { return _SelectedItem; }
            set
            {
                SetProperty(ref _SelectedItem, value);
                OnAdd.RaiseCanExecuteChanged();
                OnEdit.RaiseCanExecuteChanged();
                OnRemove.RaiseCanExecuteChanged();
            }
        }

        private int _SelectedIndex;
        public int SelectedIndex
        {
            get { return _SelectedIndex; }
            set
            {
                SetProperty(ref _SelectedIndex, value);
            }
        }

        private IList _SelectedValues;
        public IList SelectedValues
        {
            get { return _SelectedValues; }
            set
            {
                SetProperty(ref _SelectedValues, value);
                OnAdd.RaiseCanExecuteChanged();
                OnEdit.RaiseCanExecuteChanged();
                OnRemove.RaiseCanExecuteChanged();
            }
        }


        #region Commands
        public DelegateCommand OnAdd { get; set; }

        private bool CanOnAddCommand()
        {
            return !IsTransferPopupOpen;
        }

        private void OnAddCommand()
        {
            _OriginalTransfer = null;
            SelectedItem = new FileBasedTransferData();
            // The blank entry joins the list before the popup opens, so a cancel has to remove it
            // again.
            Transfers.Add(SelectedItem);
            IsTransferPopupOpen = true;
        }


        public DelegateCommand OnEdit { get; set; }

        private bool CanOnEditCommand()
        {
            // Editing needs exactly one selected row, even when SelectedItem is set.
            return SelectedItem != null && !IsTransferPopupOpen && SelectedValues.Count == 1;
        }

        private void OnEditCommand()
        {
            // A field-by-field copy, so later changes to the SelectedItem object leave the
            // snapshot intact.
            _OriginalTransfer = new FileBasedTransferData()
            {
                Source = SelectedItem.Source,
                Target = SelectedItem.Target,
                File = SelectedItem.File
            };
            IsTransferPopupOpen = true;
        }


        public DelegateCommand OnRemove { get; set; }

        private async void OnRemoveCommand()
        {
            // Removing several rows asks for confirmation and rebuilds the list through the
            // setter; removing a single row takes SelectedItem out in place without asking.
            if (SelectedValues.Count > 1)
            {
                MessageBoxResult result = await ElretraPopups.WPFMessageBox.ShowDialogAsync(container, eventAggregator, Resources.FBConfirmMultiple, Resources.CONFIRM, ElretraPopups.PopupEvents.MBType.YesNo, MessageBoxImage.None, MessageBoxResult.None);
                if (result == MessageBoxResult.Yes)
                {
                    List<FileBasedTransferData> newList = new List<FileBasedTransferData>(Transfers);
                    // Keeps only entries that are not among the selected values.
                    newList.RemoveAll(x => SelectedValues.Contains(x));
                    Transfers = new ObservableCollection<FileBasedTransferData>(newList);
                }
            }
            else
            {
                Transfers.Remove(SelectedItem);
            }
            // Runs even when the user answers No.
            SetTabImage();
            CheckAutoNavigation();
        }

        private bool CanOnRemoveCommand()
        {
            return SelectedItem != null && !IsTransferPopupOpen;
        }


        public DelegateCommand OnTransferChanged { get; private set; }

        private bool CanOnTransferChangedCommand()
        {
            return true;
        }

        private void OnTransferChangedCommand()
        {
            // An entry is rejected only when both Source and Target are empty; the error dialog is
            // not awaited and the popup stays open.
            if (string.IsNullOrEmpty(SelectedItem.Source) && string.IsNullOrEmpty(SelectedItem.Target))
            {
                ElretraPopups.WPFMessageBox.ShowDialogAsync(container, eventAggregator, Resources.FBInvalidEntry, Resources.ERROR, ElretraPopups.PopupEvents.MBType.OK, MessageBoxImage.None, MessageBoxResult.None).ConfigureAwait(false);
            }
            else
            {
                // Closing the popup re-enables the toolbox commands and re-checks auto-navigation.
                IsTransferPopupOpen = false;
                SetTabImage();
            }
        }


        public DelegateCommand OnTransferCancelled { get; private set; }

        private bool CanOnTransferCancelledCommand()
        {
            return true;
        }

        private void OnTransferCancelledCommand()
        {
            // The Add path removes its blank entry; the Edit path puts a new copy of the snapshot
            // at SelectedIndex.
            if (_OriginalTransfer == null)
            {
                Transfers.Remove(SelectedItem);
                SelectedItem = null;
            }
            else
            {
                Transfers[SelectedIndex] = new FileBasedTransferData()
                {
                    Source = _OriginalTransfer.Source,
                    Target = _OriginalTransfer.Target,
                    File = _OriginalTransfer.File
                };
            }
            IsTransferPopupOpen = false;
        }
        #endregion
        #endregion

        public override void RefreshPage(bool setDefault)
        {
            // setDefault true loads UnchangedPolicy, as used by the engine view's reset.
            DefaultPolicy pPol = (setDefault ? UnchangedPolicy : policy);

            // Page Control Properties
            IsPageDisplayed = pPol.filesBasedTransferPagePolicy.IsPageDisplayed;

            // FilesBasedTransferPage Properties
            FbtOldSelected = ConvertTristateToThreeState(pPol.filesBasedTransferPagePolicy.FbtOldSelected);
            FbtTransferFile = pPol.filesBasedTransferPagePolicy.FbtTransferFile;
            // Copies the policy list and its entries into a new collection, and the setter stores
            // that collection back into the policy.
            Transfers = new ObservableCollection<FileBasedTransferData>(pPol.filesBasedTransferPagePolicy.TransferList.Select(t => new FileBasedTransferData()
            {
                Source = t.Source,
                Target = t.Target,
                File = t.File
            }));

            // Toolbox Properties
            _RefreshComplete = true;
            CheckAutoNavigation();
        }

        protected override void SetTabImage()
        {
            IsModified = Changed(UnchangedPolicy?.filesBasedTransferPagePolicy, policy?.filesBasedTransferPagePolicy);
        }

        private void CheckAutoNavigation()
        {
            if (!_RefreshComplete)
                return;
            RaisePropertyChanged(nameof(CanAutoNavigate));
            // For example, a cleared file name with entries remaining forces the page to be
            // displayed.
            if (!CanAutoNavigate)
                IsPageDisplayed = true;
        }
    }
}
