/*
 * Edits the license page section of the policy: user name, email, serial number, serial-number
 * visibility and whether the page is shown. The serial number is held encrypted in its backing
 * field, while the getter returns it decrypted. Changing the user, email or serial publishes
 * RegistrationUpdated and rechecks auto navigation, which after a refresh hides the page once all
 * three are filled in. A command looks up the serial on a validation server, parses the XML reply
 * and shows license counts in a dialog. Two more commands accept or cancel a serial entered in a
 * popup.
 */
using System;
using System.Xml;
using System.Net;
using System.Threading.Tasks;
using System.Net.Http;

using Prism.Commands;
using Prism.Events;

using PCmover.Infrastructure;
using static PCmover.Infrastructure.DefaultPolicy;
using PCmover.Tools;
using TransferManager.Infrastructure.UiEvents;

using Unity;
using PolicyEditorModule.Properties;
using Elretra.Tools.Popups;
using TransferManager.Infrastructure;
using System.Windows;

namespace PolicyEditorModule.ViewModels
{
    public class LicensePageTabViewModel : TabViewModelBase
    {
        private bool _RefreshComplete = false;
        private bool _IsPageDisplayed;
        public bool IsPageDisplayed
        {
            get => _IsPageDisplayed;
            set { SetPolicyProperty(nameof(IsPageDisplayed), policy.licensePagePolicy, ref _IsPageDisplayed, value); }
        }
        /// <summary>
        /// All three must contain something other than whitespace, for example a user and an email
        /// with a blank serial gives false.
        /// </summary>
        public bool CanAutoNavigate { get => !string.IsNullOrWhiteSpace(LpUser) && !string.IsNullOrWhiteSpace(LpEmail) && !string.IsNullOrWhiteSpace(LpSerialNumber); }

        private string _LpUser;
        public string LpUser
        {
            get => _LpUser;
            set
            {
                SetPolicyProperty(nameof(LpUser), policy.licensePagePolicy, ref _LpUser, value);
                eventAggregator.GetEvent<RegistrationUpdated>().Publish();
                CheckAutoNavigation();
            }
        }

        private string _LpEmail;
        public string LpEmail
        {
            get => _LpEmail;
            set
            {
                SetPolicyProperty(nameof(LpEmail), policy.licensePagePolicy, ref _LpEmail, value);
                eventAggregator.GetEvent<RegistrationUpdated>().Publish();
                CheckAutoNavigation();
            }
        }

        private string _LpSerialNumber;
        public string LpSerialNumber
        {
            // Returns the empty string when no policy is loaded; otherwise it decrypts the stored
            // value with the engine's FIPS setting.
            get => (policy != null) ? Encryptor.Decrypt(_LpSerialNumber, policy.enginePolicy.UseFips) : string.Empty;
            private set
            {
                // The value is encrypted before it is handed on, so the backing field never holds
                // the plain serial.
                SetPolicyProperty(nameof(LpSerialNumber), policy.licensePagePolicy, ref _LpSerialNumber, Encryptor.Encrypt(value, policy.enginePolicy.UseFips));
                eventAggregator.GetEvent<RegistrationUpdated>().Publish();
                // The license info command is only enabled while a serial exists, so its enabled
                // state is refreshed here.
                OnLicenseInfo.RaiseCanExecuteChanged();
                CheckAutoNavigation();
                // The UI shows a fixed mask, never the real digits, and shows nothing when the
                // serial is empty.
                SNDisplay = string.IsNullOrEmpty(value) ? string.Empty : "•••••••-••••••-•••";
            }
        }

        private string _SNDisplay;
        public string SNDisplay
        {
            get => _SNDisplay;
            set { SetProperty(ref _SNDisplay, value); }
        }

        private bool _LpIsSerialNumberVisible;
        public bool LpIsSerialNumberVisible
        {
            get => _LpIsSerialNumberVisible;
            set { SetPolicyProperty(nameof(LpIsSerialNumberVisible), policy.licensePagePolicy, ref _LpIsSerialNumberVisible, value); }
        }

        private bool _IsSerialNumberPopupOpen = false;
        public bool IsSerialNumberPopupOpen
        {
            get => _IsSerialNumberPopupOpen;
            set { SetProperty(ref _IsSerialNumberPopupOpen, value); }
        }

        public LicensePageTabViewModel(IUnityContainer container, IEventAggregator eventAggregator) : base(container, eventAggregator)
        {
            Title = Resources.LPTitle;
            HelpHtml = Resources.UiLPHelpTop;
            HelpURL = Resources.UiLPHelpURL;
            HelpBottom = Resources.UiLPHelpBottom;

            OnLicenseInfo = new DelegateCommand(OnLicenseInfoCommand, CanOnLicenseInfoCommand);
            OnSerialNumberChanged = new DelegateCommand<string>(OnSerialNumberChangedCommand, CanOnSerialNumberChangedCommand);
            OnSerialNumberCancelled = new DelegateCommand(OnSerialNumberCancelledCommand, CanOnSerialNumberCancelledCommand);
        }

