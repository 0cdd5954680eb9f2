/*
 * Edits the select-image part of the policy, which is either one drive (SiSingleSelected with
 * SiSingleDrive) or a list of virtual-to-physical folder mappings. Adding or editing a mapping
 * fills VirtualPath and PhysicalPath in a popup. OK normalizes bare drive letters, then updates
 * the edited mapping or appends a new one. As on the other tabs, CheckAutoNavigation forces the
 * page to be shown once the current mode has nothing to apply, and SetTabImage compares the live
 * policy with UnchangedPolicy.
 */
using Elretra.Pcmover.Contracts;
using Elretra.Tools.Popups;
using Unity;
using Prism.Commands;
using Prism.Events;
using PolicyEditorModule.Properties;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;

namespace PolicyEditorModule.ViewModels
{
    public class SelectImagePageTabViewModel : TabViewModelBase
    {
        public SelectImagePageTabViewModel(IUnityContainer container, IEventAggregator eventAggregator) : base(container, eventAggregator)
        {
            Title = Resources.SITitle;

            HelpHtml = Resources.UiSIHelpTop;
            HelpURL = Resources.UiSIHelpURL;
            HelpBottom = Resources.UiSIHelpBottom;

            OnAddMultiple = new DelegateCommand(OnAddMultipleCommand, CanOnAddMultipleCommand);
            OnOK = new DelegateCommand(OnOKCommand, CanOnOKCommand);
            OnCancel = new DelegateCommand(OnCancelCommand, CanOnCancelCommand);
            OnDriveDeleted = new DelegateCommand(OnDriveDeletedCommand, CanOnDriveDeletedCommand);
            OnEditMapping = new DelegateCommand(OnEditMappingCommand, CanOnEditMappingCommand);
        }

        #region public properties
        public bool IsPageDisplayed
        {
            get => _IsPageDisplayed;
            set => SetPolicyProperty(nameof(IsPageDisplayed), policy.selectImagePagePolicy, ref _IsPageDisplayed, value);
        }

        /// <summary>
        /// In single mode a non-blank drive is required; otherwise at least one folder mapping. For
        /// example, single mode with drive "D:" gives true even with no mappings.
        /// </summary>
        public bool CanAutoNavigate
            => (!SiSingleSelected && FolderMappings?.Count > 0) || (SiSingleSelected && !string.IsNullOrWhiteSpace(_SiSingleDrive));

        public bool SiSingleSelected
        {
            get => _SiSingleSelected;
            set
            {
                SetPolicyProperty(nameof(SiSingleSelected), policy.selectImagePagePolicy, ref _SiSingleSelected, value);
                CheckAutoNavigation();
            }
        }

        public string SiSingleDrive
        {
            get => _SiSingleDrive;
            set
            {
                SetPolicyProperty(nameof(SiSingleDrive), policy.selectImagePagePolicy, ref _SiSingleDrive, value);
                CheckAutoNavigation();
            }
        }

        public ObservableCollection<ImageFolderMapping> FolderMappings
        {
            get => _FolderMappings;
            set
            {
                SetPolicyProperty(nameof(FolderMappings), policy.selectImagePagePolicy, ref _FolderMappings, value);
                CheckAutoNavigation();
            }
        }

        public ImageFolderMapping SelectedMapping
        {
            get => _SelectedMapping;
            set
            {
                SetProperty(ref _SelectedMapping, value);
                OnAddMultiple.RaiseCanExecuteChanged();
                OnDriveDeleted.RaiseCanExecuteChanged();
                OnEditMapping.RaiseCanExecuteChanged();
            }
        }

        public string VirtualPath
        {
            get => _VirtualPath;
            set => SetProperty(ref _VirtualPath, value);
        }

        public string PhysicalPath
        {
            get => _PhysicalPath;
            set => SetProperty(ref _PhysicalPath, value);
        }

        /// <summary>
        /// The add, delete and edit commands are disabled while the popup is open.
        /// </summary>
        public bool IsPopupOpen
        {
            get => _IsPopupOpen;
            set
            {
                SetProperty(ref _IsPopupOpen, value);
                OnAddMultiple.RaiseCanExecuteChanged();
                OnDriveDeleted.RaiseCanExecuteChanged();
                OnEditMapping.RaiseCanExecuteChanged();
            }
        }

        #endregion

        #region Private Properties
        private ImageFolderMapping _OriginalMapping;

        private bool _RefreshComplete;

        private bool _IsPageDisplayed;

        private bool _SiSingleSelected;

        private string _SiSingleDrive;

        private ObservableCollection<ImageFolderMapping> _FolderMappings;

        private ImageFolderMapping _SelectedMapping;

        private string _VirtualPath;

        private string _PhysicalPath;

        private bool _IsPopupOpen;
        #endregion

        #region methods

