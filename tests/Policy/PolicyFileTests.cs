using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using PCmover.Infrastructure;
using PCmover.Tools;
using Xunit;
using static PCmover.Infrastructure.DefaultPolicy;

namespace Elretra.Tests.Policy
{
    /// <summary>
    /// Policy files through the model the policy manager uses: created as the policy list creates a new
    /// policy, loaded as the editor opens one, written as it saves one.
    /// </summary>
    public class PolicyFileTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "ElretraTests", Guid.NewGuid().ToString());

        public PolicyFileTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose() => Directory.Delete(_folder, true);

        /// <summary> A new policy as PolicyListViewModel.OnOKCommand creates it when signing is not enforced. </summary>
        private string CreateAsTheListDoes(string name)
        {
            var file = Path.Combine(_folder, name);
            var dp = new DefaultPolicy(DefaultType.Normal, string.Empty);
            dp.sectionAdvancedPolicy.MigModSettings = SectionAdvancedPolicy.GetDefaultMigmodSettings();
            dp.CreateProfile(file);
            return file;
        }

        [Fact]
        public void ANewPolicyLoadsBackToTheSameXmlAndAChangedSectionDoesNot()
        {
            var file = CreateAsTheListDoes("new.pol");
            var created = new DefaultPolicy(DefaultType.Normal) { sectionAdvancedPolicy = { MigModSettings = SectionAdvancedPolicy.GetDefaultMigmodSettings() } };

            var loaded = Load(file);

            Assert.Equal(created.GetPolicyString(), loaded.GetPolicyString());
            Assert.Equal(file, loaded.PolicyPath);
            Assert.Equal(Convert.ToInt32(PCmover.Infrastructure.Properties.Resources.PolicyVersion), loaded.PolicyVersion);
            Assert.False(loaded.SignatureVerified);

            loaded.findPCPagePolicy.MachinePairs.Add(new MachinePair { Source = "OLDPC", Target = "NEWPC" });
            loaded.WriteProfile(file);
            var changed = Load(file).GetPolicyString();
            Assert.Equal(loaded.GetPolicyString(), changed);
            Assert.NotEqual(created.GetPolicyString(), changed);
        }

        [Fact]
        public void ASerialNumberIsStoredEncryptedAndReadsBackThroughEncryptorWithThePolicysFipsFlag()
        {
            const string serial = "1234567-123456-123";
            var file = CreateAsTheListDoes("serial.pol");
            var policy = Load(file);
            policy.enginePolicy.UseFips = true;
            // As LicensePageTabViewModel stores it.
            policy.licensePagePolicy.LpSerialNumber = Encryptor.Encrypt(serial, policy.enginePolicy.UseFips);
            policy.WriteProfile(file);

            Assert.DoesNotContain(serial, File.ReadAllText(file));
            var loaded = Load(file);
            Assert.True(loaded.enginePolicy.UseFips);
            Assert.NotEqual(serial, loaded.licensePagePolicy.LpSerialNumber);
            Assert.Equal(serial, Encryptor.Decrypt(loaded.licensePagePolicy.LpSerialNumber, loaded.enginePolicy.UseFips));
        }

        [Fact]
        public void AFileThatIsNotAPolicyLoadsAsNull()
        {
            var text = Path.Combine(_folder, "text.pol");
            File.WriteAllText(text, "not a policy");
            var other = Path.Combine(_folder, "other.pol");
            File.WriteAllText(other, "<Settings><MinUI>true</MinUI></Settings>");

            Assert.Null(Load(text));
            Assert.Null(Load(other));
            Assert.Null(Load(Path.Combine(_folder, "missing.pol")));
        }

        [Fact]
        public void APolicySignedWithACertificateVerifiesAndFailsOnceAltered()
        {
            var file = CreateAsTheListDoes("signed.pol");
            var document = new XmlDocument { PreserveWhitespace = true };
            document.Load(file);
            SignPolicy.Sign(document, CreateSelfSignedCertificate("CN=Elretra Test Signer"));
            document.Save(file);

            Assert.True(VerifyPolicySignature(file));
            var loaded = Load(file);
            Assert.True(loaded.SignatureVerified);
            // The certificate is not in this user's store: the editor would not open it while signing is enforced.
            Assert.False(loaded.CanSign());

            File.WriteAllText(file, File.ReadAllText(file).Replace("<MinUI>false</MinUI>", "<MinUI>true</MinUI>"));
            Assert.False(VerifyPolicySignature(file));
            Assert.False(Load(file).SignatureVerified);
        }

        [Fact]
        public void CreatingAPolicyWithACertificateThatIsNotThereFailsAndWritesNothing()
        {
            var file = Path.Combine(_folder, "unsigned.pol");

            Assert.Throws<ApplicationException>(() => new DefaultPolicy(DefaultType.Normal, "No Such Elretra Signer").CreateProfile(file));
            Assert.False(File.Exists(file));
        }

        /// <summary> A self-signed RSA certificate with its private key (DER written here; Mono has no CertificateRequest). </summary>
        private static X509Certificate2 CreateSelfSignedCertificate(string subject)
        {
            var rsa = new RSACryptoServiceProvider(2048);
            var key = rsa.ExportParameters(false);
            byte[] sha256WithRsa = Der(0x30, Der(0x06, 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x01, 0x0B), Der(0x05, new byte[0]));
            byte[] name = Der(0x30, Der(0x31, Der(0x30, Der(0x06, 0x55, 0x04, 0x03), Der(0x0C, Encoding.UTF8.GetBytes(subject.Substring(3))))));
            byte[] validity = Der(0x30, Time(DateTime.UtcNow.AddDays(-1)), Time(DateTime.UtcNow.AddDays(1)));
            byte[] publicKey = Der(0x30, Der(0x30, Der(0x06, 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x01, 0x01), Der(0x05, new byte[0])),
                Der(0x03, new byte[] { 0 }.Concat(Der(0x30, Integer(key.Modulus), Integer(key.Exponent))).ToArray()));
            byte[] tbs = Der(0x30, Der(0xA0, Der(0x02, 2)), Der(0x02, 1), sha256WithRsa, name, validity, name, publicKey);
            byte[] signature = rsa.SignData(tbs, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            byte[] certificate = Der(0x30, tbs, sha256WithRsa, Der(0x03, new byte[] { 0 }.Concat(signature).ToArray()));
            return new X509Certificate2(certificate).CopyWithPrivateKey(rsa);
        }

        private static byte[] Der(byte tag, params byte[] content) => Der(tag, new[] { content });

        private static byte[] Der(byte tag, params byte[][] parts)
        {
            byte[] content = parts.SelectMany(p => p).ToArray();
            byte[] length = content.Length < 0x80 ? new[] { (byte)content.Length }
                : content.Length < 0x100 ? new byte[] { 0x81, (byte)content.Length }
                : new byte[] { 0x82, (byte)(content.Length >> 8), (byte)content.Length };
            return new[] { tag }.Concat(length).Concat(content).ToArray();
        }

        private static byte[] Integer(byte[] unsigned) => Der(0x02, unsigned[0] >= 0x80 ? new byte[] { 0 }.Concat(unsigned).ToArray() : unsigned);

        private static byte[] Time(DateTime time) => Der(0x17, Encoding.ASCII.GetBytes(time.ToString("yyMMddHHmmss") + "Z"));
    }
}
