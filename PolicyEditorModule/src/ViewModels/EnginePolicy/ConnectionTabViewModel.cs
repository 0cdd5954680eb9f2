/*
 * Backs the connection tab of an engine policy editor. Each bindable property mirrors one field of
 * policy.enginePolicy.Connection (network ports and SSL, file/VAN transfer with AWS, GCS and Azure
 * cloud storage, crossover and USB) and hands every edit to SetPolicyProperty along with the
 * policy member name and the object that owns it. RefreshPage loads every field from either the
 * working policy or UnchangedPolicy, and RefreshCloudSettings reloads the cloud block, which the
 * CloudBased setter also triggers. Secrets sit encrypted in backing fields and are decrypted by
 * getters, while separate display strings show only a mask or a set/not-set text. Commands drive
 * file dialogs for CA certificates and JSON credential files, popups for the VAN password and
 * cloud secrets, and an asynchronous cloud check that CancelCloudVerification can cancel through a
 * shared CancellationTokenSource.
 */
using Elretra.Tools.Popups;
using static Elretra.Tools.Popups.PopupEvents;
using Unity;
using PCmover.Infrastructure;
using Prism.Commands;
using Prism.Events;
using System;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using static PCmover.Infrastructure.EnginePolicy.ConnectionPolicy;
using static PolicyEditorModule.Properties.Resources;
using MessageBox = Elretra.Tools.Popups.WPFMessageBox;
using Tools = PCmover.Tools;

namespace PolicyEditorModule.ViewModels.EnginePolicy
{
	public class ConnectionTabViewModel : TabViewModelBase
	{
		#region CONSTRUCTORS
		/// <summary>
		/// Sets the tab title and help texts from resources, then builds every command so the view
		/// can bind to them.
		/// </summary>
		public ConnectionTabViewModel(IUnityContainer container, IEventAggregator eventAggregator) : base(container, eventAggregator)
		{
			Title = ConnectionTitle;
			HelpHtml = EngConHelp;
			HelpURL = EngConHelpURL;
			HelpBottom = EngConHelpBottom;
			// The commands must exist before any property setter runs: the GCS setters call
			// OnClearJson.RaiseCanExecuteChanged, which would throw a NullReferenceException if
			// OnClearJson were still null when RefreshPage first fills the tab.
			OnBrowseCert = new DelegateCommand(OnBrowseCertCommand, CanOnBrowseCertCommand);
			OnDeleteCert = new DelegateCommand(OnDeleteCertCommand, CanOnDeleteCertCommand);
			OnPasswordCancelled = new DelegateCommand(OnPasswordCancelledCommand, CanOnPasswordCancelledCommand);
			OnSavePassword = new DelegateCommand<object>(OnSavePasswordCommand, CanOnSavePasswordCommand);
			OnBrowseJson = new DelegateCommand<string>(OnBrowseJsonCommand, CanOnBrowseJsonCommand);
			OnClearJson = new DelegateCommand<string>(OnClearJsonCommand, CanOnClearJsonCommand);
			OnSetCloudSecret = new DelegateCommand<string>(OnSetCloudSecretCommand, CanOnSetCloudSecretCommand);
			OnCloudSecretChanged = new DelegateCommand<string>(OnCloudSecretChangedCommand, CanOnCloudSecretChangedCommand);
			OnCloudSecretCancelled = new DelegateCommand(OnCloudSecretCancelledCommand, CanOnCloudSecretCancelledCommand);
			VerifyCloudSettings = new DelegateCommand(OnVerifyCloudSettings, CanOnVerifyCloudSettings);
			SetAWSCredentials = new DelegateCommand<object>(OnSetAWSCredentials, CanOnSetAWSCredentials);
			CancelAWSCredentials = new DelegateCommand<object>(OnCancelAWSCredentials, CanOnCancelAWSCredentials);
			CancelCloudVerification = new DelegateCommand(OnCancelCloudVerification, CanOnCancelCloudVerification);
		}

		/// <summary>
		/// Parses a branding resource string with Convert.ToBoolean, so the resource must read
		/// "True" or "False" in any letter case; any other non-null text throws a FormatException
		/// when the binding reads this property.
		/// </summary>
		public bool ShowSSLOptions { get => Convert.ToBoolean(PcmBrandUI.Properties.Resources.Feature_ShowAdvancedSSLSettings); }
		#endregion

