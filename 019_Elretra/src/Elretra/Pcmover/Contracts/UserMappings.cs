using System.Collections.Generic;

namespace Elretra.Pcmover.Contracts
{
    /// <summary>
    /// Lists have no initializer, so each stays null until a caller assigns it.
    /// </summary>
    public class UserMappings
    {
        public List<UserMapping> Mappings { get; set; }
        public List<UserDetail> UnusedOnOld { get; set; }
        public List<UserDetail> UnusedOnNew { get; set; }
    }
}
