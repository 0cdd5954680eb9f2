using System;
using Microsoft.Win32;

namespace Elretra.Tools.Helpers
{
    /// <summary>
    /// Why a reboot of the machine is pending.
    /// </summary>
    [Flags]
    public enum RebootPendingReasons
    {
        /// <summary> No reboot is pending. </summary>
        None = 0,

        /// <summary> A reboot is pending: files wait to be replaced or updates to be finished. </summary>
        RebootPending = 0x01,

        /// <summary> Windows servicing waits for the reboot, and the machine should not be used until then. </summary>
        BlockUsage = 0x02
    }

    /// <summary>
    /// Finds out whether Windows waits for a reboot.
    /// </summary>
    public static class CheckRebootHelper
    {
        /// <summary>
        /// Reads the registry marks that Windows servicing, Windows Update and pending file
        /// renames leave until the next reboot; a failure to read them is logged and counts as none.
        /// </summary>
        public static RebootPendingReasons GetRebootPendingReasons(LlTraceSource ts)
        {
            var reasons = RebootPendingReasons.None;
            try
            {
                using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                {
                    if (HasKey(hklm, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Component Based Servicing\RebootPending"))
                    {
                        reasons |= RebootPendingReasons.RebootPending | RebootPendingReasons.BlockUsage;
                    }

                    if (HasKey(hklm, @"SOFTWARE\Microsoft\Windows\CurrentVersion\WindowsUpdate\Auto Update\RebootRequired"))
                    {
                        reasons |= RebootPendingReasons.RebootPending;
                    }

                    using (var sessionManager = hklm.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Session Manager"))
                    {
                        if (sessionManager?.GetValue("PendingFileRenameOperations") != null)
                        {
                            reasons |= RebootPendingReasons.RebootPending;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ts?.TraceException(e);
            }

            ts?.TraceCaller("Reboot pending: " + reasons);
            return reasons;
        }

        private static bool HasKey(RegistryKey root, string path)
        {
            using (var key = root.OpenSubKey(path))
            {
                return key != null;
            }
        }
    }
}
