using System.Collections.ObjectModel;

namespace PCmover.Infrastructure
{
    /// <summary>
    /// The engine's part of a policy (<see cref="DefaultPolicy.enginePolicy"/>): its switches,
    /// connections, reports, folders, rules, programs to run, applications, registrations and alerts.
    /// </summary>
    public class EnginePolicy
    {
        /// <summary> Whether the serial number, transfer password, user passwords and validation codes are encrypted in FIPS mode. </summary>
        public bool UseFips { get; set; }
        public SettingsPolicy Settings { get; set; } = new SettingsPolicy();
        public ConnectionPolicy Connection { get; set; } = new ConnectionPolicy();
        public ReportsPolicy Reports { get; set; } = new ReportsPolicy();
        public ConfigurationPolicy Configuration { get; set; } = new ConfigurationPolicy();
        public MigModPolicy MigMod { get; set; } = new MigModPolicy();
        public ObservableCollection<DefaultPolicy.Run> AutoRun { get; set; } = new ObservableCollection<DefaultPolicy.Run>();
        public AppSelPolicy AppSel { get; set; } = new AppSelPolicy();
        public RegistrationPolicy Registration { get; set; } = new RegistrationPolicy();
        public AlertsPolicy Alerts { get; set; } = new AlertsPolicy();
        public UserMapSettings UserMap { get; set; } = new UserMapSettings();

        public class SettingsPolicy
        {
            public bool AuditDisk { get; set; }
            public bool CompressOthers { get; set; }
            public bool CompressVan { get; set; }
            public bool ForceAccess { get; set; }
            public bool ParallelThreads { get; set; }
            public bool RelocateItunes { get; set; }
            public bool RenameMAPI { get; set; }
        }

        /// <summary> The ways two machines connect: network, file (van), crossover cable and USB cable. </summary>
        public class ConnectionPolicy
        {
            public NetworkPolicy Network { get; set; } = new NetworkPolicy();
            public FilesBased File { get; set; } = new FilesBased();
            public CableConnection Crossover { get; set; } = new CableConnection();
            public CableConnection USB { get; set; } = new CableConnection();

            public class NetworkPolicy
            {
                public bool Enable { get; set; }
                public NetworkSettings Settings { get; set; } = new NetworkSettings();
                public CustomerCAPolicy CustomerCA { get; set; } = new CustomerCAPolicy();
            }

            public class NetworkSettings
            {
                public int UdpDiscoveryPort { get; set; }
                public int TcpConnectPort { get; set; }
                public int UdpConnectPort { get; set; }
                public int SSLConnectPort { get; set; }
                public SSLFlags SSLFlags { get; set; }
            }

            /// <summary> The customer's CA chain, as Base64 of its PKCS#7, and the name of its file. </summary>
            public class CustomerCAPolicy
            {
                public string Cert { get; set; }
                public string File { get; set; }
            }

            public class CableConnection
            {
                public bool Enable { get; set; }
            }

            /// <summary> Transfer through a file (van): on disk, spanned, encrypted, or in cloud storage. </summary>
            public class FilesBased
            {
                public bool Enable { get; set; }
                public FileSettings Settings { get; set; } = new FileSettings();
                public FileVanPassword VanPassword { get; set; } = new FileVanPassword();
                public AWSCloudSettings AWSSettings { get; set; } = new AWSCloudSettings();
                public GCSCloudSettings GCSSettings { get; set; } = new GCSCloudSettings();
                public AzureCloudSettings AzureSettings { get; set; } = new AzureCloudSettings();

                public class FileSettings
                {
                    public bool ShowDelete { get; set; }
                    public bool Span { get; set; }
                    public bool SpanNotify { get; set; }
                    public string SpanSize { get; set; }
                    public bool Encrypt { get; set; }
                    public bool CertificateBased { get; set; }

                    /// <summary> The cloud storage used: "AWS", "GCS", "Azure", or none. </summary>
                    public string CloudBased { get; set; }
                }

                /// <summary> The van password (cipher text under <see cref="UseFips"/>), whether one is required and whether the user may change it. </summary>
                public class FileVanPassword
                {
                    public string Value { get; set; }
                    public bool Required { get; set; }
                    public bool Modify { get; set; }
                }

                /// <summary>
                /// S3 storage. Authentication is "Cognito" (hosted sign-in), "Google" (a Google user, with
                /// <see cref="GCSCloudSettings.ClientSecret"/>), "AccessKey" (AccessKey and Secret), or anything
                /// else for no credentials.
                /// </summary>
                public class AWSCloudSettings
                {
                    public string Region { get; set; }
                    public string Bucket { get; set; }
                    public string KeyPrefix { get; set; }
                    public string Authentication { get; set; }
                    public string Account { get; set; }
                    public string ClientId { get; set; }
                    public string UserPoolId { get; set; }
                    public string IdentityPoolId { get; set; }
                    public string AccessKey { get; set; }
                    public CloudSecret Secret { get; set; } = new CloudSecret();
                    public string Domain { get; set; }
                    public string RedirectUrl { get; set; }
                }

