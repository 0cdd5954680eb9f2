using Elretra.Pcmover.Contracts;

namespace PCmover.Infrastructure
{
    /// <summary>
    /// An old user account and the account it becomes; a created account's password is Encryptor's
    /// cipher text under <see cref="EnginePolicy.UseFips"/>.
    /// </summary>
    public class UserMap
    {
        public UserDetail Old { get; set; }
        public UserDetail New { get; set; }
        public bool DontMigrate { get; set; }
        public string CreatedUserPassword { get; set; }
    }
}