		#region PROPERTIES
		/// <summary>
		/// Each policy-backed property passes SetPolicyProperty the member name, the policy object
		/// that owns that member, its own backing field and the new value; the getter returns only
		/// the backing field, so the view sees what was last set through this class.
		/// </summary>
		public bool NetworkEnabled { get { return _NetworkEnabled; } set { SetPolicyProperty("Enable", policy.enginePolicy.Connection.Network, ref _NetworkEnabled, value); } } private bool _NetworkEnabled;
		public int UdpDiscoveryPort { get { return _UdpDiscoveryPort; } set { SetPolicyProperty("UdpDiscoveryPort", policy.enginePolicy.Connection.Network.Settings, ref _UdpDiscoveryPort, value); } } private int _UdpDiscoveryPort;
		public int TcpConnectPort { get { return _TcpConnectPort; } set { SetPolicyProperty("TcpConnectPort", policy.enginePolicy.Connection.Network.Settings, ref _TcpConnectPort, value); } } private int _TcpConnectPort;
		public int UdpConnectPort { get { return _UdpConnectPort; } set { SetPolicyProperty("UdpConnectPort", policy.enginePolicy.Connection.Network.Settings, ref _UdpConnectPort, value); } } private int _UdpConnectPort;
		public int SSLConnectPort { get { return _SSLConnectPort; } set { SetPolicyProperty("SSLConnectPort", policy.enginePolicy.Connection.Network.Settings, ref _SSLConnectPort, value); } } private int _SSLConnectPort;
		/// <summary>
		/// SSLFlags is combined bitwise: OnBrowseCertCommand ORs in SSLImportUserCertificate and
		/// OnDeleteCertCommand masks it out, leaving every other bit as loaded.
		/// </summary>
		public SSLFlags SslFlags { get { return _SslFlags; } set { SetPolicyProperty("SSLFlags", policy.enginePolicy.Connection.Network.Settings, ref _SslFlags, value); } } private SSLFlags _SslFlags;
		/// <summary>
		/// Holds the imported CA chain as Base64 text of the PKCS7 bytes built by ConvertCAFile, or
		/// an empty string after a delete.
		/// </summary>
		public string CustomerCA { get { return _CustomerCA; } set { SetPolicyProperty("Cert", policy.enginePolicy.Connection.Network.CustomerCA, ref _CustomerCA, value); } } private string _CustomerCA;
		/// <summary>
		/// Holds only the file name from Path.GetFileName, not the folder it was picked from.
		/// </summary>
		public string CertificateFilename { get { return _CertificateFilename; } set { SetPolicyProperty("File", policy.enginePolicy.Connection.Network.CustomerCA, ref _CertificateFilename, value); } } private string _CertificateFilename;
		public bool FileEnabled { get { return (_FileEnabled); } set { SetPolicyProperty("Enable", policy.enginePolicy.Connection.File, ref _FileEnabled, value); } } private bool _FileEnabled;
		public bool ShowVanDelete { get { return _ShowVanDelete; } set { SetPolicyProperty("ShowDelete", policy.enginePolicy.Connection.File.Settings, ref _ShowVanDelete, value); } } private bool _ShowVanDelete;
		public bool SpanNotify { get { return _SpanNotify; } set { SetPolicyProperty("SpanNotify", policy.enginePolicy.Connection.File.Settings, ref _SpanNotify, value); } } private bool _SpanNotify;
		/// <summary>
		/// Upper-cases the span size before storing it, so "650m" is kept as "650M"; null passes
		/// through as null because of the ?. operator.
		/// </summary>
		public string SpanSize { get { return _SpanSize; } set { SetPolicyProperty("SpanSize", policy.enginePolicy.Connection.File.Settings, ref _SpanSize, value?.ToUpper()); } } private string _SpanSize;
		/// <summary>
		/// While Encrypt is true, any value is overridden to true, so the box cannot be cleared
		/// until encryption is turned off first.
		/// </summary>
		public bool RequireVanPassword { get { return _RequireVanPassword; } set { if (Encrypt) value = true; SetPolicyProperty("Required", policy.enginePolicy.Connection.File.VanPassword, ref _RequireVanPassword, value); } } private bool _RequireVanPassword;
		public bool Span { get { return _Span; } set { SetPolicyProperty("Span", policy.enginePolicy.Connection.File.Settings, ref _Span, value); } } private bool _Span;
		public bool ModifyVanPassword { get { return _ModifyVanPassword; } set { SetPolicyProperty("Modify", policy.enginePolicy.Connection.File.VanPassword, ref _ModifyVanPassword, value); } } private bool _ModifyVanPassword;
		public string VanPassword
		{
			// Decrypts the stored value on every read using the policy's UseFips setting; before a
			// policy is present it returns an empty string instead.
			get { if (policy != null) return Tools.Encryptor.Decrypt(_VanPassword, policy.enginePolicy.UseFips); else return string.Empty; }
			// Encrypts with the same UseFips flag before storing, then sets PWDisplay to a fixed
			// mask for any non-empty password and to an empty string for null or empty, so the
			// real length is never shown.
			set { SetPolicyProperty("Value", policy.enginePolicy.Connection.File.VanPassword, ref _VanPassword, Tools.Encryptor.Encrypt(value, policy.enginePolicy.UseFips)); PWDisplay = value == null || value.Equals(string.Empty) ? string.Empty : "•••••••••••"; }
		} private string _VanPassword;
		/// <summary>
		/// Display-only text for the VAN password; it is not written to the policy.
		/// </summary>
		public string PWDisplay { get { return _PWDisplay; } set { SetProperty(ref _PWDisplay, value); } } private string _PWDisplay;
		/// <summary>
		/// Turning encryption on also sets RequireVanPassword to true, and the RequireVanPassword
		/// setter keeps it there; turning it off leaves the requirement as it was.
		/// </summary>
		public bool Encrypt { get { return _Encrypt; } set { SetPolicyProperty("Encrypt", policy.enginePolicy.Connection.File.Settings, ref _Encrypt, value); if (_Encrypt) { RequireVanPassword = true; } } } private bool _Encrypt;
		public bool CertificateBased { get { return _CertificateBased; } set { SetPolicyProperty("CertificateBased", policy.enginePolicy.Connection.File.Settings, ref _CertificateBased, value); } } private bool _CertificateBased;
		/// <summary>
		/// Raised for two seconds by OnSavePasswordCommand when the two password boxes differ, then
		/// lowered again.
		/// </summary>
		public bool IsPasswordMismatch { get { return _IsPasswordMismatch; } set { SetProperty(ref _IsPasswordMismatch, value); } } private bool _IsPasswordMismatch;
		public bool IsPasswordPopupOpen { get { return _IsPasswordPopupOpen; } set { SetProperty(ref _IsPasswordPopupOpen, value); } } private bool _IsPasswordPopupOpen;

		public string CloudBased
		{
			get { return _CloudBased; }
			// After storing the provider choice, reloads the whole cloud block from the working
			// policy's File settings so the AWS, GCS and Azure fields match what that policy
			// holds.
			set { SetPolicyProperty("CloudBased", policy.enginePolicy.Connection.File.Settings, ref _CloudBased, value); RefreshCloudSettings(policy.enginePolicy.Connection.File); }
		}

		private string _CloudBased;

		public bool IsCloudSecretPopupOpen { get { return _IsCloudSecretPopupOpen; } set { SetProperty(ref _IsCloudSecretPopupOpen, value); } } private bool _IsCloudSecretPopupOpen;
		public string CloudSecretPopupTitle { get { return _CloudSecretPopupTitle; } set { SetProperty(ref _CloudSecretPopupTitle, value); } } private string _CloudSecretPopupTitle;
		public string CloudSecretPopupText { get { return _CloudSecretPopupText; } set { SetProperty(ref _CloudSecretPopupText, value); } } private string _CloudSecretPopupText;
		/// <summary>
		/// True only while OnVerifyCloudSettings is waiting for the cloud check and its one-second
		/// pause.
		/// </summary>
		public bool VerifyingCloudSettings { get { return _VerifyingCloudSettings; } set { SetProperty(ref _VerifyingCloudSettings, value); } } private bool _VerifyingCloudSettings;
		/// <summary>
		/// Pack URI of a green check or red cross image after a check; empty before a check and
		/// after any policy edit reaches SetTabImage.
		/// </summary>
		public string CloudVerificationImage { get { return _CloudVerificationImage; } set { SetProperty(ref _CloudVerificationImage, value); } } private string _CloudVerificationImage;

