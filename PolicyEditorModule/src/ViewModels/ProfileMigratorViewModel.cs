/*
 * Edits the profile-migration part of the policy: a source and target domain pair, and a list of
 * old-to-new user mappings. The property setters write into policy.profileMigratorPagePolicy
 * through SetPolicyProperty. The add, edit and remove commands change the mapping list through a
 * popup, which the mapping-changed and mapping-cancelled commands then confirm or roll back.
 * Mappings can also be imported from a CSV file. After the first RefreshPage, each change runs
 * CheckAutoNavigation, which forces the page to be shown when there is nothing to migrate.
 * SetTabImage flags the tab as modified by comparing the live policy with UnchangedPolicy.
 */
using Elretra.Tools.Popups;
using Unity;
using Microsoft.Win32;
using PCmover.Infrastructure;
using Prism.Commands;
using Prism.Events;
using PolicyEditorModule.Properties;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using UserDetail = Elretra.Pcmover.Contracts.UserDetail;

namespace PolicyEditorModule.ViewModels
{
    public class ProfileMigratorViewModel : TabViewModelBase
    {
        public ProfileMigratorViewModel(IUnityContainer container, IEventAggregator eventAggregator) : base(container, eventAggregator)
        {
            Title = Resources.PMTitle;
            BoxUri = "/PolicyEditorModule;component/Assets/BoxLarge.png";

            OnUserAdd = new DelegateCommand<UserMap>(OnUserAddCommand, CanOnUserAddCommand);
            OnUserEdit = new DelegateCommand<UserMap>(OnUserEditCommand, CanOnUserEditCommand);
            OnUserRemove = new DelegateCommand<UserMap>(OnUserRemoveCommand, CanOnUserRemoveCommand);
            OnUserMappingChanged = new DelegateCommand(OnUserMappingChangedCommand, CanOnUserMappingChangedCommand);
            OnUserMappingCancelled = new DelegateCommand(OnUserMappingCancelledCommand, CanOnUserMappingCancelledCommand);
            OnRemoveDomains = new DelegateCommand(OnRemoveDomainsCommand, CanOnRemoveDomainsCommand);
            OnImport = new DelegateCommand(OnImportCommand, CanOnImportCommand);

            HelpHtml = Resources.UiPMHelpTop;
            HelpURL = Resources.UiPMHelpURL;
            HelpBottom = Resources.UiPMHelpBottom;
        }

        #region public properties

        public bool IsPageDisplayed
        {
            get => _IsPageDisplayed;
            set => SetPolicyProperty(nameof(IsPageDisplayed), policy.profileMigratorPagePolicy, ref _IsPageDisplayed, value);
        }

        /// <summary>
        /// True when both domains are non-blank, or when at least one mapping exists. For example,
        /// source "A" with a blank target and no mappings gives false. A null UserMappings makes
        /// the lifted comparison false.
        /// </summary>
        public bool CanAutoNavigate
            => (!string.IsNullOrWhiteSpace(_SourceDomain) && !string.IsNullOrWhiteSpace(_TargetDomain)) || UserMappings?.Count > 0;

        public string SourceDomain
        {
            get => _SourceDomain;
            set
            {
                // nameof yields just "Old", so the member is named on the DomainToDomain object.
                // The remove-domains command depends on both domains, so its availability is
                // refreshed here.
                SetPolicyProperty(nameof(policy.profileMigratorPagePolicy.DomainToDomain.Old), policy.profileMigratorPagePolicy.DomainToDomain, ref _SourceDomain, value);
                OnRemoveDomains.RaiseCanExecuteChanged();
                CheckAutoNavigation();
            }
        }

        public string TargetDomain
        {
            get => _TargetDomain;
            set
            {
                SetPolicyProperty(nameof(policy.profileMigratorPagePolicy.DomainToDomain.New), policy.profileMigratorPagePolicy.DomainToDomain, ref _TargetDomain, value);
                OnRemoveDomains.RaiseCanExecuteChanged();
                CheckAutoNavigation();
            }
        }

        /// <summary>
        /// The add, edit and remove commands are all disabled while the popup is open, so the list
        /// cannot change under an edit in progress.
        /// </summary>
        public bool IsUserPopupOpen
        {
            get => _IsUserPopupOpen;
            set
            {
                SetProperty(ref _IsUserPopupOpen, value);
                OnUserAdd.RaiseCanExecuteChanged();
                OnUserEdit.RaiseCanExecuteChanged();
                OnUserRemove.RaiseCanExecuteChanged();
            }
        }

