// Stand-in for the Azure relay SDK (Microsoft.ServiceBus, NuGet WindowsAzure.ServiceBus), which no
// registry serves: only the members the relay helpers call. The relay service itself is not rebuilt.
using System;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace Microsoft.ServiceBus
{
    /// <summary> The credentials of a relay namespace: a shared access key and its name. </summary>
    public class TokenProvider
    {
        /// <summary> How long a signature is valid. </summary>
        private static readonly TimeSpan TokenLifetime = TimeSpan.FromMinutes(20);

        private readonly string _keyName;
        private readonly string _sharedAccessKey;

        private TokenProvider(string keyName, string sharedAccessKey)
        {
            _keyName = keyName;
            _sharedAccessKey = sharedAccessKey;
        }

        public static TokenProvider CreateSharedAccessSignatureTokenProvider(string keyName, string sharedAccessKey) =>
            new TokenProvider(keyName, sharedAccessKey);

        /// <summary>
        /// A shared access signature token for the resource: "SharedAccessSignature sr=..&amp;sig=..&amp;se=..&amp;skn=..",
        /// signed with HMAC-SHA256 of the key over the URL-encoded resource, a line feed and the expiry
        /// (seconds since 1970).
        /// </summary>
        internal string GetSharedAccessSignature(Uri resource)
        {
            string audience = WebUtility.UrlEncode(resource.AbsoluteUri);
            long expiry = DateTimeOffset.UtcNow.Add(TokenLifetime).ToUnixTimeSeconds();
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(_sharedAccessKey)))
            {
                string signature = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(audience + "\n" + expiry)));
                return $"SharedAccessSignature sr={audience}&sig={WebUtility.UrlEncode(signature)}&se={expiry}&skn={WebUtility.UrlEncode(_keyName)}";
            }
        }
    }
}