        public override void RefreshPage(bool setDefault)
        {
            // Defaults are cloned, so later edits to the page do not alter UnchangedPolicy.
            // _RefreshComplete is set only after all setters run, so navigation is checked once at
            // the end.
            var policy = setDefault ? UnchangedPolicy.Clone() : this.policy;

            IsPageDisplayed = policy.selectImagePagePolicy.IsPageDisplayed;
            SiSingleSelected = policy.selectImagePagePolicy.SiSingleSelected;
            SiSingleDrive = policy.selectImagePagePolicy.SiSingleDrive;
            // A new collection is built, but it holds the same ImageFolderMapping objects as the
            // chosen policy.
            FolderMappings = new ObservableCollection<ImageFolderMapping>(policy.selectImagePagePolicy.FolderMappings);

            _RefreshComplete = true;
            CheckAutoNavigation();
        }

        protected override void SetTabImage()
        {
            IsModified = Changed(UnchangedPolicy?.selectImagePagePolicy, policy?.selectImagePagePolicy);
        }

        #endregion

        #region Private Methods
        private void CheckAutoNavigation()
        {
            if (!_RefreshComplete)
                return;

            RaisePropertyChanged(nameof(CanAutoNavigate));

            if (!CanAutoNavigate)
                IsPageDisplayed = true;
        }

        #endregion

        #region Command - OnAddMultiple
        public DelegateCommand OnAddMultiple { get; private set; }

        private bool CanOnAddMultipleCommand()
        {
            return !IsPopupOpen;
        }

        /// <summary>
        /// A null _OriginalMapping tells OnOKCommand that this is an add, not an edit.
        /// </summary>
        private void OnAddMultipleCommand()
        {
            _OriginalMapping = null;
            VirtualPath = string.Empty;
            PhysicalPath = string.Empty;
            IsPopupOpen = true;
        }
        #endregion

        #region Command - OnOK
        public DelegateCommand OnOK { get; private set; }

        private bool CanOnOKCommand()
        {
            return true;
        }

        /// <summary>
        /// If either path is blank, an error is shown and the popup stays open.
        /// </summary>
        private void OnOKCommand()
        {
            if (string.IsNullOrWhiteSpace(VirtualPath) || string.IsNullOrWhiteSpace(PhysicalPath))
                WPFMessageBox.ShowDialogAsync(container, eventAggregator, Resources.SIInvalidDrives, Resources.ERROR).ConfigureAwait(false);
            else
            {
                // Add trailing "\" or ":" if applicable
                if (VirtualPath.Length == 1 && Regex.IsMatch(VirtualPath, "^[a-zA-Z]+$"))
                    VirtualPath += ":";

                if (VirtualPath.EndsWith(":"))
                    VirtualPath += @"\";

                if (PhysicalPath.Length == 1 && Regex.IsMatch(PhysicalPath, "^[a-zA-Z]+$"))
                    PhysicalPath += ":";

                if (PhysicalPath.EndsWith(":"))
                    PhysicalPath += @"\";

                // When editing, the mapping is located by the VStr saved in _OriginalMapping,
                // because VirtualPath may already hold the new value. When adding,
                // _OriginalMapping is null.
                var mapping = FolderMappings.FirstOrDefault(x => x.VStr == _OriginalMapping?.VStr);

                if (mapping != null)
                {
                    // Update
                    mapping.PStr = PhysicalPath;
                    mapping.VStr = VirtualPath;

                    // Force GUI update
                    RefreshPage(false);
                }
                else
                {
                    // The backing fields already hold the normalized paths set through the
                    // properties above.
                    FolderMappings.Add(new ImageFolderMapping
                    {
                        VStr = _VirtualPath,
                        PStr = _PhysicalPath
                    });
                }

                SetTabImage();
                IsPopupOpen = false;
            }
        }
        #endregion

        #region Command - OnCancel
        public DelegateCommand OnCancel { get; private set; }

        private bool CanOnCancelCommand()
        {
            return true;
        }

        /// <summary>
        /// Only the popup fields were edited, so closing it leaves the mappings untouched.
        /// </summary>
        private void OnCancelCommand()
        {
            IsPopupOpen = false;
        }
        #endregion

        #region Command - OnDriveDeleted
        public DelegateCommand OnDriveDeleted { get; private set; }

        private bool CanOnDriveDeletedCommand()
        {
            return SelectedMapping != null && !IsPopupOpen;
        }

        /// <summary>
        /// Navigation and the modified flag are re-evaluated even if the selection was no longer in
        /// the list.
        /// </summary>
        private void OnDriveDeletedCommand()
        {
            if (FolderMappings.Contains(SelectedMapping))
            {
                FolderMappings.Remove(SelectedMapping);
            }

            CheckAutoNavigation();
            SetTabImage();
        }
        #endregion

        #region Command - OnEditMapping
        public DelegateCommand OnEditMapping { get; private set; }

        private bool CanOnEditMappingCommand()
        {
            return SelectedMapping != null && !IsPopupOpen;
        }

        /// <summary>
        /// The snapshot's VStr is what OnOKCommand uses to find this mapping after the virtual path
        /// is changed in the popup.
        /// </summary>
        private void OnEditMappingCommand()
        {
            _OriginalMapping = new ImageFolderMapping()
            {
                VStr = SelectedMapping.VStr,
                PStr = SelectedMapping.PStr,
            };

            VirtualPath = SelectedMapping.VStr;
            PhysicalPath = SelectedMapping.PStr;

            IsPopupOpen = true;
        }
        #endregion
    }
}
