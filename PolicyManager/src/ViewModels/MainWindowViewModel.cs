/*
 * Hosts the main window's logic: the constructor runs the FIPS check and decides whether a domain
 * logon is needed before the user may work. ShouldAuthenticate asks WMI whether the machine is in
 * a domain, then checks the current account's memberOf groups against _adminGroup. When it returns
 * true, the logon box opens and OnLoginOKCommand checks the typed credentials against the same
 * group's recursive members. The window and logon commands end the application through Shutdown,
 * and the close command first asks for confirmation when the IsSaveableChanged event last reported
 * unsaved changes.
 */
using System;
using System.Security.Principal;
using System.Windows;
using Elretra.Tools.Popups;
using Microsoft.Shell;
using Microsoft.Win32;
using Prism.Commands;
using System.Windows.Controls;
using Prism.Mvvm;
using PolicyManager.Properties;
using TransferManager.Infrastructure.UiEvents;
using System.Windows.Media;
using System.Threading.Tasks;
using System.Management;
using Elretra.Tools.Popups.ViewModels;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;

namespace PolicyManager.ViewModels {
    public class MainWindowViewModel : PopupContainerViewModelBase {
        private bool _IsSavable;
        private Brush _BorderBrush;
        private string _Title;
        bool _IsLogonMessageBoxOpen;
        string _Username;
        string _Password;
        string _Domain;
        bool _LogonFailure;
        /// <summary>
        /// Starts true so that the constructor's first write to IsLogonMessageBoxOpen is accepted;
        /// after that it is false while a logon is still required.
        /// </summary>
        private bool _IsAuthenticated = true;

        public MainWindowViewModel(Unity.IUnityContainer container, Prism.Events.IEventAggregator eventAggregator) :
            base(container, eventAggregator) {
            Title = Resources.Title;
            // The check is started but not awaited, so construction goes on while the FIPS warning
            // may still be pending.
            CheckFIPS().ConfigureAwait(false);
            eventAggregator.GetEvent<IsSaveableChanged>().Subscribe(IsSavableChanged, Prism.Events.ThreadOption.UIThread);
            WindowClosing = new DelegateCommand(OnWindowClosingCommand);
            OnLoginOK = new DelegateCommand<PasswordBox>(OnLoginOKCommand, CanOnLoginOKCommand);
            OnLoginCancel = new DelegateCommand(OnLoginCancelCommand);
            LogonFailure = false;
            BorderBrush = Brushes.Silver;
            Domain = Environment.UserDomainName;

            Username = Environment.UserName;

            // The property is set while _IsAuthenticated is still true, and only then is
            // _IsAuthenticated lowered, which makes the box stay open until a successful login.
            IsLogonMessageBoxOpen = ShouldAuthenticate();
            _IsAuthenticated = !IsLogonMessageBoxOpen;
        }

        public Brush BorderBrush {
            get { return _BorderBrush; }
            private set { SetProperty(ref _BorderBrush, value); }
        }

        public string Title {
            get { return _Title; }
            private set { SetProperty(ref _Title, value); }
        }

        public bool IsLogonMessageBoxOpen {
            get => _IsLogonMessageBoxOpen;
            set {
                // Writes are ignored while the user is not authenticated, so the logon box cannot
                // be closed by binding alone.
                if (_IsAuthenticated) {
                    SetProperty(ref _IsLogonMessageBoxOpen, value);
                }
            }
        }

        public string Username {
            get => _Username;
            set => SetProperty(ref _Username, value);
        }

        public string Password {
            get => _Password;
            private set => SetProperty(ref _Password, value);
        }

        public string Domain {
            get => _Domain;
            set => SetProperty(ref _Domain, value);
        }

        public bool LogonFailure {
            get => _LogonFailure;
            private set => SetProperty(ref _LogonFailure, value);
        }

        public DelegateCommand WindowClosing { get; private set; }

        /// <summary>
        /// Without unsaved changes the application shuts down at once; with them, answering No
        /// keeps it running.
        /// </summary>
        private async void OnWindowClosingCommand() {
            if (_IsSavable) {
                var result = await WPFMessageBox.ShowDialogAsync(container, eventAggregator,
                    Resources.ChangesWillBeLost, Resources.Unchanged,
                    PopupEvents.MBType.YesNo, MessageBoxImage.Question);

                if (result == MessageBoxResult.No) return;
            }

            Shutdown();
        }
        public DelegateCommand<PasswordBox> OnLoginOK { get; private set; }

        private bool CanOnLoginOKCommand(PasswordBox passwordBox) {
            return true;
        }
        /// <summary>
        /// _IsAuthenticated must be raised before the box is closed, or the setter would drop the
        /// false value. CanOnLoginOKCommand always returns true, so the command is always enabled.
        /// </summary>
        private void OnLoginOKCommand(PasswordBox passwordBox) {
            if (DomainAuthentication(Username, passwordBox.Password, Domain)) {
                _IsAuthenticated = true;
                IsLogonMessageBoxOpen = false;
            } else
                LogonFailure = true;
        }

        public DelegateCommand OnLoginCancel { get; private set; }

        private void OnLoginCancelCommand() {
            Shutdown();
        }

        private void Shutdown() {
            Application.Current.Shutdown();
        }

