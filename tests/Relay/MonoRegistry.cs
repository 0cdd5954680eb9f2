using System;
using System.IO;

namespace System.Runtime.CompilerServices
{
    /// <summary> Marks a method the runtime calls when the assembly loads (C# 9); .NET Framework 4.8 lacks it. </summary>
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}

namespace Elretra.Tests.Relay
{
    internal static class MonoRegistry
    {
        /// <summary>
        /// Mono keeps the machine registry in the folder MONO_REGISTRY_PATH names at the first use of
        /// the registry, else in /etc/mono/registry: the tests get a temporary folder before any test runs.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void UseTemporaryFolder()
        {
            if (Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH") == null)
            {
                Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "ElretraTests", Guid.NewGuid().ToString()));
            }
        }
    }
}