        public override void RefreshPage(bool setDefault)
        {
            var p = setDefault ? UnchangedPolicy : policy;

            IsPageDisplayed = p.licensePagePolicy.IsPageDisplayed;
            LpUser = p.licensePagePolicy.LpUser;
            LpEmail = p.licensePagePolicy.LpEmail;
            // The stored serial is decrypted here and re-encrypted by the setter; the FIPS setting
            // always comes from the working policy, even when p is UnchangedPolicy.
            LpSerialNumber = Encryptor.Decrypt(p.licensePagePolicy.LpSerialNumber, policy.enginePolicy.UseFips);
            LpIsSerialNumberVisible = p.licensePagePolicy.LpIsSerialNumberVisible;
            _RefreshComplete = true;
            CheckAutoNavigation();
        }

        private void CheckAutoNavigation()
        {
            if (!_RefreshComplete) return;
            RaisePropertyChanged(nameof(CanAutoNavigate));
            // Unlike the get-installed page, this sets the flag both ways: the page is hidden when
            // all details are present and shown otherwise.
            IsPageDisplayed = !CanAutoNavigate;
        }

        protected override void SetTabImage() => IsModified = Changed(UnchangedPolicy?.licensePagePolicy, policy?.licensePagePolicy);

        #region Command handlers

        public DelegateCommand OnLicenseInfo { get; }
        private bool CanOnLicenseInfoCommand() => !string.IsNullOrWhiteSpace(LpSerialNumber);

        /// <summary>
        /// Runs as async void, so every failure must be caught here and reported through a dialog
        /// rather than left to escape.
        /// </summary>
        private async void OnLicenseInfoCommand()
        {
            try
            {
                #region [ LoadXElementFromLicenseServer ]
                var qSN = LpSerialNumber;
                // The serial is sent as a query parameter of the validation server URL.
                var sURL = $@"{Resources.URL_ValidationServer}/reg/QuerySn.php?key={qSN}";

                var xml = await LoadXElementAsync(sURL);

                var xd = new XmlDocument();
                xd.LoadXml(xml);

                // A missing element makes the indexer return null, and the resulting
                // NullReferenceException is reported below as a missing serial number.
                var Licenses = xd["TagsSp"]["Key"]["Licenses"].InnerText;
                var Used = xd["TagsSp"]["Key"]["Used"].InnerText;
                var EndDate = xd["TagsSp"]["Key"]["EndDate"].InnerText;
                var Type = string.Empty;

                // Type is optional: a missing or non-numeric value is swallowed and leaves Type
                // empty, so it is left out of the message.
                try
                {
                    var is_Type = (ValidateType)Convert.ToInt16(xd["TagsSp"]["Key"]["Type"].InnerText);
                    Type = is_Type.ToString();
                }
                catch
                {
                }

                var InfoMess = Environment.NewLine + Resources.LPLicenses + " " + Licenses + Environment.NewLine + Resources.LPUsed + " " + Used;
                // End dates beginning with "0" are left out of the message.
                if (!EndDate.StartsWith("0")) InfoMess += Environment.NewLine + Resources.LPEndDate + " " + EndDate;
                if (!string.IsNullOrWhiteSpace(Type)) InfoMess += Environment.NewLine + Resources.LPType + " " + Type;
                InfoMess += Environment.NewLine;

                await WPFMessageBox.ShowDialogAsync(container, eventAggregator, InfoMess , Resources.LPInfoCaption );

                #endregion [ LoadXElementFromLicenseServer ]
            }
            catch (NullReferenceException)
            {
                await WPFMessageBox.ShowDialogAsync(container, eventAggregator, Resources.LpNoSerialNumberInfo, Resources.ERROR);
            }
            catch (Exception ex)
            {
                await WPFMessageBox.ShowDialogAsync(container, eventAggregator, ex.Message, Resources.ERROR);
            }
        }

        public DelegateCommand<string> OnSerialNumberChanged { get; private set; }
        private bool CanOnSerialNumberChangedCommand(string sn) => true;
        private void OnSerialNumberChangedCommand(string sn)
        {
            LpSerialNumber = sn;
            // Closing the popup follows the update so the entered serial is applied first.
            this.IsSerialNumberPopupOpen = false;
        }

        public DelegateCommand OnSerialNumberCancelled { get; private set; }
        private bool CanOnSerialNumberCancelledCommand() => true;
        private void OnSerialNumberCancelledCommand()
        {
            this.IsSerialNumberPopupOpen = false;
        }

        #endregion

        /// <summary>
        /// Fetches the server reply as a raw string; the caller does the XML parsing.
        /// </summary>
        private static async Task<string> LoadXElementAsync(string uri)
        {
            using (HttpClient client = new HttpClient())
            {
                System.Uri URI = new System.Uri(uri);
                // This sets TLS 1.2 for the whole process, not only for this request.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                var servicePoint = ServicePointManager.FindServicePoint(URI);
                // Turns off the Expect: 100-continue handshake for this host's service point
                // before the GET is sent.
                servicePoint.Expect100Continue = false;
                var xmlString = await client.GetStringAsync(URI);
                return xmlString;
            }
        }

    }
}
