/*
 * Edits the users page policy: the list of user mappings, each pairing an old account with a new
 * one and holding an optional created-user password and a do-not-migrate flag; the page-displayed
 * flag; and LogonDays, which lives in the engine policy rather than the users section. Add and
 * Edit both open a popup on the selected mapping, which is edited in place. _OriginalMapping
 * decides what Cancel does: null means the entry was just added and is removed, otherwise a saved
 * copy replaces it. Saving checks the source name, encrypts a newly typed password, closes the
 * popup and recomputes IsModified. Add, Edit and Remove are disabled while the popup is open.
 */
using Elretra.Pcmover.Contracts;

using Unity;

using PCmover.Infrastructure;

using Prism.Commands;
using Prism.Events;

using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using PCmover.Tools;

using WPFPopUp = Elretra.Tools.Popups.WPFMessageBox;
using PopupEvents = Elretra.Tools.Popups.PopupEvents;

namespace PolicyEditorModule.ViewModels
{
    public class UsersPageTabViewModel : TabViewModelBase
    {
        /// <summary>
        /// Detached copy of the mapping, taken when Edit opens the popup. It is null when the popup
        /// was opened by Add.
        /// </summary>
        private UserMap _OriginalMapping;
        public bool _IsPageDisplayed;
        private bool _IsUserPopupOpen;
        private ObservableCollection<UserMap> _UserMappings;
        private UserMap _SelectedMapping;
        /// <summary>
        /// Row index of the mapping being edited; Cancel writes the restored copy back at this
        /// index.
        /// </summary>
        private int _SelectedIndex;
        private int _LogonDays;
        /// <summary>
        /// True while the edited mapping keeps its already stored password, so Save leaves the
        /// password boxes unread.
        /// </summary>
        private bool _IsPasswordSet;

        public UsersPageTabViewModel(IUnityContainer container, IEventAggregator eventAggregator) : base(container, eventAggregator)
        {
            Title = Properties.Resources.UPTitle;

            OnUserAdd = new DelegateCommand(OnUserAddCommand, CanOnUserAddCommand);
            OnUserEdit = new DelegateCommand(OnUserEditCommand, CanOnUserEditCommand);
            OnUserRemove = new DelegateCommand(OnUserRemoveCommand, CanOnUserRemoveCommand);
            OnUserMappingChanged = new DelegateCommand<object>(OnUserMappingChangedCommand, CanOnUserMappingChangedCommand);
            OnUserMappingCancelled = new DelegateCommand<object>(OnUserMappingCancelledCommand, CanOnUserMappingCancelledCommand);
            OnChangePassword = new DelegateCommand(OnChangePasswordCommand, CanOnChangePasswordCommand);

            HelpHtml = Properties.Resources.UiUPHelpTop;
            HelpURL = Properties.Resources.UiUPHelpURL;
            HelpBottom = Properties.Resources.UiUPHelpBottom;
        }

        public bool IsPageDisplayed
        {
            get { return _IsPageDisplayed; }
            set { SetPolicyProperty("IsPageDisplayed", policy.sectionUsersPolicy, ref _IsPageDisplayed, value); }
        }
        public bool IsUserPopupOpen
        {
            get { return _IsUserPopupOpen; }
            set
            {
                SetProperty(ref _IsUserPopupOpen, value);
                OnUserAdd.RaiseCanExecuteChanged();
                OnUserEdit.RaiseCanExecuteChanged();
                OnUserRemove.RaiseCanExecuteChanged();

                // Closing always drops the kept-password state, so the next popup starts with the
                // password boxes active.
                if (!_IsUserPopupOpen)
                    IsPasswordSet = false;
            }
        }
        /// <summary>
        /// The setter hands the collection to the users section's Mappings through
        /// SetPolicyProperty; it is only replaced in RefreshPage.
        /// </summary>
        public ObservableCollection<UserMap> UserMappings
        {
            get { return _UserMappings; }
            private set { SetPolicyProperty("Mappings", policy.sectionUsersPolicy, ref _UserMappings, value); }
        }
        public UserMap SelectedMapping
        {
            get { return _SelectedMapping; }
            set
            {
                SetProperty(ref _SelectedMapping, value);
                // Edit, Remove and Save all depend on a selection, so their enablement is
                // refreshed here.
                OnUserEdit.RaiseCanExecuteChanged();
                OnUserRemove.RaiseCanExecuteChanged();
                OnUserMappingChanged.RaiseCanExecuteChanged();
            }
        }
        public int SelectedIndex
        {
            get { return _SelectedIndex; }
            set { SetProperty(ref _SelectedIndex, value); }
        }
        /// <summary>
        /// Stored in enginePolicy.UserMap, not in sectionUsersPolicy, so SetTabImage checks it
        /// separately.
        /// </summary>
        public int LogonDays
        {
            get { return _LogonDays; }
            set { SetPolicyProperty("LogonDays", policy.enginePolicy.UserMap, ref _LogonDays, value); }
        }
        public bool IsPasswordSet
        {
            get { return _IsPasswordSet; }
            private set { SetProperty(ref _IsPasswordSet, value); }
        }

