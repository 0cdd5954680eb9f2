/*
 * A data contract holding user mappings and the unmatched users of each machine; the lists have no
 * initializers, so they stay null until set or deserialized.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Elretra.Pcmover.Contracts
{
    [DataContract]
    public class UserMappings
    {
        [DataMember]
        public List<UserMapping> Mappings { get; set; }

        [DataMember]
        public List<UserDetail> UnusedOnOld { get; set; }

        [DataMember]
        public List<UserDetail> UnusedOnNew { get; set; }
    }
}