		public string Region { get { return _Region; } set { SetPolicyProperty("Region", policy.enginePolicy.Connection.File.AWSSettings, ref _Region, value); } } private string _Region;
		public string Bucket { get { return _Bucket; } set { SetPolicyProperty("Bucket", policy.enginePolicy.Connection.File.AWSSettings, ref _Bucket, value); } } private string _Bucket;
		/// <summary>
		/// Appends a trailing slash to a non-empty prefix, so "backups" is stored as "backups/"
		/// while "backups/" and empty or null values are stored unchanged.
		/// </summary>
		public string KeyPrefix { get { return _KeyPrefix; } set { if (value != null && value.Length > 0 && !value.EndsWith("/")) value += "/"; SetPolicyProperty("KeyPrefix", policy.enginePolicy.Connection.File.AWSSettings, ref _KeyPrefix, value); } } private string _KeyPrefix;
		// AWS Authentication
		public string AWSAuthentication { get { return _AWSAuthentication; } set { SetPolicyProperty("Authentication", policy.enginePolicy.Connection.File.AWSSettings, ref _AWSAuthentication, value); } } private string _AWSAuthentication;

		public string Account { get { return _Account; } set { SetPolicyProperty("Account", policy.enginePolicy.Connection.File.AWSSettings, ref _Account, value); } } private string _Account;
		public string ClientId { get { return _ClientId; } set { SetPolicyProperty("ClientId", policy.enginePolicy.Connection.File.AWSSettings, ref _ClientId, value); } } private string _ClientId;
		public string UserPoolId { get { return _UserPoolId; } set { SetPolicyProperty("UserPoolId", policy.enginePolicy.Connection.File.AWSSettings, ref _UserPoolId, value); } } private string _UserPoolId;
		public string IdentityPoolId { get { return _IdentityPoolId; } set { SetPolicyProperty("IdentityPoolId", policy.enginePolicy.Connection.File.AWSSettings, ref _IdentityPoolId, value); } } private string _IdentityPoolId;
		public string AccessKey { get { return _AccessKey; } set { SetPolicyProperty("AccessKey", policy.enginePolicy.Connection.File.AWSSettings, ref _AccessKey, value); } } private string _AccessKey;

		public string FileAWSSecret
		{
			// Decrypts with the Secret object's own fips flag rather than the policy-wide UseFips;
			// a null backing field reads as an empty string.
			get { if (_FileAWSSecret != null) { return Tools.Encryptor.Decrypt(_FileAWSSecret, policy.enginePolicy.Connection.File.AWSSettings.Secret.fips); } else return string.Empty; }
			// Encrypts a non-null value before storing it; null leaves the stored secret
			// untouched, but the mask indicator is still recomputed from whatever is stored.
			set { if (value != null) { string encrypted = Tools.Encryptor.Encrypt(value, policy.enginePolicy.Connection.File.AWSSettings.Secret.fips); SetPolicyProperty("Value", policy.enginePolicy.Connection.File.AWSSettings.Secret, ref _FileAWSSecret, encrypted); } FileAWSSecretSetIndicator = string.IsNullOrWhiteSpace(_FileAWSSecret) ? "" : "••••••••••••"; }
		} private string _FileAWSSecret;

		/// <summary>
		/// Shows a fixed mask whenever an encrypted AWS secret is stored and an empty string when
		/// the stored field is null or whitespace; the secret itself is never shown.
		/// </summary>
		public string FileAWSSecretSetIndicator { get { return _FileAWSSecretSetIndicator; } set { SetProperty(ref _FileAWSSecretSetIndicator, value); } } private string _FileAWSSecretSetIndicator;

		public bool IsAWSCognitoUserPwPromptOpen { get { return _IsAWSCognitoUserPwPromptOpen; } set { SetProperty(ref _IsAWSCognitoUserPwPromptOpen, value); } } private bool _IsAWSCognitoUserPwPromptOpen;
		/// <summary>
		/// Bound to the Cognito user prompt only; it is kept through SetProperty and not written to
		/// the policy.
		/// </summary>
		public string AWSCognitoUser { get { return _AWSCognitoUser; } set { SetProperty(ref _AWSCognitoUser, value); } } private string _AWSCognitoUser;

		public string AwsDomain { get { return _AwsDomain; } set { SetPolicyProperty("Domain", policy.enginePolicy.Connection.File.AWSSettings, ref _AwsDomain, value); } } private string _AwsDomain;
		public string AwsRedirectUrl { get { return _AwsRedirectUrl; } set { SetPolicyProperty("RedirectUrl", policy.enginePolicy.Connection.File.AWSSettings, ref _AwsRedirectUrl, value); } } private string _AwsRedirectUrl;

