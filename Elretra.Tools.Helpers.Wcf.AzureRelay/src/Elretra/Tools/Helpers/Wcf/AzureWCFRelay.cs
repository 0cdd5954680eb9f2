/*
 * Loads Azure Service Bus relay credentials from the 64-bit HKLM registry key
 * SOFTWARE\Elretra\<app>\WCFRelay and turns them into a shared access signature token provider,
 * exposed to WCF as an endpoint behavior. The key is stored as machine-scope DPAPI-protected
 * binary, and a plain string key found at load is used as is and rewritten in protected form.
 * Setup can replace the credentials in memory and optionally persist them, while Uninstall removes
 * the stored subkey. ListRelays and CreateDuplexChannelFactory rely on ServiceNamespace and the
 * token provider, so the instance should convert to true before they are used.
 */
using Microsoft.ServiceBus;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security;
using System.Security.Cryptography;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Text;

namespace Elretra.Tools.Helpers.Wcf
{
    public class AzureWCFRelay 
    {
        private static readonly string relayNameValue = "RelayName";
        private static readonly string keyNameValue = "KeyName";
        private static readonly string keyValue = "Key";

        private static readonly string regKeyName = "WCFRelay";

        private readonly string relayKey;
        private readonly string appKey;


        public AzureWCFRelay(string appName = null)
        {
            // A null appName falls back to "PCmover"; for appName "X", relayKey becomes
            // SOFTWARE\Elretra\X\WCFRelay.
            appKey = "SOFTWARE\\Elretra\\" + (appName ?? "PCmover");
            relayKey = appKey + "\\" + regKeyName;

            // The 64-bit view makes a 32-bit process read the same key that 64-bit processes see.
            var hk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            // Opened read-only; if the key is missing, ServiceNamespace stays null, no token
            // provider is made and the instance converts to false.
            var rk = hk.OpenSubKey(relayKey, false);
            if (rk != null)
            {
                ServiceNamespace = rk.GetValue(relayNameValue)?.ToString();
                var keyName = rk.GetValue(keyNameValue)?.ToString();
                string key = null;
                try
                {
                    // A missing Key value makes GetValueKind throw IOException, which is caught
                    // below and leaves key null, so no token provider is created.
                    var vk = rk.GetValueKind(keyValue);
                    if (vk == RegistryValueKind.Binary)
                    {
                        var bytearray = (byte[])rk.GetValue(keyValue);
                        bytearray = ProtectedData.Unprotect(bytearray, null, DataProtectionScope.LocalMachine);
                        key = Encoding.UTF8.GetString(bytearray);
                    }
                    else if (vk == RegistryValueKind.String)
                    {
                        // convert old unprotected value to protected binary value
                        key = rk.GetValue(keyValue).ToString();
                        // Writing back needs write access; a SecurityException is swallowed, so
                        // this instance still uses the plain key and the value stays a string.
                        try
                        {
                            // The read-only handle is closed and replaced by a writable one, and
                            // rk is reassigned so the Close after the try releases whichever
                            // handle is current.
                            rk.Close();
                            rk = hk.OpenSubKey(relayKey, true);
                            if (rk != null)
                            {
                                var byteArray = Encoding.UTF8.GetBytes(key);
                                byteArray = ProtectedData.Protect(byteArray, null, DataProtectionScope.LocalMachine);
                                rk.SetValue(keyValue, byteArray, RegistryValueKind.Binary);
                            }
                        }
                        catch (SecurityException)
                        {
                        }
                    }
                }
                catch (IOException e)
                {
                    Trace.WriteLine("AzureWCFRelay: value doesn't exist " + e.Message);
                }
                rk?.Close();
                // All three values must be non-empty, otherwise tokenProvider stays null and the
                // implicit bool conversion yields false.
                if (!string.IsNullOrEmpty(ServiceNamespace) && !string.IsNullOrEmpty(keyName) && !string.IsNullOrEmpty(key))
                    tokenProvider = TokenProvider.CreateSharedAccessSignatureTokenProvider(keyName, key);
            }
        }

        public string ServiceNamespace { get; private set; }
        private TokenProvider tokenProvider;
        /// <summary>
        /// Built lazily on first read and then cached, so it holds the token provider current at
        /// that moment; a later Setup does not change a behavior already handed out.
        /// </summary>
        private TransportClientEndpointBehavior _sasCredential = null;
        public TransportClientEndpointBehavior SasCredential
        {
            get
            {
                if (_sasCredential == null)
                {
                    _sasCredential = new TransportClientEndpointBehavior
                    {
                        TokenProvider = tokenProvider
                    };
                }

                return _sasCredential;
            }
        }

