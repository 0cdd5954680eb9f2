using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Elretra.Pcmover.Contracts;

namespace PCmover.Infrastructure
{
    /// <summary>
    /// A policy: how the migration program shows its pages (one section a page) and how its engine
    /// runs (<see cref="enginePolicy"/>). A policy file (.pol) is this object as XmlSerializer writes
    /// it, with an XML signature when it was created or last saved by the holder of a signing
    /// certificate; secrets in it are cipher text of PCmover.Tools.Encryptor.
    /// </summary>
    public class DefaultPolicy
    {
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(DefaultPolicy));

        /// <summary> The name of the certificate a new policy is signed with (see <see cref="CreateProfile"/>). </summary>
        private string _certificateName;

        /// <summary> The thumbprint of the certificate whose signature the policy carries. </summary>
        private string _signerThumbprint;

        /// <summary>
        /// The kind of policy; the editor offers Normal to Business, and opens no Migration policy.
        /// </summary>
        public enum DefaultType
        {
            Normal,
            Migration,
            Recording,
            Azure,
            Profile,
            Custom,
            Enterprise,
            Business,
            Government,
            GHOST
        }

        /// <summary>
        /// Three states: None, True and False for a yes/no/unset choice; Normal, New and
        /// NewAndContinue for <see cref="IsComplete"/>.
        /// </summary>
        public enum Tristate
        {
            None,
            True,
            False,
            Normal,
            New,
            NewAndContinue
        }

        /// <summary> The choice the advanced-options page makes by itself. </summary>
        public enum OptionSelections
        {
            None,
            FileBased,
            ImageCreation,
            ProfileMigrator,
            DirectTransfer
        }

        /// <summary> The choice the custom-transfer page makes by itself. </summary>
        public enum CustomTransferSelection
        {
            Unspecified
        }

        /// <summary> XmlSerializer's constructor: every section present, all lists empty. </summary>
        public DefaultPolicy()
        {
            IsComplete = Tristate.Normal;
            welcomePagePolicy = new WelcomePagePolicy();
            licensePagePolicy = new LicensePagePolicy();
            getInstalledPagePolicy = new GetInstalledPagePolicy();
            advancedOptionsPagePolicy = new AdvancedOptionsPagePolicy();
            selectImagePagePolicy = new SelectImagePagePolicy();
            filesBasedTransferPagePolicy = new FilesBasedTransferPagePolicy();
            filesBasedAnalyzePagePolicy = new FilesBasedAnalyzePagePolicy();
            filesBasedTransferProgressPagePolicy = new FilesBasedTransferProgressPagePolicy();
            profileMigratorPagePolicy = new ProfileMigratorPagePolicy();
            detailButtonListPolicy = new DetailButtonListPolicy();
            sectionApplicationsPolicy = new SectionApplicationsPolicy();
            sectionUsersPolicy = new SectionUsersPolicy();
            sectionDocumentsPolicy = new SectionDocumentsPolicy();
            sectionAdvancedPolicy = new SectionAdvancedPolicy();
            findPCPagePolicy = new FindPCPagePolicy();
            analyzePCPagePolicy = new AnalyzePCPagePolicy();
            customTransferPagePolicy = new CustomTransferPagePolicy();
            transferEverythingPagePolicy = new TransferEverythingPagePolicy();
            transferEverythingProgressPagePolicy = new TransferEverythingProgressPagePolicy();
            transferCompletePagePolicy = new TransferCompletePagePolicy();
            downloadManagerPagePolicy = new DownloadManagerPagePolicy();
            enginePolicy = new EnginePolicy();
        }