		// GCS
		public string GCSAuthentication { get { return _GCSAuthentication; } set { SetPolicyProperty("Authentication", policy.enginePolicy.Connection.File.GCSSettings, ref _GCSAuthentication, value); OnClearJson.RaiseCanExecuteChanged(); } } private string _GCSAuthentication;
		public string GCSBucket { get { return _GCSBucket; } set { SetPolicyProperty("Bucket", policy.enginePolicy.Connection.File.GCSSettings, ref _GCSBucket, value); } } private string _GCSBucket;
		/// <summary>
		/// Same trailing-slash rule as KeyPrefix, so "gcs/data" becomes "gcs/data/".
		/// </summary>
		public string GCSKeyPrefix { get { return _GCSKeyPrefix; } set { if (value != null && value.Length > 0 && !value.EndsWith("/")) value += "/"; SetPolicyProperty("KeyPrefix", policy.enginePolicy.Connection.File.GCSSettings, ref _GCSKeyPrefix, value); } } private string _GCSKeyPrefix;
		public string GCSClientSecret
		{
			// The stored value is already encrypted text, so the getter decrypts with the
			// ClientSecret object's fips flag; null reads as an empty string.
			get { if (_GCSClientSecret != null) { return Tools.Encryptor.Decrypt(_GCSClientSecret, policy.enginePolicy.Connection.File.GCSSettings.ClientSecret.fips); } else return string.Empty; }
			// Unlike the AWS and Azure secrets, this setter stores the value as given without
			// encrypting it, so callers must pass ciphertext, as OnBrowseJsonCommand and
			// RefreshCloudSettings do. It then sets OAuth2Desc to the set or not-set text and
			// re-evaluates whether Clear can run.
			set { if (value != null) { SetPolicyProperty("Value", policy.enginePolicy.Connection.File.GCSSettings.ClientSecret, ref _GCSClientSecret, value); } OAuth2Desc = string.IsNullOrWhiteSpace(GCSClientSecret) ? EngConJsonNotSet : EngConJsonSet; OnClearJson.RaiseCanExecuteChanged(); }
		} private string _GCSClientSecret;
		public string GCSServiceAccount
		{
			get { if (_GCSServiceAccount != null) { return Tools.Encryptor.Decrypt(_GCSServiceAccount, policy.enginePolicy.Connection.File.GCSSettings.ServiceAccount.fips); } else return string.Empty; }
			// Same contract as GCSClientSecret: the value must already be encrypted, the
			// description text follows whether the decrypted JSON is blank, and OnClearJson is
			// re-evaluated.
			set { if (value != null) { SetPolicyProperty("Value", policy.enginePolicy.Connection.File.GCSSettings.ServiceAccount, ref _GCSServiceAccount, value); } ServiceAccountDesc = string.IsNullOrWhiteSpace(GCSServiceAccount) ? EngConJsonNotSet : EngConJsonSet; OnClearJson.RaiseCanExecuteChanged(); }
		} private string _GCSServiceAccount;
		public string OAuth2Desc { get { return _OAuth2Desc; } set { SetProperty(ref _OAuth2Desc, value); } } private string _OAuth2Desc;
		public string ServiceAccountDesc { get { return _ServiceAccountDesc; } set { SetProperty(ref _ServiceAccountDesc, value); } } private string _ServiceAccountDesc;

		// Azure-specific properties
		public string AzStorageAccount { get { return _AzStorageAccount; } set { SetPolicyProperty("StorageAccount", policy.enginePolicy.Connection.File.AzureSettings, ref _AzStorageAccount, value); } } private string _AzStorageAccount;
		public string AzContainer { get { return _AzContainer; } set { SetPolicyProperty("Container", policy.enginePolicy.Connection.File.AzureSettings, ref _AzContainer, value); } } private string _AzContainer;
		/// <summary>
		/// Same trailing-slash rule as the AWS and GCS prefixes, so "archive" is stored as
		/// "archive/".
		/// </summary>
		public string AzPrefix { get { return _AzPrefix; } set { if (value != null && value.Length > 0 && !value.EndsWith("/")) value += "/"; SetPolicyProperty("Prefix", policy.enginePolicy.Connection.File.AzureSettings, ref _AzPrefix, value); } } private string _AzPrefix;
		public string AzAuthentication { get { return _AzAuthentication; } set { SetPolicyProperty("Authentication", policy.enginePolicy.Connection.File.AzureSettings, ref _AzAuthentication, value); } } private string _AzAuthentication;
		public string AzClientId { get { return _AzClientId; } set { SetPolicyProperty("ClientId", policy.enginePolicy.Connection.File.AzureSettings, ref _AzClientId, value); } } private string _AzClientId;
		public string AzTenantId { get { return _AzTenantId; } set { SetPolicyProperty("TenantId", policy.enginePolicy.Connection.File.AzureSettings, ref _AzTenantId, value); } } private string _AzTenantId;
		/// <summary>
		/// Not written to the policy; RefreshCloudSettings sets it to true whenever a non-empty
		/// Azure access key was loaded.
		/// </summary>
		public bool AzSaveCredentials { get { return _AzSaveCredentials; } set { SetProperty(ref _AzSaveCredentials, value); } } private bool _AzSaveCredentials;
		/// <summary>
		/// Decrypts with the AccessKey object's fips flag; a null backing field reads as an empty
		/// string.
		/// </summary>
		public string AzAccessKey { get { if (_AzAccessKey != null) { return Tools.Encryptor.Decrypt(_AzAccessKey, policy.enginePolicy.Connection.File.AzureSettings.AccessKey.fips); } else return string.Empty; }
			// Encrypts a non-null key before storing it, and refreshes the mask indicator from the
			// stored ciphertext even when the value was null.
			set { if (value != null) { string encrypted = Tools.Encryptor.Encrypt(value, policy.enginePolicy.Connection.File.AzureSettings.AccessKey.fips); SetPolicyProperty("Value", policy.enginePolicy.Connection.File.AzureSettings.AccessKey, ref _AzAccessKey, encrypted); } AzAccessKeySetIndicator = string.IsNullOrWhiteSpace(_AzAccessKey) ? "" : "••••••••••••"; }
		} private string _AzAccessKey;
		public string AzAccessKeySetIndicator { get { return _AzAccessKeySetIndicator; } set { SetProperty(ref _AzAccessKeySetIndicator, value); } } private string _AzAccessKeySetIndicator;

		public bool CrossoverEnabled { get { return (_CrossoverEnabled); } set { SetPolicyProperty("Enable", policy.enginePolicy.Connection.Crossover, ref _CrossoverEnabled, value); } } private bool _CrossoverEnabled;

		public bool USBEnabled { get { return (_USBEnabled); } set { SetPolicyProperty("Enable", policy.enginePolicy.Connection.USB, ref _USBEnabled, value); } } private bool _USBEnabled;

        public bool IsGovEdition
        {
            get
            {
				// Always false in this class, so anything bound to it behaves as the standard
				// edition.
				return false;
            }
        }


        #endregion