        /// <summary>
        /// Lets callers write if (relay) to test whether usable credentials were loaded or set up.
        /// </summary>
        public static implicit operator bool(AzureWCFRelay x) => x.tokenProvider != null;

        /// <summary>
        /// Returns true when all three values are non-empty and either bPersistent is false or the
        /// registry write succeeds. On empty input or any exception the token provider is cleared
        /// and false is returned, though ServiceNamespace may already hold the new relayName.
        /// </summary>
        public bool Setup(string relayName, string keyName, string key, bool bPersistent = false)
        {
            try
            {
                if (!string.IsNullOrEmpty(relayName) && !string.IsNullOrEmpty(keyName) && !string.IsNullOrEmpty(key))
                {
                    ServiceNamespace = relayName;
                    tokenProvider = TokenProvider.CreateSharedAccessSignatureTokenProvider(keyName, key);

                    if (!bPersistent) return true;

                    var hk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                    // CreateSubKey creates the whole path if absent and opens it writable.
                    var rk = hk.CreateSubKey(relayKey, true);
                    if (rk != null)
                    {
                        rk.SetValue(relayNameValue, relayName);
                        rk.SetValue(keyNameValue, keyName);

                        // Uses the same UTF-8 plus LocalMachine DPAPI encoding that the
                        // constructor decodes.
                        var byteArray = Encoding.UTF8.GetBytes(key);
                        byteArray = ProtectedData.Protect(byteArray, null, DataProtectionScope.LocalMachine);
                        rk.SetValue(keyValue, byteArray, RegistryValueKind.Binary);
                        rk.Close();

                        return true;
                    }
                }
            }
            catch (Exception x)
            {
                Trace.WriteLine("Exception in Setup: " + x.Message);
            }

            tokenProvider = null;
            return false;
        }

        /// <summary>
        /// Deletes only the WCFRelay subkey under the app key and returns false when the app key is
        /// absent or deletion throws; the in-memory credentials stay as they were.
        /// </summary>
        public bool Uninstall()
        {
            try
            {
                RegistryKey hk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                var rk = hk.OpenSubKey(appKey, true);
                if (rk != null)
                {
                    rk.DeleteSubKey(regKeyName);
                    rk.Close();
                    return true;
                }
            }
            catch (Exception x)
            {
                Trace.WriteLine("Exception in Uninstall: " + x.Message);
            }

            return false;
        }

        /// <summary>
        /// Asks the namespace over HTTPS for its relays and converts each relay path into a URI in
        /// the service-bus scheme. Unlike the other methods, it traces exceptions and then rethrows
        /// them to the caller.
        /// </summary>
        public List<string> ListRelays()
        {
            var list = new List<string>();
            try
            {
                var rootAddress = ServiceBusEnvironment.CreateServiceUri(Uri.UriSchemeHttps, ServiceNamespace, string.Empty, true);
                var namespaceManager = new NamespaceManager(rootAddress, tokenProvider);
                var relayList = namespaceManager.GetRelays();
                foreach (var description in relayList)
                {
                    list.Add(ServiceBusEnvironment.CreateServiceUri(LlEndpoint.UriSchemeServiceBus,
                        ServiceNamespace, description.Path).ToString());
                }
            }
            catch (Exception x)
            {
                Trace.WriteLine("Exception in ListRelays: " + x.Message);
                throw;
            }
            return list;
        }

        /// <summary>
        /// The binding comes from the named endpoint configuration, the address from
        /// ServiceNamespace plus path, and the SAS behavior is attached; on any exception it traces
        /// and returns null.
        /// </summary>
        public DuplexChannelFactory<T> CreateDuplexChannelFactory<T>(object callbacks, string endpointName, string path)
        {
            try
            {
                var serviceUri = ServiceBusEnvironment.CreateServiceUri(LlEndpoint.UriSchemeServiceBus, ServiceNamespace, path);
                var cf = new DuplexChannelFactory<T>(callbacks, endpointName, new EndpointAddress(serviceUri));
                cf.Endpoint.Behaviors.Add(SasCredential);
                return cf;
            }
            catch (Exception x)
            {
                Trace.WriteLine("Exception in CreateDuplexChannelFactory: " + x.Message);
            }
            return null;
        }
    }
}
