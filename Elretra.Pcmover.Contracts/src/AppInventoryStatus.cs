using System.Runtime.Serialization;

namespace Elretra.Pcmover.Contracts
{
    /// <summary>
    /// The application inventory an activity is configured to do, and the part of it already
    /// completed.
    /// </summary>
    [DataContract]
    public class AppInventoryStatus
    {
        [DataMember]
        public AppInventoryAmount Configuration { get; set; }

        [DataMember]
        public AppInventoryAmount Completed { get; set; }
    }
}