        public ObservableCollection<UserMap> UserMappings
        {
            get => _UserMappings;
            private set => SetPolicyProperty(nameof(policy.profileMigratorPagePolicy.Mappings), policy.profileMigratorPagePolicy, ref _UserMappings, value);
        }

        public UserMap SelectedUserPair
        {
            get => _SelectedUserPair;
            set
            {
                SetProperty(ref _SelectedUserPair, value);
                OnUserEdit.RaiseCanExecuteChanged();
                OnUserRemove.RaiseCanExecuteChanged();
                OnUserMappingChanged.RaiseCanExecuteChanged();
            }
        }

        public int SelectedIndex
        {
            get => _SelectedIndex;
            set => SetProperty(ref _SelectedIndex, value);
        }

        #endregion

        #region Private Properties
        private string _SourceDomain;
        private string _TargetDomain;

        private UserMap _OriginalMapping;

        private bool _RefreshComplete;

        private bool _IsPageDisplayed;

        private bool _IsUserPopupOpen;

        private ObservableCollection<UserMap> _UserMappings;

        private UserMap _SelectedUserPair;

        private int _SelectedIndex;

        // These properties are for file importing
        string ImportFile = "";
        #endregion

        #region methods
        /// <summary>
        /// Every setter called here skips CheckAutoNavigation until _RefreshComplete is set at the
        /// end, so navigation is evaluated once, after all fields are loaded.
        /// </summary>
        public override void RefreshPage(bool setDefault)
        {
            RaisePropertyChanged(nameof(RefreshPage));

            var policy = setDefault ? UnchangedPolicy : this.policy;

            IsPageDisplayed = policy.profileMigratorPagePolicy.IsPageDisplayed;

            SourceDomain = policy.profileMigratorPagePolicy.DomainToDomain.Old;
            TargetDomain = policy.profileMigratorPagePolicy.DomainToDomain.New;

            if (setDefault && UserMappings != null)
                UserMappings.Clear();

            // Defaults are deep-copied through CopyMapping, so later edits do not touch the
            // UserMap objects held by UnchangedPolicy. Otherwise the new collection holds the live
            // policy's own UserMap objects.
            UserMappings = setDefault
                ? new ObservableCollection<UserMap>(policy.profileMigratorPagePolicy.Mappings.Select(CopyMapping))
                : new ObservableCollection<UserMap>(policy.profileMigratorPagePolicy.Mappings);

            SetTabImage();

            _RefreshComplete = true;
            CheckAutoNavigation();
        }

        protected override void SetTabImage()
        {
            IsModified = Changed(UnchangedPolicy?.profileMigratorPagePolicy, policy?.profileMigratorPagePolicy);
        }
        #endregion

        #region Command - OnUserAdd
        public DelegateCommand<UserMap> OnUserAdd { get; private set; }

        private bool CanOnUserAddCommand(UserMap map)
        {
            return !IsUserPopupOpen;
        }

        /// <summary>
        /// The blank pair is appended and selected before the popup opens. A null _OriginalMapping
        /// marks it as new, so cancelling removes it instead of restoring it.
        /// </summary>
        private void OnUserAddCommand(UserMap map)
        {
            _OriginalMapping = null;
            SelectedUserPair = new UserMap()
            {
                Old = new UserDetail { FriendlyName = string.Empty }
                ,
                New = new UserDetail { FriendlyName = string.Empty }
            };

            UserMappings.Add(SelectedUserPair);
            IsUserPopupOpen = true;
        }
        #endregion

        #region Command - OnUserEdit
        public DelegateCommand<UserMap> OnUserEdit { get; private set; }

        private bool CanOnUserEditCommand(UserMap map)
        {
            return SelectedUserPair != null && !IsUserPopupOpen;
        }