                /// <summary>
                /// Google Cloud Storage. Authentication is "ServiceAccount" (ServiceAccount's key JSON), "OAuth2"
                /// (a Google user, with ClientSecret's client JSON), or anything else for the default credentials.
                /// </summary>
                public class GCSCloudSettings
                {
                    public string Authentication { get; set; }
                    public string Bucket { get; set; }
                    public string KeyPrefix { get; set; }
                    public CloudSecret ClientSecret { get; set; } = new CloudSecret();
                    public CloudSecret ServiceAccount { get; set; } = new CloudSecret();
                }

                public class AzureCloudSettings
                {
                    public string StorageAccount { get; set; }
                    public string Container { get; set; }
                    public string Prefix { get; set; }
                    public string Authentication { get; set; }
                    public string ClientId { get; set; }
                    public string TenantId { get; set; }
                    public CloudSecret AccessKey { get; set; } = new CloudSecret();
                }

                /// <summary> A secret as Encryptor's cipher text, and the FIPS mode it was encrypted in. </summary>
                public class CloudSecret
                {
                    public string Value { get; set; }
                    public bool fips { get; set; }
                }
            }
        }

        public class ReportsPolicy
        {
            public string Format { get; set; }
            public string Encoding { get; set; }
            public string Dir { get; set; }
            public ObservableCollection<SummaryReport> Summary { get; set; } = new ObservableCollection<SummaryReport>();
            public ObservableCollection<DetailReport> Detail { get; set; } = new ObservableCollection<DetailReport>();
        }

        /// <summary> A summary report file (Value). </summary>
        public class SummaryReport
        {
            public bool Append { get; set; }
            public bool Exceptions { get; set; }
            public string Format { get; set; }
            public string Value { get; set; }
        }

        /// <summary>
        /// A detail report file (Value) of one Type: "ApplicationDiskItems", "DiskItems", "RegItems",
        /// "DiskItemsCategory", "RegItemsCategory", "Applications" or "Summary".
        /// </summary>
        public class DetailReport
        {
            public bool Append { get; set; }
            public bool Exceptions { get; set; }
            public string Items { get; set; }
            public string Mask { get; set; }
            public bool ShowComponents { get; set; }
            public bool Transferred { get; set; }
            public string Type { get; set; }
            public string Value { get; set; }
        }

        public class ConfigurationPolicy
        {
            public string LogDir { get; set; }
            public string RuleDir { get; set; }
            public string AppProfileDir { get; set; }
            public string RedistDir { get; set; }
        }

        public class MigModPolicy
        {
            /// <summary> Rule set files (.pcr). </summary>
            public ObservableCollection<string> Rulesets { get; set; } = new ObservableCollection<string>();
        }

        public class AppSelPolicy
        {
            public bool MigrateByDefault { get; set; }
            public string MigrateUntested { get; set; }
            public ObservableCollection<AppData> Applications { get; set; } = new ObservableCollection<AppData>();
        }

        /// <summary> An application and whether the engine migrates it. </summary>
        public class AppData
        {
            public string Id { get; set; }
            public string Name { get; set; }
            public string Publisher { get; set; }
            public bool Migrate { get; set; }
            public bool Modify { get; set; }
        }

        public class RegistrationPolicy
        {
            public ObservableCollection<ValidationCodePolicy> Validations { get; set; } = new ObservableCollection<ValidationCodePolicy>();
        }

        /// <summary> A transfer registered in advance: its machines and its validation code (cipher text in the fips mode given). </summary>
        public class ValidationCodePolicy
        {
            public string SrcNetworkName { get; set; }
            public uint SrcMachineId { get; set; }
            public string DstNetworkName { get; set; }
            public uint DstMachineId { get; set; }
            public bool fips { get; set; }
            public string Value { get; set; }
        }

        public class AlertsPolicy
        {
            public string Name { get; set; }
            public string Email { get; set; }
            public string Message { get; set; }
            public bool EnableInteractive { get; set; }
            public ObservableCollection<AlertData> AlertList { get; set; } = new ObservableCollection<AlertData>();
        }

        /// <summary> Who is alerted, and with what message. </summary>
        public class AlertData
        {
            public string Name { get; set; }
            public string Email { get; set; }
            public string Message { get; set; }
        }

        public class UserMapSettings
        {
            /// <summary> Users who logged on within this many days are migrated. </summary>
            public int LogonDays { get; set; }
        }
    }
}
