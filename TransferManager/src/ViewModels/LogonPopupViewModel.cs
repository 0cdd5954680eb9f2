/*
 * Backs a modal logon popup that checks a user against a domain before the application continues.
 * The constructor opens the popup with a blackout overlay and pre-fills the current domain and
 * user name. The OK command reads the password from the PasswordBox passed as its parameter and
 * checks both the credentials and membership of a fixed domain group. On success it closes the
 * popup and publishes IsAuthenticated through the event aggregator; otherwise it raises
 * LogonFailure. Cancelling shuts the whole application down.
 */
using TransferManager.Infrastructure.UiEvents;
using Prism.Commands;
using Prism.Events;
using Elretra.Tools.Popups;
using System;
using System.DirectoryServices.AccountManagement;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

//https://social.msdn.microsoft.com/Forums/vstudio/en-US/c1c0dc69-a683-4b09-95c2-b2ab6aa248de/validate-user-password-from-the-domain?forum=csharpgeneral

namespace TransferManager.ViewModels
{
    public class LogonPopupViewModel : PopupViewModelBase
    {
        IEventAggregator eventAggregator;

        /// <summary>
        /// Name of the domain group whose members may log on; DomainAuthentication looks the group
        /// up by this name.
        /// </summary>
        static string _adminGroup = "PCmover Admins";

        public LogonPopupViewModel(IEventAggregator eventAggregator)
        {
            this.eventAggregator = eventAggregator;

            this.LogonFailure = false;

            PopupData.Animation = PopupAnimation.Scroll;
            PopupData.IsBlackout = true;
            PopupData.UseOverlay = true;
            PopupData.IsOpen = true;

            OnLoginOK = new DelegateCommand<PasswordBox>(OnLoginOKCommand, CanOnLoginOKCommand);
            OnLoginCancel = new DelegateCommand(OnLoginCancelCommand);

            LogonFailure = false;
            BorderBrush = Brushes.Silver;

            // Defaults to the signed-in account's domain and user name; both stay editable through
            // their public setters.
            Domain = Environment.UserDomainName;
            Username = Environment.UserName;
        }

        #region Private data fields; backing store for public properties

        string _Username;
        string _Password;
        string _Domain;
        bool _LogonFailure;
        Brush _BorderBrush;
        #endregion

        #region Public Properties

        public string Username
        {
            get => _Username;
            set => SetProperty(ref _Username, value);
        }

        public string Password
        {
            get => _Password;
            private set => SetProperty(ref _Password, value);
        }

        public string Domain
        {
            get => _Domain;
            set => SetProperty(ref _Domain, value);
        }

        public bool LogonFailure
        {
            get => _LogonFailure;
            private set => SetProperty(ref _LogonFailure, value);
        }

        public Brush BorderBrush
        {
            get => _BorderBrush;
            private set => SetProperty(ref _BorderBrush, value);
        }
        #endregion

        #region Commands

        public DelegateCommand<PasswordBox> OnLoginOK { get; private set; }
        private bool CanOnLoginOKCommand(PasswordBox password)
        {
            return true;
        }
        /// <summary>
        /// The password is read straight from the control passed as the command parameter, not from
        /// a bound property. A failed check only sets LogonFailure, leaving the popup open for
        /// another attempt.
        /// </summary>
        private void OnLoginOKCommand(PasswordBox passwordBox)
        {
            bool validated = DomainAuthentication(Username, passwordBox.Password, Domain);
            if (validated)
            {
                PopupData.IsOpen = false;
                eventAggregator.GetEvent<IsAuthenticated>().Publish();
            }
            else
            {
                LogonFailure = true;
            }
        }


        public DelegateCommand OnLoginCancel { get; private set; }
        private void OnLoginCancelCommand()
        {
            // Shuts down the application rather than just closing the popup, so the application
            // cannot be used without a successful logon.
            Application.Current.Shutdown();
        }
        #endregion

        #region Local Functions

        /// <summary>
        /// Connects to the domain with the typed credentials, finds the group named in _adminGroup
        /// and scans its members recursively, so members of nested groups count too. Only when a
        /// member's SamAccountName equals username, ignoring case, are the credentials validated,
        /// and that result is returned. A missing group, a non-member or any exception, such as an
        /// unreachable domain, yields false.
        /// </summary>
        public static bool DomainAuthentication(string username, string password, string domainName)
        {
            //https://social.msdn.microsoft.com/Forums/vstudio/en-US/c1c0dc69-a683-4b09-95c2-b2ab6aa248de/validate-user-password-from-the-domain?forum=csharpgeneral
            try
            {
                using (PrincipalContext context = new PrincipalContext(ContextType.Domain, domainName, username, password))
                {
                    GroupPrincipal group = GroupPrincipal.FindByIdentity(context, IdentityType.Name, _adminGroup);
                    if (group != null)
                    {
                        foreach (var groupUser in group.GetMembers(true))
                        {
                            if (string.Equals(groupUser.SamAccountName, username, StringComparison.CurrentCultureIgnoreCase))
                            {
                                return context.ValidateCredentials(username, password);
                            }
                        }
                        group.Dispose();
                    }

                    // username is not member of admin group "pcmover admins"
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        #endregion
    }
}
