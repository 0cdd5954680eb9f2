using System;
using System.Runtime.Serialization;

namespace Elretra.Pcmover.Contracts
{
    /// <summary>
    /// A machine the engine knows, by handle: its kind, names, Windows version and age.
    /// </summary>
    [DataContract]
    public class MachineData
    {
        [DataMember]
        public int Handle { get; set; }

        [DataMember]
        public MachineType Type { get; set; }

        [DataMember]
        public string NetName { get; set; }

        [DataMember]
        public string FriendlyName { get; set; }

        [DataMember]
        public WindowsVersionData WindowsVersion { get; set; }

        [DataMember]
        public DateTime Age { get; set; }

        /// <summary>
        /// A shallow copy: the copy shares the WindowsVersion object.
        /// </summary>
        public MachineData Clone()
        {
            return (MachineData)MemberwiseClone();
        }
    }
}
