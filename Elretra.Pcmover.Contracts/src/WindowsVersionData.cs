using System;
using System.Runtime.Serialization;

namespace Elretra.Pcmover.Contracts
{
    /// <summary>
    /// A Windows version: its number, whether it is 64-bit, and its display text.
    /// </summary>
    [DataContract]
    public class WindowsVersionData
    {
        [DataMember]
        public Version Version { get; set; }

        [DataMember]
        public bool Is64Bit { get; set; }

        [DataMember]
        public string VersionString { get; set; }
    }
}
