// Stand-in for the Azure relay SDK (Microsoft.ServiceBus, NuGet WindowsAzure.ServiceBus), which no
// registry serves: only the members the relay helpers call. The relay service itself is not rebuilt.
namespace Microsoft.ServiceBus
{
    /// <summary> The credentials of a relay namespace: a shared access key and its name. </summary>
    public class TokenProvider
    {
        public static TokenProvider CreateSharedAccessSignatureTokenProvider(string keyName, string sharedAccessKey) =>
            new TokenProvider();
    }
}