        #region OnUserAdd
        public DelegateCommand OnUserAdd { get; private set; }
        private bool CanOnUserAddCommand()
        {
            return !IsUserPopupOpen;
        }
        private void OnUserAddCommand()
        {
            // Clearing the snapshot marks this as a new entry for Cancel. The blank mapping is
            // added to the list before the popup opens, so the popup edits the listed object
            // directly.
            _OriginalMapping = null;
            SelectedMapping = new UserMap
            {
                Old = new UserDetail { FriendlyName = string.Empty },
                New = new UserDetail { FriendlyName = string.Empty, UserType = UserType.Standard },
                CreatedUserPassword = string.Empty
            };

            UserMappings.Add(SelectedMapping);
            IsUserPopupOpen = true;
        }
        #endregion

        #region OnUserEdit
        public DelegateCommand OnUserEdit { get; private set; }
        private bool CanOnUserEditCommand()
        {
            return (SelectedMapping != null) && !IsUserPopupOpen;
        }
        private void OnUserEditCommand()
        {
            // Fresh UserDetail objects keep the snapshot apart from the in-place edits the popup
            // makes. Old keeps only its name; New keeps its name and user type.
            var newUser = new UserDetail
            {
                FriendlyName = SelectedMapping.New.FriendlyName,
                UserType = SelectedMapping.New.UserType
            };

            var oldUser = new UserDetail
            {
                FriendlyName = SelectedMapping.Old.FriendlyName,
            };

            _OriginalMapping = new UserMap
            {
                Old = oldUser,
                New = newUser,
                DontMigrate = SelectedMapping.DontMigrate,
                CreatedUserPassword = SelectedMapping.CreatedUserPassword
            };

            // An existing stored password is kept by default; OnChangePassword clears this flag so
            // a new password is taken from the boxes.
            IsPasswordSet = !string.IsNullOrEmpty(SelectedMapping.CreatedUserPassword);
            IsUserPopupOpen = true;
        }
        #endregion

        #region OnUserRemove
        public DelegateCommand OnUserRemove { get; private set; }
        private bool CanOnUserRemoveCommand()
        {
            return (SelectedMapping != null) && !IsUserPopupOpen;
        }
        /// <summary>
        /// The confirmation names the old and new accounts. Only Yes removes the entry, and
        /// SetTabImage runs directly because removing from the collection goes through no setter.
        /// </summary>
        private async void OnUserRemoveCommand()
        {
            var result = await WPFPopUp.ShowDialogAsync(container, eventAggregator,
                $"{string.Format( Properties.Resources.UPConfirmMessage,SelectedMapping.Old.FriendlyName, SelectedMapping.New.FriendlyName )}",
                Properties.Resources.CONFIRM, PopupEvents.MBType.YesNo);

            if (result == MessageBoxResult.Yes)
            {
                UserMappings.Remove(SelectedMapping);
                SetTabImage();
            }
        }
        #endregion

        #region OnUserMappingChanged
        public DelegateCommand<object> OnUserMappingChanged { get; private set; }
        /// <summary>
        /// Save needs a selected mapping with an Old detail, which both Add and Edit provide.
        /// </summary>
        private bool CanOnUserMappingChangedCommand(object parameter)
        {
            return (SelectedMapping != null) && (SelectedMapping.Old != null);
        }
        private void OnUserMappingChangedCommand(object parameter)
        {
            // A blank source name shows an error and returns before anything else, leaving the
            // popup open; the dialog is not awaited.
            if (string.IsNullOrWhiteSpace(SelectedMapping.Old.FriendlyName))
            {
                WPFPopUp.ShowDialogAsync(container, eventAggregator,
                    Properties.Resources.UPEnterSource, Properties.Resources.ERROR,
                    PopupEvents.MBType.OK).ConfigureAwait(false);

                return;
            }

            // The parameter is expected to be an object array holding the password box and then
            // the confirm box. They are read only when no stored password is being kept.
            if (parameter != null && !IsPasswordSet)
            {
                var objects = (object[])parameter;
                var changePasswordBox = objects[0] as PasswordBox;
                var changeConfirmBox = objects[1] as PasswordBox;

                // Two empty boxes also count as a match, so saving with both empty stores the
                // encryption of an empty string.
                if (changePasswordBox.Password.Equals(changeConfirmBox.Password))
                {
                    // Encrypted using the live policy's UseFips setting; both boxes are then
                    // cleared so the typed text does not stay in the popup.
                    SelectedMapping.CreatedUserPassword = Encryptor.Encrypt(changePasswordBox.Password, policy.enginePolicy.UseFips);
                    changePasswordBox.Clear();
                    changeConfirmBox.Clear();
                }
                else
                {
                    // On a mismatch the mapping's password is left unchanged and the popup stays
                    // open.
                    WPFPopUp.ShowDialogAsync(container, eventAggregator,
                       Properties.Resources.UPPasswordsDontMatch, Properties.Resources.ERROR,
                    PopupEvents.MBType.OK).ConfigureAwait(false);
                    return;
                }
            }

            // A blank target name does not block the save; it marks the mapping as not migrated.
            if (string.IsNullOrWhiteSpace(SelectedMapping.New.FriendlyName))
                SelectedMapping.DontMigrate = true;

            // Closing the popup resets IsPasswordSet through the IsUserPopupOpen setter, and
            // SetTabImage then recomputes IsModified against the snapshot.
            IsUserPopupOpen = false;
            SetTabImage();
        }
        #endregion

