using System;
using System.IO;
using Microsoft.Win32;

namespace Elretra.Tools.Helpers
{
    /// <summary>
    /// The age of a machine, from its Windows version and the time its system was installed, so
    /// that of two machines the older one can be told apart from the newer one.
    /// </summary>
    public class MachineAge
    {
        /// <summary> When the machine's system was installed (UTC). </summary>
        public DateTime Age { get; set; }

        /// <summary> The machine's Windows version. </summary>
        public Version WindowsVersion { get; set; }

        /// <summary>
        /// True when this machine is older than <paramref name="other"/>: it runs an earlier Windows
        /// version or, on the same version, was installed earlier.
        /// </summary>
        public bool IsOlderThan(MachineAge other)
        {
            int byVersion = (WindowsVersion ?? new Version()).CompareTo(other.WindowsVersion ?? new Version());
            return byVersion != 0 ? byVersion < 0 : Age < other.Age;
        }

        /// <summary>
        /// When this machine's system was installed (UTC): Windows' recorded install date, else the
        /// creation time of the machine-wide application data folder.
        /// </summary>
        public static DateTime GetMyCreationTime()
        {
            using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            using (var key = hklm.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
            {
                // InstallDate is a DWORD of seconds since 1970 (UTC).
                if (key?.GetValue("InstallDate") is int seconds)
                {
                    return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds((uint)seconds);
                }
            }

            return Directory.GetCreationTimeUtc(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
        }
    }
}
