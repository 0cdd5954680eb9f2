using System;
using System.Collections;
using System.Collections.Generic;

namespace Elretra.Tools.Helpers
{
    /// <summary>
    /// Environment variables as one process hands them to another.
    /// </summary>
    public class EnvLookup
    {
        /// <summary> The variables of another process, name to value. </summary>
        public EnvLookup(IDictionary variables)
        {
            Variables = variables;
        }

        /// <summary> The variables, name to value. </summary>
        public IDictionary Variables { get; }

        /// <summary>
        /// The (upper-case) names of the variables whose values differ between 32-bit and 64-bit
        /// processes, which a process of one kind must not copy to one of the other.
        /// </summary>
        public static ICollection<string> Excluded6432Vars { get; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "PROCESSOR_ARCHITECTURE",
            "PROCESSOR_ARCHITEW6432",
            "PROGRAMFILES",
            "PROGRAMFILES(X86)",
            "PROGRAMW6432",
            "COMMONPROGRAMFILES",
            "COMMONPROGRAMFILES(X86)",
            "COMMONPROGRAMW6432"
        };
    }
}
