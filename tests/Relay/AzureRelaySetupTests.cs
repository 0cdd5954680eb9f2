/*
 * Drives the relay setup page view model through reflection. NewPage builds the page without
 * running its constructor, injects an EventAggregator whose UpdateTitle event records the title,
 * and fills in the relay fields. Call invokes the page's private Save and VerifyRelay. Open
 * repeats how a saved connection file is read back, deriving the decryption key from the password
 * and the file's salt. Dispose deletes the file each test writes.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using AzureRelaySetup;
using AzureRelaySetup.ViewModels;
using Elretra.Tests.Cloud;
using Elretra.Tools.Helpers.Wcf;
using Elretra.Tools.Helpers.Wcf.AzureRelay;
using Microsoft.Win32;
using Newtonsoft.Json;
using PCmover.Tools;
using Prism.Events;
using Xunit;

namespace Elretra.Tests.Relay
{
    /// <summary>
    /// AzureRelaySetup's page view model under Mono. Its constructor and Open show WPF windows and message boxes,
    /// which Mono cannot compile, so the page is made without its constructor, given its event
    /// aggregator, and its Save and VerifyRelay run; what Open and the command line do with a file is
    /// done here with the calls they make.
    /// </summary>
    [Collection(EnvironmentScope.Collection)]
    public class AzureRelaySetupTests : IDisposable
    {
        /// <summary>
        /// The shared access key the page saves and signs with. The tests check it never appears in
        /// plain form in the file or the registry, and the loopback server uses it as its HMAC key.
        /// </summary>
        private const string Key = "c2hhcmVkLWFjY2Vzcy1rZXk=";

        /// <summary>
        /// One file per test instance; each test creates the folder before Save, and Dispose
        /// deletes only the file.
        /// </summary>
        private readonly string _file = Path.Combine(Path.GetTempPath(), "ElretraTests", Guid.NewGuid() + ".key");
        private string _title;

        private MainPageViewModel NewPage()
        {
            // GetUninitializedObject skips the constructor, so every field it would set stays at
            // its default. Only eventAggregator is set by hand, since the title check after Save
            // depends on it.
            var page = (MainPageViewModel)FormatterServices.GetUninitializedObject(typeof(MainPageViewModel));
            var events = new EventAggregator();
            // PublisherThread runs the handler synchronously, so _title is set by the time Save
            // returns. Passing true keeps a strong reference to the lambda so it cannot be
            // collected first.
            events.GetEvent<PrismEvents.UpdateTitle>().Subscribe(title => _title = title, ThreadOption.PublisherThread, true);
            typeof(MainPageViewModel).GetField("eventAggregator", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(page, events);
            page.RelayName = "relay1";
            page.KeyName = "RootManageSharedAccessKey";
            page.Key = Key;
            return page;
        }

        public void Dispose() => File.Delete(_file);

        /// <summary>
        /// Looks up a non-public instance method by name. A wrong name gives a null MethodInfo, and
        /// exceptions the method throws come back wrapped in TargetInvocationException.
        /// </summary>
        private static object Call(MainPageViewModel page, string method, params object[] args) =>
            typeof(MainPageViewModel).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(page, args);

        /// <summary> Reads a connection file as Open does: the key decrypted under the password and the file's salt. </summary>
        private static AzureRelayData Open(string path, string password)
        {
            var data = JsonConvert.DeserializeObject<AzureRelayData>(File.ReadAllText(path));
            // Only a file marked Encrypted has its key decrypted; otherwise the key is returned as
            // stored.
            if (data.Encrypted)
            {
                // Rfc2898DeriveBytes with its default settings turns the password and salt into 32
                // key bytes, so the same password yields a different key for each salt.
                data.Key = Encryptor.Decrypt(data.Key, new Rfc2898DeriveBytes(password, data.Salt).GetBytes(32));
            }
            return data;
        }

        [Fact]
        public void ASavedConnectionFileOpensAgainToTheSameRelay()
        {
            var page = NewPage();
            Directory.CreateDirectory(Path.GetDirectoryName(_file));
            Call(page, "Save", _file);

            // Save reports the file name in the window title through the event NewPage subscribed
            // to.
            Assert.Equal("PCmover Super Tool Setup - " + Path.GetFileName(_file), _title);
            Assert.DoesNotContain(Key, File.ReadAllText(_file));
            // The page's Password property is the password Open needs to decrypt the saved key.
            var data = Open(_file, page.Password);
            Assert.True(data.Encrypted);
            Assert.Equal(new[] { "relay1", "RootManageSharedAccessKey", Key }, new[] { data.RelayName, data.KeyName, data.Key });
        }

        [Fact]
        public void ADamagedConnectionFileIsRefused()
        {
            var page = NewPage();
            Directory.CreateDirectory(Path.GetDirectoryName(_file));
            Call(page, "Save", _file);
            var data = JsonConvert.DeserializeObject<AzureRelayData>(File.ReadAllText(_file));
            var bytes = Convert.FromBase64String(data.Key);
            // Flipping the low bit of one byte in the middle of the ciphertext must make
            // decryption throw, not return a wrong key.
            bytes[bytes.Length / 2] ^= 1;
            data.Key = Convert.ToBase64String(bytes);
            File.WriteAllText(_file, JsonConvert.SerializeObject(data));

            // Open shows this message for a key that does not decrypt.
            Assert.Throws<CryptographicException>(() => Open(_file, page.Password));
            // Pins the message text shown for this failure.
            Assert.Equal("Connection File Password Incorrect", AzureRelaySetup.Properties.Resources.PasswordIncorrect);
        }

        [Fact]
        public void InstallFromAFileWritesTheRelayWithTheKeyEncryptedAndUninstallRemovesIt()
        {
            var page = NewPage();
            Directory.CreateDirectory(Path.GetDirectoryName(_file));
            Call(page, "Save", _file);

            // "/install <file>": Open, then Setup into the registry.
            var data = Open(_file, page.Password);
            // Setup writes the relay to the 64-bit machine registry; under Mono that registry is
            // in the temporary folder MonoRegistry sets before any test.
            new AzureWCFRelay(null).Setup(data.RelayName, data.KeyName, data.Key, true);
            using (var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).OpenSubKey(@"SOFTWARE\Elretra\PCmover\WCFRelay"))
            {
                Assert.Equal("relay1", key.GetValue("RelayName"));
                Assert.Equal("RootManageSharedAccessKey", key.GetValue("KeyName"));
                // The key is stored as binary, and its bytes must not contain the plain key.
                Assert.Equal(RegistryValueKind.Binary, key.GetValueKind("Key"));
                Assert.DoesNotContain(Key, Encoding.UTF8.GetString((byte[])key.GetValue("Key")));
            }
            // AzureWCFRelay converts to bool here: it is true after Setup and false after
            // Uninstall.
            Assert.True(new AzureWCFRelay(null));

            // "/uninstall".
            new AzureWCFRelay(null).Uninstall();
            Assert.False(new AzureWCFRelay(null));
        }

        [Fact]
        public void VerifyAsksTheRelayNamespaceWhichRefusesAWrongKey()
        {
            // The namespace checks the shared access signature, as the relay service does.
            using (var server = new LoopbackServer((request, response) =>
            {
                // Splits the SharedAccessSignature token at each ampersand and each field at its
                // first equals sign, then URL-decodes the values.
                var token = request.Headers["Authorization"].Substring("SharedAccessSignature ".Length).Split('&')
                    .Select(p => p.Split(new[] { '=' }, 2)).ToDictionary(p => p[0], p => WebUtility.UrlDecode(p[1]));
                using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(Key)))
                {
                    // Recomputes the signature as HMAC-SHA256 over the URL-encoded resource, a
                    // newline and the expiry. A wrong key or key name gets 401 with no body.
                    var signature = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(WebUtility.UrlEncode(token["sr"]) + "\n" + token["se"])));
                    if (signature != token["sig"] || token["skn"] != "RootManageSharedAccessKey")
                    {
                        response.StatusCode = 401;
                        return null;
                    }
                }
                // An Atom feed listing one relay entry is the success answer.
                return "<feed xmlns=\"http://www.w3.org/2005/Atom\"><entry><title type=\"text\">pcmoverunified</title></entry></feed>";
            }))
            using (new EnvironmentScope("SERVICEBUS_NAMESPACE_ADDRESS", server.Url + "{0}/"))
            {
                var page = NewPage();
                Assert.True((bool)Call(page, "VerifyRelay"));
                // The {0} in the namespace address is filled with the relay name, giving the
                // request path /relay1/$Resources/Relays.
                Assert.Equal("/relay1/$Resources/Relays", server.Requests.Single().Path);

                // A different key makes the server's recomputed signature differ, so VerifyRelay
                // returns false.
                page.Key = "d3Jvbmcta2V5";
                Assert.False((bool)Call(page, "VerifyRelay"));
            }
        }
    }
}
