/*
 * Plain data holder for relay settings: a relay name, key name and key, an encrypted flag and a
 * salt.
 */
namespace Elretra.Tools.Helpers.Wcf.AzureRelay
{
    public class AzureRelayData
    {
        public string RelayName { get; set; }
        public string KeyName { set; get; }
        public string Key { get; set; }
        public bool Encrypted { get; set; }
        public byte[] Salt { get; set; }
    }
}