        #region OnUserMappingCancelled
        public DelegateCommand<object> OnUserMappingCancelled { get; private set; }
        private bool CanOnUserMappingCancelledCommand(object parameter)
        {
            return true;
        }
        private void OnUserMappingCancelledCommand(object parameter)
        {
            // A null snapshot means the popup came from Add, so the half-filled entry is removed
            // and the selection cleared.
            if (_OriginalMapping == null)
            {
                UserMappings.Remove(SelectedMapping);
                SelectedMapping = null;
            }
            else
            {
                // For an edit, a new UserMap built from the snapshot replaces whatever the popup
                // changed. SelectedIndex must still point at the edited row.
                UserMappings[SelectedIndex] = new UserMap
                {
                    Old = _OriginalMapping.Old,
                    New = _OriginalMapping.New,
                    DontMigrate = _OriginalMapping.DontMigrate,
                    CreatedUserPassword = _OriginalMapping.CreatedUserPassword
                };
            }

            // The password boxes are cleared as they are on save, so no typed text remains.
            if (parameter != null)
            {
                var objects = (object[])parameter;
                var changePasswordBox = objects[0] as PasswordBox;
                var changeConfirmBox = objects[1] as PasswordBox;
                changePasswordBox.Clear();
                changeConfirmBox.Clear();
            }

            IsUserPopupOpen = false;
        }
        #endregion

        #region OnChangePassword
        public DelegateCommand OnChangePassword { get; private set; }
        private bool CanOnChangePasswordCommand()
        {
            return true;
        }
        private void OnChangePasswordCommand()
        {
            IsPasswordSet = false;
        }
        #endregion

        public override void RefreshPage(bool setDefault)
        {
            // On a reset the values are read from the snapshot. Each setter then writes into the
            // live policy and recomputes IsModified.
            var p = setDefault ? UnchangedPolicy : policy;

            IsPageDisplayed = p.sectionUsersPolicy.IsPageDisplayed;
            // Takes a copy of the source list, and on Reset of each mapping too, so the live policy
            // gets its own list and mappings separate from the defaults snapshot.
            UserMappings = new ObservableCollection<UserMap>(setDefault
                ? p.sectionUsersPolicy.Mappings.Select(CopyMapping)
                : p.sectionUsersPolicy.Mappings);
            LogonDays = p.enginePolicy.UserMap.LogonDays;
        }

        protected override void SetTabImage()
        {
            // Modified when either the users section or LogonDays differs. If both policies are
            // null, the LogonDays check compares null with null and yields false.
            IsModified = Changed(UnchangedPolicy?.sectionUsersPolicy, policy?.sectionUsersPolicy)
                || UnchangedPolicy?.enginePolicy.UserMap.LogonDays != policy?.enginePolicy.UserMap.LogonDays;
        }

        private static UserMap CopyMapping(UserMap m)
        {
            // Copies each UserDetail field by field, FriendlyName and UserType only, and keeps a
            // null Old or New as null. DontMigrate and the stored password string are carried over
            // as they are.
            return new UserMap
            {
                Old = m.Old == null ? null : new UserDetail { FriendlyName = m.Old.FriendlyName, UserType = m.Old.UserType },
                New = m.New == null ? null : new UserDetail { FriendlyName = m.New.FriendlyName, UserType = m.New.UserType },
                DontMigrate = m.DontMigrate,
                CreatedUserPassword = m.CreatedUserPassword
            };
        }

        private static bool Contains(ObservableCollection<UserMap> list, string value)
        {
            for (int i = 0; i < list.Count; i++)
            {
                if (string.Equals(list[i].Old.FriendlyName, value, System.StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }
        private static UserMap Find(ObservableCollection<UserMap> list, string value)
        {
            for (int i = 0; i < list.Count; i++)
            {
                if (string.Equals(list[i].Old.FriendlyName, value, System.StringComparison.OrdinalIgnoreCase))
                {
                    return list[i];
                }
            }
            return null;
        }
    }
}