        /// <summary>
        /// Only the FriendlyName values and DontMigrate are snapshotted for a later cancel. A pair
        /// with a blank target name is switched to DontMigrate before editing.
        /// </summary>
        private void OnUserEditCommand(UserMap map)
        {
            UserDetail newUser = new UserDetail { FriendlyName = SelectedUserPair.New.FriendlyName };
            UserDetail oldUser = new UserDetail { FriendlyName = SelectedUserPair.Old.FriendlyName };

            _OriginalMapping = new UserMap()
            {
                Old = oldUser,
                New = newUser,
                DontMigrate = SelectedUserPair.DontMigrate
            };

            if (string.IsNullOrWhiteSpace(SelectedUserPair.New.FriendlyName))
                SelectedUserPair.DontMigrate = true;

            IsUserPopupOpen = true;
        }
        #endregion

        #region Command - OnUserRemove
        public DelegateCommand<UserMap> OnUserRemove { get; private set; }

        private bool CanOnUserRemoveCommand(UserMap map)
        {
            return SelectedUserPair != null && !IsUserPopupOpen;
        }

        /// <summary>
        /// Works on the command parameter, not SelectedUserPair. The mapping is removed only if the
        /// user answers Yes to the awaited confirmation.
        /// </summary>
        private async void OnUserRemoveCommand(UserMap map)
        {
            var result = await WPFMessageBox.ShowDialogAsync(container, eventAggregator, string.Format(Resources.UPConfirmMessage, map.Old.FriendlyName, map.New.FriendlyName),
                Resources.CONFIRM, PopupEvents.MBType.YesNo);

            if (result == MessageBoxResult.Yes)
            {
                UserMappings.Remove(map);
                CheckAutoNavigation();
                SetTabImage();
            }
        }
        #endregion

        #region Command - OnUserMappingChanged
        public DelegateCommand OnUserMappingChanged { get; private set; }

        private bool CanOnUserMappingChangedCommand()
        {
            return SelectedUserPair != null && SelectedUserPair.Old != null;
        }

        /// <summary>
        /// The checks run in order: blank source, blank target, then equal names ignoring case
        /// ("Bob" and "bob" are rejected). On any error the dialog is not awaited and the popup
        /// stays open. Only a valid pair closes the popup.
        /// </summary>
        private void OnUserMappingChangedCommand()
        {
            if (string.IsNullOrWhiteSpace(SelectedUserPair.Old.FriendlyName))
                WPFMessageBox.ShowDialogAsync(container, eventAggregator, Resources.UPEnterSource, Resources.ERROR).ConfigureAwait(false);
            else if (string.IsNullOrWhiteSpace(SelectedUserPair.New.FriendlyName))
                WPFMessageBox.ShowDialogAsync(container, eventAggregator, Resources.UPEnterTarget, Resources.ERROR).ConfigureAwait(false);
            else if (string.Equals(SelectedUserPair.Old.FriendlyName, SelectedUserPair.New.FriendlyName, StringComparison.OrdinalIgnoreCase))
                WPFMessageBox.ShowDialogAsync(container, eventAggregator, Resources.PMNotSame, Resources.ERROR).ConfigureAwait(false);
            else
            {
                IsUserPopupOpen = false;
                CheckAutoNavigation();
                SetTabImage();
            }
        }
        #endregion

        #region Command - OnUserMappingCancelled
        public DelegateCommand OnUserMappingCancelled { get; private set; }

        private bool CanOnUserMappingCancelledCommand()
        {
            return true;
        }

        /// <summary>
        /// A null snapshot means the pair came from OnUserAdd, so it is removed. Otherwise the row
        /// at SelectedIndex is replaced by a new UserMap built from the snapshot. This relies on
        /// SelectedIndex still pointing at the edited row.
        /// </summary>
        private void OnUserMappingCancelledCommand()
        {
            if (_OriginalMapping == null)
            {
                UserMappings.Remove(SelectedUserPair);
                SelectedUserPair = null;
            }
            else
            {
                UserMappings[SelectedIndex] = new UserMap
                {
                    Old = _OriginalMapping.Old,
                    New = _OriginalMapping.New,
                    DontMigrate = _OriginalMapping.DontMigrate
                };
            }

            IsUserPopupOpen = false;
            SelectedUserPair = null;
            CheckAutoNavigation();
        }

        #endregion

        #region Command - OnImport
        public DelegateCommand OnImport { get; private set; }

        private bool CanOnImportCommand()
        {
            return true;
        }

