/*
 * Exercises DefaultPolicy's file round trip inside a temporary folder made per test instance: the
 * constructor creates the folder and Dispose deletes it, so each test starts empty.
 * CreateAsTheListDoes writes a fresh unsigned policy with default migration-module settings. The
 * tests read such files back with Load, compare GetPolicyString outputs, change and rewrite the
 * policy, store an encrypted serial, and sign the file. The signing test needs a certificate with
 * a private key. CreateSelfSignedCertificate assembles one by hand from DER pieces built by Der,
 * Integer and Time, and signs it with the fixed SignerKey.
 */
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
        /// <summary>
        /// A GUID subfolder keeps leftover files from earlier runs out of this instance's folder.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "ElretraTests", Guid.NewGuid().ToString());

        public PolicyFileTests()
        {
            Directory.CreateDirectory(_folder);
        }

        /// <summary>
        /// The recursive delete removes every .pol file a test wrote, together with the folder.
        /// </summary>
        public void Dispose() => Directory.Delete(_folder, true);

        /// <summary> A new policy as PolicyListViewModel.OnOKCommand creates it when signing is not enforced. </summary>
        private string CreateAsTheListDoes(string name)
        {
            var file = Path.Combine(_folder, name);
            var dp = new DefaultPolicy(DefaultType.Normal, string.Empty);
            // MigModSettings is filled before writing because the first test builds its expected
            // policy with the same defaults; without them the loaded XML would differ.
            dp.sectionAdvancedPolicy.MigModSettings = SectionAdvancedPolicy.GetDefaultMigmodSettings();
            dp.CreateProfile(file);
            return file;
        }

        [Fact]
        public void ANewPolicyLoadsBackToTheSameXmlAndAChangedSectionDoesNot()
        {
            var file = CreateAsTheListDoes("new.pol");
            // The expected policy is built in memory with the same type and migration defaults, so
            // any difference in GetPolicyString after loading comes from the file round trip.
            var created = new DefaultPolicy(DefaultType.Normal) { sectionAdvancedPolicy = { MigModSettings = SectionAdvancedPolicy.GetDefaultMigmodSettings() } };

            var loaded = Load(file);

            Assert.Equal(created.GetPolicyString(), loaded.GetPolicyString());
            Assert.Equal(file, loaded.PolicyPath);
            // A new file carries the policy version from the resources, parsed to an integer.
            Assert.Equal(Convert.ToInt32(PCmover.Infrastructure.Properties.Resources.PolicyVersion), loaded.PolicyVersion);
            // An unsigned file loads with SignatureVerified false.
            Assert.False(loaded.SignatureVerified);

            // Adding a machine pair changes the find-PC section; after writing and reloading, the
            // change must survive and make the XML differ from the fresh policy.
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
            // UseFips is set first, so the serial is encrypted under the same flag that is saved
            // with the policy and read back for decryption.
            policy.enginePolicy.UseFips = true;
            // As LicensePageTabViewModel stores it.
            policy.licensePagePolicy.LpSerialNumber = Encryptor.Encrypt(serial, policy.enginePolicy.UseFips);
            policy.WriteProfile(file);

            // The plain serial must not appear anywhere in the written text.
            Assert.DoesNotContain(serial, File.ReadAllText(file));
            var loaded = Load(file);
            Assert.True(loaded.enginePolicy.UseFips);
            Assert.NotEqual(serial, loaded.licensePagePolicy.LpSerialNumber);
            // Decrypting with the reloaded fips flag recovers the serial, which shows the flag was
            // saved with the ciphertext.
            Assert.Equal(serial, Encryptor.Decrypt(loaded.licensePagePolicy.LpSerialNumber, loaded.enginePolicy.UseFips));
        }

        [Fact]
        public void AFileThatIsNotAPolicyLoadsAsNull()
        {
            var text = Path.Combine(_folder, "text.pol");
            File.WriteAllText(text, "not a policy");
            var other = Path.Combine(_folder, "other.pol");
            // Well-formed XML whose root is not a policy is refused just as non-XML text is; a
            // missing path also yields null, not an exception.
            File.WriteAllText(other, "<Settings><MinUI>true</MinUI></Settings>");

            Assert.Null(Load(text));
            Assert.Null(Load(other));
            Assert.Null(Load(Path.Combine(_folder, "missing.pol")));
        }

        [Fact]
        public void APolicySignedWithACertificateVerifiesAndFailsOnceAltered()
        {
            var file = CreateAsTheListDoes("signed.pol");
            // PreserveWhitespace keeps the bytes the signature covers unchanged through save and
            // reload; reformatting them would break verification.
            var document = new XmlDocument { PreserveWhitespace = true };
            document.Load(file);
            SignPolicy.Sign(document, CreateSelfSignedCertificate("CN=Elretra Test Signer"));
            document.Save(file);

            // VerifyPolicySignature checks the file directly, and Load reports the same result
            // through SignatureVerified.
            Assert.True(VerifyPolicySignature(file));
            var loaded = Load(file);
            Assert.True(loaded.SignatureVerified);
            // The certificate is not in this user's store: the editor would not open it while signing is enforced.
            Assert.False(loaded.CanSign());

            // Changing one signed value, the MinUI false that CreateAsTheListDoes writes, must
            // make both checks fail.
            File.WriteAllText(file, File.ReadAllText(file).Replace("<MinUI>false</MinUI>", "<MinUI>true</MinUI>"));
            Assert.False(VerifyPolicySignature(file));
            Assert.False(Load(file).SignatureVerified);
        }

        [Fact]
        public void CreatingAPolicyWithACertificateThatIsNotThereFailsAndWritesNothing()
        {
            var file = Path.Combine(_folder, "unsigned.pol");

            // The test requires both that CreateProfile throws ApplicationException and that no
            // file remains afterwards.
            Assert.Throws<ApplicationException>(() => new DefaultPolicy(DefaultType.Normal, "No Such Elretra Signer").CreateProfile(file));
            Assert.False(File.Exists(file));
        }

        /// <summary>
        /// The signer's RSA key pair, the same on every run: Mono's CopyWithPrivateKey attaches no private key
        /// when one of its parts begins with a zero byte, as one or two generated keys in 100 do.
        /// </summary>
        private const string SignerKey = "<RSAKeyValue>"
            + "<Modulus>ieZfkiXjQYm+t1WvEOlknvJ78hPOnmZYrateNAiVy9Al1amNIGITnL9/38eSZ4SkzhkgzBvUANhnLk89Emkdp0pwgiEXDcxYQAp84HtykneucGSEJcsW"
            + "l/7ItE2aJFLF2RRsWmet9joWrk6j6fSI+86QdVNyA8rBIp61iVcMjHivtpasoUhkUoGrAw3rTxp21uLcYY+CSOAPKA5tq9aZrGF+OXUmRY8tZiE5WfC4"
            + "EcfZgcM/h177MPzXNpyMMwPdrfAut4ez+1aff2F8x6BD+d/cnlogfcKjs4NZko/PvqHyk7isQmD00B0RgOwCPi4h6IUlqneUBrClB/pZwUcbyQ==</Modulus>"
            + "<Exponent>AQAB</Exponent>"
            + "<P>pzmkEBYbpmJ670iURTFFQ+Z+pUSfIUMGUy1xDEXQNyhG9cLxgpscXxykfiR7Xb289oFFWD18rYNxn2gB8nK7KQwa31LrdBX7Awi7LLFYmYKqTNiih75j"
            + "/gAuQg3R9m/sZo4loT5TaNpQ7JIQL16WgPuZhbh/MVBz8O7PSYtNEps=</P>"
            + "<Q>0xtZM1sCGDmSH+tNsP+lZJeeXObl+fIlpFrJSuHR02CVaLZn3gTe+xiIJm9ewk65PCSnGdQNX4bD34+BoD19KFyQjE+gdCxpNkTNwHK4HeXB8EjXOu1x"
            + "/JguGnWDONdrk4W8chEePRUCNTAdhshSxbln8adDlUCRdv6qZZPfz2s=</Q>"
            + "<DP>Gw/6+xd41g5t8rd+N0xn9zsgF8LpNcrRBTj/aIsLzUFZaoBn8UkE6GeMP1XMGTmRkRsOi983hCUXiEKevgvPOi9ZUfbrX9gGzVDmaa8xtXYt9U3Bz9IC"
            + "AKMq2Um/RvCKA3bRpCyf9wINwptIv0HBfZI6ICfhfauVd9JN/YrrqC0=</DP>"
            + "<DQ>aMxMzdfCBHCf/8R5/wIKAxPZg9kEFb6FvT9sagYMediaky7qBSd54kDdZecnrWITRq4TXhkMwn1OQ28kNH4R4bWB9IWa69EYMd6aHY1VpVHnovcmEZTK"
            + "X1DUokHv8InQV52uXRnuXvhM7kaCgeR0Yr+VwDr+q9sv21i1ElQEaR0=</DQ>"
            + "<InverseQ>nKTa6LtKxob6xL91FahgjWkVBndlfI/gnr0YvDjiNMh/pCnKsSmoH1GOYMzCzQsk1n89XlcwhGpr0ZBsBtELxuGxAD3LDpWafzjWgFYug9ScS5cMje/g"
            + "mvrFGKbrdkqo1PvVw5LcJPBaNcvaMRrP6SPUolHDoHw+3ZMMaZiI1Hw=</InverseQ>"
            + "<D>gvVSwZpVjYHgqn8muGrNcd1aM/T3fZo4kQVzevrEN0A/Df/s1FoPwgZizAPdV42ybT+T1AKBfSQGKQZ7Oya0UJDy88G1AReUn4zWNuFFVy9ta7MphDKw"
            + "DDycIg6oWeJ5ncQ1ek2H+ZQEwhhQtffStz/eFG3gkxVUASqzv+/5LNRwz3U/XczCftmStlZKfBZuYgPTTQroBOA8pz5k+7xmSxc7pdc6Bhqyr4U2XEBM"
            + "spBuY8xEZqiGWjFp7tIq8jmXxpicoyrUt5kL0D6Xen7ywZcKWS9CKgAUQILwRCwrA94trkoACoWVZQihM4XJATgU64EcXjoB/MNYTfjvEu7Q+Q==</D>"
            + "</RSAKeyValue>";

        /// <summary> A self-signed RSA certificate with its private key (DER written here; Mono has no CertificateRequest). </summary>
        private static X509Certificate2 CreateSelfSignedCertificate(string subject)
        {
            // The fixed key is loaded, not generated, for the reason given on SignerKey.
            var rsa = new RSACryptoServiceProvider();
            rsa.FromXmlString(SignerKey);
            // Only the public parts are exported for the certificate body; the private key stays
            // in rsa for SignData and CopyWithPrivateKey.
            var key = rsa.ExportParameters(false);
            // An algorithm identifier: an object identifier followed by an empty DER NULL under
            // tag 5. It is used twice, inside the signed body and beside the signature.
            byte[] sha256WithRsa = Der(0x30, Der(0x06, 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x01, 0x0B), Der(0x05, new byte[0]));
            // Substring(3) drops the "CN=" prefix, so the caller must pass a subject of that form;
            // the rest goes in as a UTF8String, the only attribute of a one-entry name.
            byte[] name = Der(0x30, Der(0x31, Der(0x30, Der(0x06, 0x55, 0x04, 0x03), Der(0x0C, Encoding.UTF8.GetBytes(subject.Substring(3))))));
            // The certificate is valid from a day before now to a day after, so a small clock
            // difference between creation and verification does not matter.
            byte[] validity = Der(0x30, Time(DateTime.UtcNow.AddDays(-1)), Time(DateTime.UtcNow.AddDays(1)));
            // The public key info: the key's algorithm identifier plus a BIT STRING that wraps the
            // modulus-and-exponent sequence. The BIT STRING's leading 0 byte says no bits are
            // unused.
            byte[] publicKey = Der(0x30, Der(0x30, Der(0x06, 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x01, 0x01), Der(0x05, new byte[0])),
                Der(0x03, new byte[] { 0 }.Concat(Der(0x30, Integer(key.Modulus), Integer(key.Exponent))).ToArray()));
            // The to-be-signed body in X.509 field order: explicit [0] version value 2 (v3),
            // serial 1, signature algorithm, issuer, validity, subject and public key. Issuer and
            // subject are the same name, which makes the certificate self-signed.
            byte[] tbs = Der(0x30, Der(0xA0, Der(0x02, 2)), Der(0x02, 1), sha256WithRsa, name, validity, name, publicKey);
            byte[] signature = rsa.SignData(tbs, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            // The full certificate is the body, the algorithm again, and the signature as a BIT
            // STRING with a leading unused-bits byte of 0.
            byte[] certificate = Der(0x30, tbs, sha256WithRsa, Der(0x03, new byte[] { 0 }.Concat(signature).ToArray()));
            // CopyWithPrivateKey returns a new certificate that carries rsa; the certificate
            // parsed from bytes alone has no private key to sign with.
            return new X509Certificate2(certificate).CopyWithPrivateKey(rsa);
        }

        private static byte[] Der(byte tag, params byte[] content) => Der(tag, new[] { content });

        private static byte[] Der(byte tag, params byte[][] parts)
        {
            // Parts are concatenated in the order passed, so a SEQUENCE gets its fields exactly as
            // listed.
            byte[] content = parts.SelectMany(p => p).ToArray();
            // DER length: short form below 128, otherwise 0x81 or 0x82 followed by one or two
            // length bytes. For example, 300 bytes gives 0x82, 0x01, 0x2C. Only lengths below
            // 65536 can be written.
            byte[] length = content.Length < 0x80 ? new[] { (byte)content.Length }
                : content.Length < 0x100 ? new byte[] { 0x81, (byte)content.Length }
                : new byte[] { 0x82, (byte)(content.Length >> 8), (byte)content.Length };
            return new[] { tag }.Concat(length).Concat(content).ToArray();
        }

        /// <summary>
        /// DER integers are signed, so an unsigned value whose top bit is set gets a leading zero
        /// byte; for example, a value starting 0x80 is written as 0x00 0x80 and so on.
        /// </summary>
        private static byte[] Integer(byte[] unsigned) => Der(0x02, unsigned[0] >= 0x80 ? new byte[] { 0 }.Concat(unsigned).ToArray() : unsigned);

        /// <summary>
        /// UTCTime form: twelve digits from two-digit year to seconds, then Z, for thirteen ASCII
        /// bytes under tag 0x17. Both callers pass UtcNow-based times.
        /// </summary>
        private static byte[] Time(DateTime time) => Der(0x17, Encoding.ASCII.GetBytes(time.ToString("yyMMddHHmmss") + "Z"));
    }
}
