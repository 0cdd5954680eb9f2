using System.Runtime.Serialization;

namespace Elretra.Pcmover.Contracts
{
    /// <summary>
    /// A drive of the old machine and the drive it maps to on the new one; an empty NewDrive
    /// excludes the drive.
    /// </summary>
    [DataContract]
    public class DrivePair
    {
        [DataMember]
        public string OldDrive { get; set; }

        [DataMember]
        public string NewDrive { get; set; }
    }
}