        /// <summary>
        /// The dialog reopens at the last imported file's folder and name. CheckFileExists is off,
        /// so a missing file reaches File.ReadAllLines, which throws; the exception message is then
        /// shown.
        /// </summary>
        private async void OnImportCommand()
        {
            OpenFileDialog d = new OpenFileDialog();
            string folder = "";
            string file = "";

            if (!string.IsNullOrEmpty(ImportFile))
            {
                folder = Path.GetDirectoryName(ImportFile);
                file = Path.GetFileName(ImportFile);
            }

            d.InitialDirectory = folder;
            d.FileName = file;
            d.Filter = "csv files (*.csv)|*.csv|All files (*.*)|*.*";
            d.CheckFileExists = false;
            
            if (d.ShowDialog() == true)
            {
                ImportFile = d.FileName;
                try
                {
                    string[] lines = File.ReadAllLines(ImportFile);

                    foreach (string line in lines)
                    {
                        // Only the first two comma-separated fields are used, and lines with fewer
                        // fields are skipped. Quotes are stripped and spaces trimmed:
                        // "\"DOM\\alice\", 'bob'" gives Old "DOM\alice" and New "bob".
                        string[] data = line.Split(',');

                        if (data.Length < 2)
                            continue;

                        SelectedUserPair = new UserMap()
                        {
                            Old = new UserDetail { FriendlyName = data[0].Replace("\"", "").Replace("'", "").Trim() },
                            New = new UserDetail { FriendlyName = data[1].Replace("\"", "").Replace("'", "").Trim() },
                        };

                        // Rows whose source name already exists, ignoring case, are skipped. This
                        // includes rows added earlier from the same file. SelectedUserPair is left
                        // holding the last parsed pair.
                        if (!Contains(UserMappings, SelectedUserPair.Old.FriendlyName))
                            UserMappings.Add(SelectedUserPair);
                    }

                    // Reloads every page field from the current policy once all lines are
                    // processed.
                    RefreshPage(false);
                }
                catch (Exception e)
                {
                    await WPFMessageBox.ShowDialogAsync(container, eventAggregator, e.Message, Resources.ERROR);
                }
            }
        }
        #endregion

        #region Command - OnRemoveDomains
        public DelegateCommand OnRemoveDomains { get; private set; }

        private bool CanOnRemoveDomainsCommand()
        {
            return !string.IsNullOrEmpty(SourceDomain) || !string.IsNullOrEmpty(TargetDomain);
        }

        /// <summary>
        /// Each setter refreshes the command state and re-runs CheckAutoNavigation.
        /// </summary>
        private void OnRemoveDomainsCommand()
        {
            SourceDomain = "";
            TargetDomain = "";
        }
        #endregion

        #region private methods
        /// <summary>
        /// Nothing happens before the first RefreshPage. IsPageDisplayed is only ever forced to
        /// true here, never cleared.
        /// </summary>
        private void CheckAutoNavigation()
        {
            if (!_RefreshComplete)
                return;

            RaisePropertyChanged(nameof(CanAutoNavigate));

            if (!CanAutoNavigate)
                IsPageDisplayed = true;
        }

        /// <summary>
        /// Matches on Old.FriendlyName ignoring case; an empty list gives false.
        /// </summary>
        private static bool Contains(ObservableCollection<UserMap> list, string value)
        {
            for (var index = 0; index < list.Count; ++index)
            {
                if (string.Equals(list[index].Old.FriendlyName, value, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// New UserMap and UserDetail instances are built, copying FriendlyName and UserType; a
        /// null detail stays null.
        /// </summary>
        private static UserMap CopyMapping(UserMap m)
        {
            return new UserMap
            {
                Old = m.Old == null ? null : new UserDetail { FriendlyName = m.Old.FriendlyName, UserType = m.Old.UserType },
                New = m.New == null ? null : new UserDetail { FriendlyName = m.New.FriendlyName, UserType = m.New.UserType },
                DontMigrate = m.DontMigrate,
                CreatedUserPassword = m.CreatedUserPassword
            };
        }

        /// <summary>
        /// Uses the same case-insensitive match as Contains, but returns the first matching item,
        /// or null if none matches.
        /// </summary>
        private static UserMap Find(ObservableCollection<UserMap> list, string value)
        {
            for (var index = 0; index < list.Count; ++index)
            {
                if (string.Equals(list[index].Old.FriendlyName, value, StringComparison.OrdinalIgnoreCase))
                {
                    return list[index];
                }
            }

            return null;
        }
        #endregion
    }
}