        #region METHODS
        /// <summary>
        /// Converts a CA file (including chain) into a PKCS7 on memory
        /// </summary>
        /// <param name="file">The certificate file</param>
        /// <param name="traceString">Output trace</param>
        /// <returns>The certificate file encoded on PKCS7, null if conversion not possible</returns>
        static byte[] ConvertCAFile(string file, out string traceString)
        {
            // The trace collects one line per step and is shown to the user when the import fails.
            traceString = string.Format("CA File: {0}", file);
            try
            {
                string rootCA = null;
                X509Certificate2Collection collection = new X509Certificate2Collection();
                // X509Certificate2Collection.Import reads a single certificate or a PKCS7 bundle;
                // unreadable or unsupported files throw, and the catch below reports the error.
                collection.Import(file);
                foreach (X509Certificate2 cert in collection)
                {
                    traceString += Environment.NewLine + string.Format("Checking: {0}", cert.GetNameInfo(X509NameType.SimpleName, false));

                    // A certificate whose issuer equals its subject is treated as the self-signed
                    // root; the comparison is on the distinguished-name strings.
                    if (cert.Issuer.Equals(cert.Subject))
                    {
                        rootCA = cert.GetNameInfo(X509NameType.SimpleName, false);
                        traceString += Environment.NewLine + string.Format("Assuming root certificate: {0}", rootCA);
                        // A root needs no issuer lookup. If a file holds several self-signed
                        // certificates, rootCA ends up with the name of the last one, and only its
                        // being non-null matters below.
                        continue;
                    }

                    // Every non-root certificate must have its issuer in the same file, matched by
                    // distinguished name; validOnly is false, so an expired issuer still counts.
                    X509Certificate2Collection issuer = collection.Find(X509FindType.FindBySubjectDistinguishedName, cert.Issuer, false);
                    if (issuer.Count == 0)
                    {
                        traceString += Environment.NewLine + string.Format("Issuer for {0} not found!", cert.GetNameInfo(X509NameType.SimpleName, false));
                        return null; // unable to convert
                    }
                }

                // A file passes only if it held a root and every other certificate's issuer was
                // found. For example, leaf, intermediate and root together pass, while a lone leaf
                // fails at the issuer lookup and a lone intermediate without its root fails the
                // same way.
                if (rootCA == null)
                {
                    traceString += Environment.NewLine + string.Format("Root/self-signed certificate not found in {0}", file);
                    return null; // unable to convert
                }

                // Exports the whole collection, root included, as PKCS7 bytes for the caller to
                // Base64-encode.
                return collection.Export(X509ContentType.Pkcs7);
            }
            catch (Exception e)
            {
                // Replaces the trace rather than appending to it, so the user sees only the
                // exception message.
                traceString = string.Format("Exception reading CA: {0}", e.Message);
            }

            return null;
        }

        #region IMPORT/DELETE CERT
        #region DELEGATE: Browse Cert
        /// <summary>
        /// Gets the command that browses for certificate files.
        /// </summary>
        public DelegateCommand OnBrowseCert { get; }

        /// <summary>
        /// Determines whether the browse cert delegate can execute.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance can execute; otherwise, <c>false</c>.
        /// </returns>
        private bool CanOnBrowseCertCommand()
        {
            return true;
        }

        /// <summary>
        /// Handles the command to browse for certificate files.
        /// </summary>
        private void OnBrowseCertCommand()
        {
            OpenFileDialog fileDialog = new OpenFileDialog();
            // The first filter entry limits the dialog to .cer and .p7b files, and the second
            // allows any file.
            fileDialog.Filter = EngConCertFilter + " (*.cer,*.p7b)|*.cer;*.p7b|All files (*.*)|*.*";
            fileDialog.CheckFileExists = true;
            if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string traceString;
                // The conversion result decides the branch: non-null bytes are stored; null means
                // the trace explains why the import failed.
                byte[] pkcs7data = ConvertCAFile(fileDialog.FileName, out traceString);
                if (pkcs7data != null)
                {
                    // All three policy values change together on success, so the stored
                    // certificate, its shown file name and the import flag stay in step.
                    CertificateFilename = Path.GetFileName(fileDialog.FileName);
                    CustomerCA = Convert.ToBase64String(pkcs7data);
                    SslFlags |= SSLFlags.SSLImportUserCertificate;
                }
                else
                {
                    string message = EngConCertImportFailedMessage + Environment.NewLine + traceString;
                    // The dialog task is started but not awaited, so the command returns while the
                    // message is still showing and nothing here reacts to its result.
                    MessageBox.ShowDialogAsync(container, eventAggregator, message, EngConCertImportFailedTitle, MBType.OK, MessageBoxImage.None).ConfigureAwait(false);
                }
            }
        }
        #endregion

        #region DELEGATE: Delete Cert
        /// <summary>
        /// Gets the DeleteCertCommand.
        /// </summary>
        public DelegateCommand OnDeleteCert { get; }

        /// <summary>
        /// Determines whether the delete cert delegate can execute.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance can execute; otherwise, <c>false</c>.
        /// </returns>
        private bool CanOnDeleteCertCommand()
        {
            return true;
        }

        /// <summary>
        /// Handles the command to delete the currently selected certificate file.
        /// </summary>
        private void OnDeleteCertCommand()
        {
            // Clears the certificate and its name and removes only the SSLImportUserCertificate
            // bit, reversing OnBrowseCertCommand.
            CertificateFilename = string.Empty;
            CustomerCA = string.Empty;
            SslFlags &= ~SSLFlags.SSLImportUserCertificate;
        }
        #endregion
        #endregion

        #region VAN PASSWORD
        public DelegateCommand OnPasswordCancelled { get; private set; }

        /// <summary>
        /// Determines whether the password cancelled delegate command can execute.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance can execute; otherwise, <c>false</c>.
        /// </returns>
        private bool CanOnPasswordCancelledCommand()
        {
            return true;
        }

        /// <summary>
        /// Called when the manage van settings is cancelled.
        /// </summary>
        private void OnPasswordCancelledCommand()
        {
            // Closes the popup without touching the stored password; the password boxes keep
            // whatever was typed.
            IsPasswordPopupOpen = false;
        }

        public DelegateCommand<object> OnSavePassword { get; private set; }