        private void IsSavableChanged(bool IsSavable) {
            _IsSavable = IsSavable;
        }
        private async Task CheckFIPS() {
            var FipsEnabled = false;

            // Read current policy from registry
            try {
                using (var registryKey = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Lsa\FipsAlgorithmPolicy", false)) {
                    if (registryKey != null) {
                        // A missing or non-integer "Enabled" value makes the cast throw, which the
                        // empty catch turns into FipsEnabled staying false.
                        FipsEnabled = ((int)registryKey.GetValue("Enabled") != 0);
                    }
                }
            } catch (Exception) { }
            if (FipsEnabled) {
                await WPFMessageBox.ShowDialogAsync(container, eventAggregator,
                    Resources.FIPSError, Resources.FIPSErrorTitle,
                    PopupEvents.MBType.OK,
                    MessageBoxImage.Warning);

                Shutdown();
            }
        }

        public static bool IsDomainMember() {
            string queryStr = string.Format("Win32_ComputerSystem.Name='{0}'",
                Environment.MachineName);

            // Binds to the WMI Win32_ComputerSystem instance for this machine's name and reads
            // PartOfDomain; a null value yields false.
            using (ManagementObject manObj = new ManagementObject(queryStr)) {
                manObj.Get();
                object isMember = manObj["PartOfDomain"];
                if (isMember != null)
                    return (bool)isMember;
            }
            return false;
        }

        public static bool DomainAuthentication(string username, string password, string domainName) {
            try {
                // The context binds with the supplied credentials, so a failed bind or lookup
                // throws and the catch returns false.
                using (PrincipalContext context = new PrincipalContext(ContextType.Domain, domainName, username, password)) {
                    GroupPrincipal usersGroup = GroupPrincipal.FindByIdentity(context, IdentityType.Name, _adminGroup);
                    if (usersGroup != null) {
                        // GetMembers(true) walks nested groups, so membership through a subgroup
                        // also counts.
                        foreach (Principal p in usersGroup.GetMembers(true)) {
                            // The account name must match a member's SamAccountName, ignoring case
                            // under the current culture; only then are the credentials validated,
                            // and otherwise the result is false.
                            if (string.Equals(p.SamAccountName, username, StringComparison.CurrentCultureIgnoreCase)) {
                                return context.ValidateCredentials(username, password);
                            }
                        }

                        usersGroup.Dispose();
                    }
                    return false;
                }
            } catch (Exception) {
                return false;
            }
        }

        /// <summary>
        /// Check to see if the logged in user has to log in as an admin.  If we are
        /// not part of a domain return false - only say true if we are part of a domain,
        /// the "PCmover Admins" group exists and the user is not a member of it.
        /// </summary>
        /// <returns></returns>
        public static bool ShouldAuthenticate() {
            // See if the logged in user is part of a domain.
            bool isPartOfDomain = IsDomainMember();

            if (!isPartOfDomain)
                return false;

            try {
                // If we are part of a domain but the admin group doesn't exist assume the
                // user has access.
                GroupPrincipal usersGroup = GroupPrincipal.FindByIdentity(new PrincipalContext(ContextType.Domain), _adminGroup);
                // A missing group in the domain means no logon is demanded.
                if (usersGroup == null)
                    return false;

                // Check to see if the logged in person is an admin.
                using (DirectoryEntry userAccount = (DirectoryEntry)UserPrincipal.Current.GetUnderlyingObject()) {

                    // Only the account's direct memberOf entries are read, so unlike
                    // DomainAuthentication, membership through nested groups is not found here.
                    object[] memberOfObj = GetAdPropertyValueObjectArray(userAccount, "memberOf");
                    if (memberOfObj != null) {
                        foreach (var memberOf in memberOfObj) {
                            string memberOfString = (string)memberOf;

                            // memberOf may be in the form of "CN=group,OU=xxx,DC=yyy".
                            // If it is, strip out the "CN=" stuff.

                            if (memberOfString.StartsWith("CN=", StringComparison.OrdinalIgnoreCase)) {
                                // For "CN=Admins,OU=Groups,DC=corp" the comma after index 3 is at
                                // 9, giving Substring(3, 6) = "Admins"; with no comma, everything
                                // after "CN=" is used.
                                int endindex = memberOfString.IndexOf(",", 3);
                                string groupName;
                                if (endindex >= 0)
                                    groupName = memberOfString.Substring(3, endindex - 3);
                                else
                                    groupName = memberOfString.Substring(3);

                                // The comparison is ordinal and case-sensitive, unlike the
                                // case-insensitive one in DomainAuthentication.
                                if (groupName == _adminGroup) {
                                    return false;
                                }

                            }
                        }
                    }
                }

                // The user isn't a member of the "PCmover Admins"
                return true;
            } catch {
                // If we can't do all of the above, require the user to log in.

                return true;
            }
        }


        /// <summary>
        /// Returns null when the property is absent or empty; a single string is wrapped in a
        /// one-element array so callers always loop over object[]. Any other single value makes the
        /// cast throw.
        /// </summary>
        static private Object[] GetAdPropertyValueObjectArray(DirectoryEntry userAccount, string adPropertyKey) {
            // This returns object[] for fields that have multiple values, e.g. memberOf
            Object[] result = null;

            PropertyValueCollection propertyValueCollection = userAccount.Properties[adPropertyKey];
            if (propertyValueCollection != null) {
                object valueAsObject = propertyValueCollection.Value;
                if (valueAsObject != null) {
                    if (valueAsObject is string) {
                        result = new Object[1];
                        result[0] = valueAsObject;
                    } else {
                        result = (Object[])valueAsObject;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// The group name used by both ShouldAuthenticate and DomainAuthentication.
        /// </summary>
        static private string _adminGroup = "PCmover Admins";
    }
}
