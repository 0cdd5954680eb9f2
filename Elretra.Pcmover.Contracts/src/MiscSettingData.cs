using System.Runtime.Serialization;

namespace Elretra.Pcmover.Contracts
{
    /// <summary>
    /// One miscellaneous migration setting, known by its name.
    /// </summary>
    [DataContract]
    public class MiscSettingData
    {
        [DataMember]
        public string Name { get; set; }
    }
}