        /// <summary>
        /// Determines whether the save password delegate command can execute.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance can execute; otherwise, <c>false</c>.
        /// </returns>
        private bool CanOnSavePasswordCommand(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Called when the Manage Van Settings is Confirmed.
        /// </summary>
        private async void OnSavePasswordCommand(object parameter)
        {
            // A null parameter skips all checks and just closes the popup, leaving the stored
            // password unchanged.
            if (parameter != null)
            {
                // The parameter is expected to be an object array whose first two items are
                // PasswordBoxes, the new password and its confirmation; any other shape throws on
                // the cast or on the null result of as.
                object[] values = (object[])parameter;
                if ((values[0] as PasswordBox).Password.Equals((values[1] as PasswordBox).Password))
                {
                    PasswordBox pw = values[0] as PasswordBox;
                    // The length check below returns early without storing the password,
                    // clearing the boxes or closing the popup.

					// check if the user is trying to save an empty password.
                    // If they are, they want a settings only van, which is correct when the password is empty
                    if (!string.IsNullOrEmpty(pw.Password) && (pw.Password.Length < 8 || pw.Password.Length > 255))
                    {
                        // Non-empty passwords must be 8 to 255 characters inclusive: 7 characters
                        // is rejected, 8 and 255 pass, 256 is rejected. An empty password skips
                        // this check.
                        await MessageBox.ShowDialogAsync(container, eventAggregator, ErrorVanPasswordLength, ERROR, MBType.OK, MessageBoxImage.Error, MessageBoxResult.None);
                        return;
                    }

                    // Goes through the VanPassword setter, which encrypts the text and updates the
                    // masked display.
                    VanPassword = pw.Password;

                    // Passwords are good so reset them both
                    (values[0] as PasswordBox).Clear();
                    (values[1] as PasswordBox).Clear();
                }
                else
                {
                    // Passwords are not good so pop some Warning!
                    IsPasswordMismatch = true;
                    // The popup stays open on a mismatch; after the two-second warning the user
                    // can retype.
                    await Task.Delay(2000);
                    IsPasswordMismatch = false;
                    return;
                }
            }
            // Reached only on a successful save or a null parameter; both failure paths return
            // earlier with the popup still open.
            IsPasswordPopupOpen = false;
        }
        #endregion

        #region JSON FILES
        #region DELEGATE: Browse Json
        /// <summary>
        /// Gets the command that browses for JSON files for OAuth2 or Service Account Authentication for Google.
        /// </summary>
        public DelegateCommand<string> OnBrowseJson { get; private set; }

        /// <summary>
        /// Determines whether the browse JSON delegate can execute.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance can execute; otherwise, <c>false</c>.
        /// </returns>
        private bool CanOnBrowseJsonCommand(string parameter)
        {
            return true;
        }

        /// <summary>
        /// Handles the delegate to browse for JSON files for OAuth2 or Service Account Authentication for Google.
        /// </summary>
        private void OnBrowseJsonCommand(string parameter)
        {
            // The parameter chooses the target: "ServiceAccount" or "OAuth2"; any other value
            // reads the file and discards it.
            OpenFileDialog fileDialog = new OpenFileDialog();
            fileDialog.Filter = EngConJsonFilter + " (*.json)|*.json|All files (*.*)|*.*";
            fileDialog.CheckFileExists = true;
            if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string json = File.ReadAllText(fileDialog.FileName);
                if (parameter == "ServiceAccount")
                {
                    // Encrypted here because the GCS setters store their input unchanged and their
                    // getters expect ciphertext.
                    GCSServiceAccount = Tools.Encryptor.Encrypt(json, policy.enginePolicy.Connection.File.GCSSettings.ServiceAccount.fips);
                }
                else if (parameter == "OAuth2")
                {
                    // Same as the service-account case but using the ClientSecret object's fips
                    // flag.
                    GCSClientSecret = Tools.Encryptor.Encrypt(json, policy.enginePolicy.Connection.File.GCSSettings.ClientSecret.fips);
                }
            }
        }
        #endregion

        #region DELEGATE: Clear Json
        /// <summary>
        /// Gets the command that clears a JSON file.
        /// </summary>
        public DelegateCommand<string> OnClearJson { get; private set; }

        /// <summary>
        /// Determines whether the clear JSON delegate can execute.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance can execute; otherwise, <c>false</c>.
        /// </returns>
        private bool CanOnClearJsonCommand(string parameter)
        {
            // only allow clearing a json if there is one present
            if (CloudBased == "AWS" && AWSAuthentication == "Google")
            {
                // Clear is allowed only when the credential it would remove is present; with AWS
                // using Google sign-in, that is the OAuth2 client secret.
                return !string.IsNullOrWhiteSpace(GCSClientSecret);
            }
            else if (GCSAuthentication == "ServiceAccount")
            {
                return !string.IsNullOrWhiteSpace(GCSServiceAccount);
            }
            else if (GCSAuthentication == "OAuth2")
            {
                return !string.IsNullOrWhiteSpace(GCSClientSecret);
            }

            // With no known authentication mode, Clear stays enabled.
            return true;
        }

        /// <summary>
        /// Handles the command to delete the currently selected JSON file.
        /// </summary>
        private void OnClearJsonCommand(string parameter)
        {
            // Setting empty text stores it as the value, which makes the description read not set
            // and disables Clear through the setter.
            if (parameter == "ServiceAccount")
            {
                GCSServiceAccount = string.Empty;
            }
            else if (parameter == "OAuth2")
            {
                GCSClientSecret = string.Empty;
            }
        }
        #endregion

        #region DELEGATE: OnSetCloudSecret.
        /// <summary>
        /// Initiate the cloud secret set process.
        /// </summary>
        public DelegateCommand<string> OnSetCloudSecret { get; private set; }

        /// <summary>
        /// Remembers which provider opened the secret popup ("Azure" or "AWS") so
        /// OnCloudSecretChangedCommand knows where the entered secret belongs.
        /// </summary>
        private string _CurrentSecret;

        /// <summary>
        /// Determines whether the secret popup delegate command can execute.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance can execute; otherwise, <c>false</c>.
        /// </returns>
        private bool CanOnSetCloudSecretCommand(string parameter)
        {
            return true;
        }

        /// <summary>
        /// Called when the Set Cloud Secret button is OnSet.
        /// </summary>
        private void OnSetCloudSecretCommand(string parameter)
        {
            // Any other parameter still opens the popup with the previous title and text, and a
            // later save then matches no case and stores nothing.
            _CurrentSecret = parameter;
            switch (parameter)
            {
                case "Azure":
                    CloudSecretPopupTitle = CTAzureSecretPopupTitle;
                    CloudSecretPopupText = CTAzureSecretPopupText;
                    break;

                case "AWS":
                    CloudSecretPopupTitle = CTAWSSecretPopupTitle;
                    CloudSecretPopupText = CTAWSSecretPopupText;
                    break;
            }

            // Opened last, after the title and text are set.
            IsCloudSecretPopupOpen = true;
        }
        #endregion

