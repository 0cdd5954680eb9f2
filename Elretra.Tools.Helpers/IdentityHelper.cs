using System.Security.Principal;

namespace Elretra.Tools.Helpers
{
    /// <summary>
    /// Facts about the account the process runs under.
    /// </summary>
    public static class IdentityHelper
    {
        /// <summary> True when the process runs with administrator rights. </summary>
        public static bool IsAdministrator
        {
            get
            {
                using (var identity = WindowsIdentity.GetCurrent())
                {
                    return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
                }
            }
        }
    }
}
