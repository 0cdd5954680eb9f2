using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Elretra.Pcmover.Contracts
{
    /// <summary>
    /// A named group of miscellaneous migration settings.
    /// </summary>
    [DataContract]
    public class MiscSettingsGroupData
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public List<MiscSettingData> Settings { get; set; }
    }
}