        #region DELEGATE: OnCloudSecretChanged.
        /// <summary>
        /// Initiate the cloud secret change process.
        /// </summary>
        public DelegateCommand<string> OnCloudSecretChanged { get; private set; }

        /// <summary>
        /// Determines whether the secret changed command can execute.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance can execute; otherwise, <c>false</c>.
        /// </returns>
        private bool CanOnCloudSecretChangedCommand(string secret)
        {
            return true;
        }

        /// <summary>
        /// Called when the Set Secret button is OnSet.
        /// </summary>
        private void OnCloudSecretChangedCommand(string secret)
        {
			// The target comes from the stored provider name, not from the command parameter,
			// which carries the secret itself.
			switch (_CurrentSecret)
			{
                case "Azure":
                    // The AzAccessKey and FileAWSSecret setters encrypt the plain secret before it
                    // reaches the policy.
                    AzAccessKey = secret;
					break;

                case "AWS":
                    FileAWSSecret = secret;
					break;
            }

            // Closes the popup whether or not a provider matched.
            IsCloudSecretPopupOpen = false;
        }
        #endregion

        #region DELEGATE: OnCloudSecretCancelled.
        /// <summary>
        /// Remove the cloud secret set popup.
        /// </summary>
        public DelegateCommand OnCloudSecretCancelled { get; private set; }

        /// <summary>
        /// Determines whether the secret cancel delegate command can execute.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance can execute; otherwise, <c>false</c>.
        /// </returns>
        private bool CanOnCloudSecretCancelledCommand()
        {
            return true;
        }

        /// <summary>
        /// Called when the Cancel button is OnSet.
        /// </summary>
        private void OnCloudSecretCancelledCommand()
        {
            // Closes the popup without changing _CurrentSecret or any stored secret.
            IsCloudSecretPopupOpen = false;
        }
        #endregion

        #region DELEGATE: OnVerifyCloudSettings
        /// <summary>
        /// Verify the cloud settings.
        /// </summary>
        public DelegateCommand VerifyCloudSettings { get; private set; }

        /// <summary>
        /// Determines whether the verify cloud settings delegate command can execute.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance can execute; otherwise, <c>false</c>.
        /// </returns>
        private bool CanOnVerifyCloudSettings()
        {
            return true;
        }

        /// <summary>
        /// Called when the Verify button is OnSet.
        /// </summary>
        private async void OnVerifyCloudSettings()
        {
            // Clears the old result image before starting, so a stale result never shows during a
            // new check.
            CloudVerificationImage = string.Empty;
            VerifyingCloudSettings = true;
            // Stored in a field so CancelCloudVerification can cancel this run; each new check
            // replaces the previous source.
            _CancellationToken = new CancellationTokenSource();
            // Hands the whole working policy to CloudAuthentication, so unsaved edits on this tab
            // are what gets checked.
            PCmover.Infrastructure.CloudAuthentication verifybucket = new PCmover.Infrastructure.CloudAuthentication(policy);
            var result = await verifybucket.Authenticate(_CancellationToken.Token);
            // Keeps the busy indicator visible for at least one more second after the check
            // returns.
            await Task.Delay(1000);
            VerifyingCloudSettings = false;
            // Chooses the image by the returned flag: true gives the green check, false the red
            // cross.
            CloudVerificationImage = result ? @"/PolicyEditorModule;component/Assets/GreenCheck.png" : @"/PolicyEditorModule;component/Assets/RedX.png";

            if (!string.IsNullOrEmpty(verifybucket.Message))
            {
                // Any message from the check is shown and awaited, for success and failure alike.
                await MessageBox.ShowDialogAsync(container, eventAggregator, verifybucket.Message, engConCloudErrorTitle, MBType.OK, MessageBoxImage.None, MessageBoxResult.None);
            }
        }

        public DelegateCommand<object> SetAWSCredentials { get; private set; }