        /// <summary> The defaults of a new policy of the given type, at the current policy version. </summary>
        public DefaultPolicy(DefaultType type) : this()
        {
            PolicyType = type;
            PolicyVersion = Convert.ToInt32(Properties.Resources.PolicyVersion, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The defaults of a new policy of the given type that <see cref="CreateProfile"/> signs with the
        /// certificate of that simple name; an empty name leaves it unsigned.
        /// </summary>
        public DefaultPolicy(DefaultType type, string certificateName) : this(type)
        {
            _certificateName = certificateName;
        }

        /// <summary> True when the brand requires policies to be signed. </summary>
        public static bool EnforceSignedPolicy => Convert.ToBoolean(PcmBrandUI.Properties.Resources.Feature_EnforceSignedPolicy);

        /// <summary> The file the policy was loaded from or created at. </summary>
        [XmlIgnore]
        public string PolicyPath { get; private set; }

        /// <summary> True when the loaded file carried a valid signature. </summary>
        [XmlIgnore]
        public bool SignatureVerified { get; private set; }

        public int PolicyVersion { get; set; }
        public DefaultType PolicyType { get; set; }
        public string PublishPath { get; set; }
        public Tristate IsComplete { get; set; }
        public bool DoRecord { get; set; }
        public bool GnSimMode { get; set; }
        public bool MinUI { get; set; }
        public bool HideUI { get; set; }
        public bool SuppressMessageBoxes { get; set; }
        public bool StartOnAdvancedOptionsPage { get; set; }
        public bool ShowUserGuideButton { get; set; }
        public Tristate ShowReportsButton { get; set; }
        public bool ShowSerialNumberInfo { get; set; }

        public WelcomePagePolicy welcomePagePolicy { get; set; }
        public LicensePagePolicy licensePagePolicy { get; set; }
        public GetInstalledPagePolicy getInstalledPagePolicy { get; set; }
        public AdvancedOptionsPagePolicy advancedOptionsPagePolicy { get; set; }
        public SelectImagePagePolicy selectImagePagePolicy { get; set; }
        public FilesBasedTransferPagePolicy filesBasedTransferPagePolicy { get; set; }
        public FilesBasedAnalyzePagePolicy filesBasedAnalyzePagePolicy { get; set; }
        public FilesBasedTransferProgressPagePolicy filesBasedTransferProgressPagePolicy { get; set; }
        public ProfileMigratorPagePolicy profileMigratorPagePolicy { get; set; }
        public DetailButtonListPolicy detailButtonListPolicy { get; set; }
        public SectionApplicationsPolicy sectionApplicationsPolicy { get; set; }
        public SectionUsersPolicy sectionUsersPolicy { get; set; }
        public SectionDocumentsPolicy sectionDocumentsPolicy { get; set; }
        public SectionAdvancedPolicy sectionAdvancedPolicy { get; set; }
        public FindPCPagePolicy findPCPagePolicy { get; set; }
        public AnalyzePCPagePolicy analyzePCPagePolicy { get; set; }
        public CustomTransferPagePolicy customTransferPagePolicy { get; set; }
        public TransferEverythingPagePolicy transferEverythingPagePolicy { get; set; }
        public TransferEverythingProgressPagePolicy transferEverythingProgressPagePolicy { get; set; }
        public TransferCompletePagePolicy transferCompletePagePolicy { get; set; }
        public DownloadManagerPagePolicy downloadManagerPagePolicy { get; set; }

        public EnginePolicy enginePolicy { get; set; }

        /// <summary> Reads a policy file; null when the file cannot be read or is no policy. </summary>
        public static DefaultPolicy Load(string path)
        {
            try
            {
                var document = new XmlDocument { PreserveWhitespace = true };
                document.Load(path);
                var policy = (DefaultPolicy)Serializer.Deserialize(new XmlNodeReader(document));
                policy.PolicyPath = path;
                policy.SignatureVerified = SignPolicy.Verify(document, out X509Certificate2 signer);
                policy._signerThumbprint = signer?.Thumbprint;
                return policy;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary> True when the file carries a valid signature over all of it. </summary>
        public static bool VerifyPolicySignature(string path)
        {
            try
            {
                var document = new XmlDocument { PreserveWhitespace = true };
                document.Load(path);
                return SignPolicy.Verify(document, out _);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Writes a new policy file at <paramref name="path"/>, signed with the certificate named at
        /// construction; throws an <see cref="ApplicationException"/> when it cannot be signed.
        /// </summary>
        public void CreateProfile(string path)
        {
            X509Certificate2 signer = null;
            if (!string.IsNullOrEmpty(_certificateName))
            {
                signer = SignPolicy.GetCertList().Cast<X509Certificate2>()
                    .FirstOrDefault(c => c.GetNameInfo(X509NameType.SimpleName, false) == _certificateName)
                    ?? throw new ApplicationException($"No signing certificate named '{_certificateName}' was found.");
            }

            try
            {
                Write(path, signer);
            }
            catch (CryptographicException e)
            {
                throw new ApplicationException(e.Message, e);
            }
            PolicyPath = path;
        }

        /// <summary>
        /// Writes the policy to <paramref name="path"/>, signed again when it was signed with a certificate
        /// this user holds, else unsigned.
        /// </summary>
        public void WriteProfile(string path)
        {
            Write(path, SignerCertificate());
        }

        /// <summary> True when this user holds the certificate the policy is signed with. </summary>
        public bool CanSign() => SignerCertificate() != null;

        /// <summary> A deep copy, through the policy's XML. </summary>
        public DefaultPolicy Clone()
        {
            var clone = (DefaultPolicy)Serializer.Deserialize(new StringReader(GetPolicyString()));
            clone.PolicyPath = PolicyPath;
            clone.SignatureVerified = SignatureVerified;
            clone._certificateName = _certificateName;
            clone._signerThumbprint = _signerThumbprint;
            return clone;
        }

        /// <summary> The policy's XML, without signature, as the engine takes it. </summary>
        public string GetPolicyString()
        {
            var text = new StringBuilder();
            using (var writer = XmlWriter.Create(text, new XmlWriterSettings { Indent = true, OmitXmlDeclaration = true }))
            {
                Serializer.Serialize(writer, this);
            }
            return text.ToString();
        }

        /// <summary>
        /// Resets the settings of one cloud provider ("AWS", "GCS" or "Azure"), or of all of them for "".
        /// </summary>
        public void InitCloudSettings(string provider)
        {
            var file = enginePolicy.Connection.File;
            if (provider == "AWS" || provider == string.Empty) file.AWSSettings = new EnginePolicy.ConnectionPolicy.FilesBased.AWSCloudSettings();
            if (provider == "GCS" || provider == string.Empty) file.GCSSettings = new EnginePolicy.ConnectionPolicy.FilesBased.GCSCloudSettings();
            if (provider == "Azure" || provider == string.Empty) file.AzureSettings = new EnginePolicy.ConnectionPolicy.FilesBased.AzureCloudSettings();
        }

        /// <summary> The certificate the policy is signed with, when this user holds it with its private key. </summary>
        private X509Certificate2 SignerCertificate()
        {
            if (_signerThumbprint == null) return null;
            return SignPolicy.GetCertList().Cast<X509Certificate2>().FirstOrDefault(c => c.Thumbprint == _signerThumbprint);
        }

        /// <summary> Writes the policy as UTF-8 XML, signed first when a certificate is given. </summary>
        private void Write(string path, X509Certificate2 signer)
        {
            var document = new XmlDocument { PreserveWhitespace = true };
            document.LoadXml(GetPolicyString());
            if (signer != null)
            {
                SignPolicy.Sign(document, signer);
                _signerThumbprint = signer.Thumbprint;
            }

            using (var writer = XmlWriter.Create(path, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
            {
                document.Save(writer);
            }
        }

        /// <summary> A page section: whether the page is shown (the default) or skipped. </summary>
        public class PagePolicy
        {
            public bool IsPageDisplayed { get; set; } = true;
        }

        public class WelcomePagePolicy
        {
            public bool WpAdvancedClicked { get; set; }
            public bool WpNextClicked { get; set; }
        }

        public class LicensePagePolicy : PagePolicy
        {
            public string LpUser { get; set; }
            public string LpEmail { get; set; }

            /// <summary> Cipher text of the serial number, under <see cref="EnginePolicy.UseFips"/>. </summary>
            public string LpSerialNumber { get; set; }
            public bool LpIsSerialNumberVisible { get; set; }
        }

        public class GetInstalledPagePolicy : PagePolicy
        {
            public Tristate GiIsEULAAccepted { get; set; }
        }

        public class AdvancedOptionsPagePolicy : PagePolicy
        {
            public bool HideTransferButton { get; set; }
            public bool HideFilesBasedButton { get; set; }
            public bool HideImageButton { get; set; }
            public bool HideProfileButton { get; set; }
            public OptionSelections AoOptionSelection { get; set; }
        }

        public class SelectImagePagePolicy : PagePolicy
        {
            public bool SiSingleSelected { get; set; }
            public string SiSingleDrive { get; set; }
            public ObservableCollection<ImageFolderMapping> FolderMappings { get; set; } = new ObservableCollection<ImageFolderMapping>();
        }

        public class FilesBasedTransferPagePolicy : PagePolicy
        {
            public string FbtTransferFile { get; set; }
            public Tristate FbtOldSelected { get; set; }
            public ObservableCollection<FileBasedTransferData> TransferList { get; set; } = new ObservableCollection<FileBasedTransferData>();
        }

        public class FilesBasedAnalyzePagePolicy : PagePolicy
        {
            public bool AllowCustomization { get; set; }
            public bool CustomTransfer { get; set; }
        }

        public class FilesBasedTransferProgressPagePolicy : PagePolicy
        {
            public bool SuppressUnloadDialogs { get; set; }
        }

        public class ProfileMigratorPagePolicy : PagePolicy
        {
            public DomainMap DomainToDomain { get; set; } = new DomainMap();
            public ObservableCollection<UserMap> Mappings { get; set; } = new ObservableCollection<UserMap>();
        }

        public class DetailButtonListPolicy : PagePolicy
        {
            public bool DblShowAppButton { get; set; }
            public bool DblShowDocsButton { get; set; }
            public bool DblShowPicsButton { get; set; }
            public bool DblShowVideoButton { get; set; }
            public bool DblShowMusicButton { get; set; }
            public bool DblShowOtherButton { get; set; }
            public bool DblShowUserButton { get; set; }
            public bool DblShowAdvancedButton { get; set; }
            public string DblTitle { get; set; }
            public string DblSelectedButton { get; set; }
            public string DblRegion { get; set; }
        }

        public class SectionApplicationsPolicy
        {
            public ObservableCollection<Application> Applications { get; set; } = new ObservableCollection<Application>();
        }

        public class SectionUsersPolicy : PagePolicy
        {
            public ObservableCollection<UserMap> Mappings { get; set; } = new ObservableCollection<UserMap>();
        }

        public class SectionDocumentsPolicy
        {
            public ObservableCollection<RedirectionData> Folders { get; set; } = new ObservableCollection<RedirectionData>();
            public ObservableCollection<RedirectionData> Files { get; set; } = new ObservableCollection<RedirectionData>();
        }

        public class SectionAdvancedPolicy
        {
            /// <summary> Old drive (such as "E:\") to new drive; an empty new drive excludes it. </summary>
            public List<DrivePair> DriveMapping { get; set; } = new List<DrivePair>();
            public List<FileFilter> FileFilters { get; set; } = new List<FileFilter>();
            public ObservableCollection<MiscSettingsGroupData> MigModSettings { get; set; } = new ObservableCollection<MiscSettingsGroupData>();

            /// <summary> The default miscellaneous migration settings: none. </summary>
            public static ObservableCollection<MiscSettingsGroupData> GetDefaultMigmodSettings() => new ObservableCollection<MiscSettingsGroupData>();
        }

        public class FindPCPagePolicy : PagePolicy
        {
            public string TargetMachineName { get; set; }
            public bool AllowDirectWifi { get; set; }
            public bool DirectWifiOnly { get; set; }
            public ObservableCollection<MachinePair> MachinePairs { get; set; } = new ObservableCollection<MachinePair>();
        }

        public class AnalyzePCPagePolicy : PagePolicy
        {
            public bool CustomTransfer { get; set; }
        }

        public class CustomTransferPagePolicy : PagePolicy
        {
            public CustomTransferSelection Selection { get; set; }
        }

        public class TransferEverythingPagePolicy : PagePolicy
        {
        }

        public class TransferEverythingProgressPagePolicy : PagePolicy
        {
        }

        public class TransferCompletePagePolicy : PagePolicy
        {
            public bool Restart { get; set; }
            public bool Upload { get; set; }
        }

        public class DownloadManagerPagePolicy : PagePolicy
        {
        }

        /// <summary> A source domain and the domain its users move to. </summary>
        public class DomainMap
        {
            public string Old { get; set; }
            public string New { get; set; }
        }

        /// <summary> A files-based transfer: source and target machine and the transfer file. </summary>
        public class FileBasedTransferData
        {
            public string Source { get; set; }
            public string Target { get; set; }
            public string File { get; set; }
        }

        /// <summary> A source machine and the target machine it transfers to. </summary>
        public class MachinePair
        {
            public string Source { get; set; }
            public string Target { get; set; }
        }

        /// <summary> An application of the applications page and whether it is selected. </summary>
        public class Application
        {
            public string Id { get; set; }
            public string Name { get; set; }
            public string Publisher { get; set; }
            public bool Selected { get; set; }
        }

        /// <summary> A folder or file and where it goes; Transfer is true when it has a target. </summary>
        public class RedirectionData
        {
            public string Path { get; set; }
            public string Target { get; set; }
            public bool Transfer { get; set; }
        }

        /// <summary> A program the engine runs (see <see cref="EnginePolicy.AutoRun"/>). </summary>
        public class Run
        {
            public string File { get; set; }
            public string Name { get; set; }
            public string Parameters { get; set; }
            public int Timeout { get; set; }
            public string Trigger { get; set; }
            public string When { get; set; }
        }
    }
}
