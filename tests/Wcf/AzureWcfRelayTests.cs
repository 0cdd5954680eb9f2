/*
 * Checks that a named relay's setup round-trips through the registry on Mono. A second instance
 * reads back the namespace, and the key name is stored as given. The key is stored as binary data
 * without its plain text, and after uninstalling, a fresh instance converts to false.
 */
using System;
using System.IO;
using System.Text;
using Elretra.Tools.Helpers.Wcf;
using Microsoft.Win32;
using Xunit;

namespace Elretra.Tests.Wcf
{
    public class AzureWcfRelayTests
    {
        [Fact]
        public void SetupStoresTheRelayWithTheKeyEncryptedAndUninstallRemovesIt()
        {
            // Mono's registry is a folder of files; the test points it at a folder of its own.
            Assert.NotNull(Type.GetType("Mono.Runtime"));
            // A new folder for each run, so values left by earlier runs cannot satisfy the reads.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "ElretraTests", Guid.NewGuid().ToString()));

            Assert.True(new AzureWCFRelay("RelayTest").Setup("relay1", "sendKey", "secret", true));

            var read = new AzureWCFRelay("RelayTest");
            Assert.True(read);
            Assert.Equal("relay1", read.ServiceNamespace);
            using (var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).OpenSubKey(@"SOFTWARE\Elretra\RelayTest\WCFRelay"))
            {
                Assert.Equal("sendKey", key.GetValue("KeyName"));
                Assert.Equal(RegistryValueKind.Binary, key.GetValueKind("Key"));
                Assert.DoesNotContain("secret", Encoding.UTF8.GetString((byte[])key.GetValue("Key")));
            }

            Assert.True(read.Uninstall());
            Assert.False(new AzureWCFRelay("RelayTest"));
        }
    }
}