        /// <summary>
        /// Determines whether the SetAWSCredentials delegate command can execute.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance can execute; otherwise, <c>false</c>.
        /// </returns>
        private bool CanOnSetAWSCredentials(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Called when the Set AWS Credentials button is OnSet.
        /// </summary>
        private void OnSetAWSCredentials(object parameter)
        {
            // Copies the Cognito password out of the PasswordBox into a private field and blanks
            // the box, so the text does not stay in the control.
            if (parameter != null)
            {
                PasswordBox pw = parameter as PasswordBox;
                _AwsCognitoPassword = pw.Password;
                pw.Password = string.Empty;
            }
            IsAWSCognitoUserPwPromptOpen = false;
            // Being an AutoResetEvent, Set releases one thread waiting on it, if any; the null
            // check skips this when no event was created.
            _ResetEvent?.Set();
        }

        public DelegateCommand<object> CancelAWSCredentials { get; private set; }

        /// <summary>
        /// Determines whether the CancelAWSCredentials delegate command can execute.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance can execute; otherwise, <c>false</c>.
        /// </returns>
        private bool CanOnCancelAWSCredentials(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Called when the Cancel AWS Credentials button is OnSet.
        /// </summary>
        private void OnCancelAWSCredentials(object parameter)
        {
            // Blanks the PasswordBox without storing anything, so _AwsCognitoPassword keeps its
            // previous value.
            if (parameter != null)
            {
                PasswordBox pw = parameter as PasswordBox;
                pw.Password = string.Empty;
            }
            IsAWSCognitoUserPwPromptOpen = false;
            // Signals the same event as a successful entry, so a waiter cannot tell cancel from
            // submit through the event alone.
            _ResetEvent?.Set();
        }

        /// <summary>
        /// Cancel cloud verification.
        /// </summary>
        public DelegateCommand CancelCloudVerification { get; private set; }
        /// <summary>
        /// Shared by SetAWSCredentials and CancelAWSCredentials, which both signal it after closing
        /// the prompt.
        /// </summary>
        AutoResetEvent _ResetEvent;
        /// <summary>
        /// Holds the last Cognito password entered through the prompt, in plain text.
        /// </summary>
        string _AwsCognitoPassword;

        /// <summary>
        /// Determines whether the Cancel Cloud Verification delegate command can execute.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance can execute; otherwise, <c>false</c>.
        /// </returns>
        private bool CanOnCancelCloudVerification()
        {
            return true;
        }

        /// <summary>
        /// The source created by the most recent OnVerifyCloudSettings run; null until the first
        /// check.
        /// </summary>
        CancellationTokenSource _CancellationToken;

        /// <summary>
        /// Called when the Cancel Cloud Verification button is OnSet.
        /// </summary>
        private void OnCancelCloudVerification()
        {
            // Requests cancellation of the token passed to Authenticate; before any check has run,
            // the null check makes this do nothing.
            _CancellationToken?.Cancel();
        }
        #endregion
        #endregion

        #region OVERRIDES
        public override void RefreshPage(bool setDefault)
        {
            // With setDefault the values come from UnchangedPolicy, but every setter writes into
            // the working policy's objects, so this copies the original values back over any
            // edits.
            DefaultPolicy p = setDefault ? UnchangedPolicy : policy;
            NetworkEnabled = p.enginePolicy.Connection.Network.Enable;
            UdpDiscoveryPort = p.enginePolicy.Connection.Network.Settings.UdpDiscoveryPort;
            TcpConnectPort = p.enginePolicy.Connection.Network.Settings.TcpConnectPort;
            UdpConnectPort = p.enginePolicy.Connection.Network.Settings.UdpConnectPort;
            SSLConnectPort = p.enginePolicy.Connection.Network.Settings.SSLConnectPort;
            SslFlags = p.enginePolicy.Connection.Network.Settings.SSLFlags;
            FileEnabled = p.enginePolicy.Connection.File.Enable;
            ShowVanDelete = p.enginePolicy.Connection.File.Settings.ShowDelete;
            Span = p.enginePolicy.Connection.File.Settings.Span;
            SpanNotify = p.enginePolicy.Connection.File.Settings.SpanNotify;
            SpanSize = p.enginePolicy.Connection.File.Settings.SpanSize;
            // Encrypt is assigned before RequireVanPassword so that the RequireVanPassword setter
            // sees the new Encrypt value and forces the requirement on when encryption is enabled.
            Encrypt = p.enginePolicy.Connection.File.Settings.Encrypt;
            CertificateBased = p.enginePolicy.Connection.File.Settings.CertificateBased;
            RequireVanPassword = p.enginePolicy.Connection.File.VanPassword.Required;
            // Decrypts with the source policy's UseFips flag, and the VanPassword setter
            // re-encrypts with the working policy's flag.
            VanPassword = Tools.Encryptor.Decrypt(p.enginePolicy.Connection.File.VanPassword.Value, p.enginePolicy.UseFips);
            ModifyVanPassword = p.enginePolicy.Connection.File.VanPassword.Modify;
            CrossoverEnabled = p.enginePolicy.Connection.Crossover.Enable;
            USBEnabled = p.enginePolicy.Connection.USB.Enable;
            CertificateFilename = p.enginePolicy.Connection.Network.CustomerCA.File;
            CustomerCA = p.enginePolicy.Connection.Network.CustomerCA.Cert;
            // The CloudBased setter reloads the cloud block from the working policy; the explicit
            // call below then reloads it from the chosen source, which matters when restoring the
            // original values.
            CloudBased = p.enginePolicy.Connection.File.Settings.CloudBased;
            RefreshCloudSettings(p.enginePolicy.Connection.File);
        }

        /// <summary>
        /// Refresh cloud settings logic in one place.  Should be primary method used to do this work.
        /// </summary>
        /// <param name="files"></param>
        private void RefreshCloudSettings(FilesBased files)
        {
            // Copies plain AWS fields straight across; the KeyPrefix setter may add a trailing
            // slash.
            Region = files.AWSSettings.Region;
            Bucket = files.AWSSettings.Bucket;
            KeyPrefix = files.AWSSettings.KeyPrefix;
            AWSAuthentication = files.AWSSettings.Authentication;
            Account = files.AWSSettings.Account;
            ClientId = files.AWSSettings.ClientId;
            UserPoolId = files.AWSSettings.UserPoolId;
            IdentityPoolId = files.AWSSettings.IdentityPoolId;
            AccessKey = files.AWSSettings.AccessKey;
            // The secret is decrypted here because the FileAWSSecret setter encrypts whatever it
            // is given; passing the stored ciphertext would encrypt it twice.
            FileAWSSecret = Tools.Encryptor.Decrypt(files.AWSSettings.Secret.Value, files.AWSSettings.Secret.fips);
            AwsDomain = files.AWSSettings.Domain;
            AwsRedirectUrl = files.AWSSettings.RedirectUrl;

            // Passed still encrypted, because the GCS setters store their input unchanged.
            GCSClientSecret = files.GCSSettings.ClientSecret.Value;
            GCSServiceAccount = files.GCSSettings.ServiceAccount.Value;
            GCSBucket = files.GCSSettings.Bucket;
            GCSKeyPrefix = files.GCSSettings.KeyPrefix;
            // Assigned after both GCS secrets, so its OnClearJson refresh sees the newly loaded
            // credentials.
            GCSAuthentication = files.GCSSettings.Authentication;

            // Azure
            AzStorageAccount = files.AzureSettings.StorageAccount;
            AzContainer = files.AzureSettings.Container;
            AzPrefix = files.AzureSettings.Prefix;
            AzAuthentication = files.AzureSettings.Authentication;
            AzClientId = files.AzureSettings.ClientId;
            AzTenantId = files.AzureSettings.TenantId;
            // Decrypted first for the same reason as the AWS secret: the AzAccessKey setter
            // encrypts its input.
            AzAccessKey = Tools.Encryptor.Decrypt(files.AzureSettings.AccessKey.Value, files.AzureSettings.AccessKey.fips);
            // Derived from the key just loaded: any non-empty access key turns the
            // save-credentials option on, and an empty one turns it off.
            AzSaveCredentials = !string.IsNullOrEmpty(AzAccessKey);      
        }

        protected override void SetTabImage()
        {
            // Marks the tab modified when the working connection policy differs from the unchanged
            // copy.
            IsModified = Changed<PCmover.Infrastructure.EnginePolicy.ConnectionPolicy>(UnchangedPolicy.enginePolicy.Connection, policy.enginePolicy.Connection);
            // Clears any verification result after a change, so a check made before the edit is
            // not shown as still valid.
            CloudVerificationImage = string.Empty;
        }
        #endregion
        #endregion
    }
}
