/*
 * Declares native Windows functions for managed callers: user32 functions that act on a window
 * handle, and kernel32's DuplicateHandle with its option flags; each native BOOL result is
 * marshalled to a bool, nonzero meaning true.
 */
using System;
using System.Runtime.InteropServices;

namespace Elretra.Tools.NativeMethods
{
    /// <summary>
    /// Windows user interface functions.
    /// </summary>
    public static class User32
    {
        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// True when the window is minimized; OpenIcon below restores such a window.
        /// </summary>
        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool IsIconic(IntPtr hWnd);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool OpenIcon(IntPtr hWnd);
    }

    /// <summary>
    /// Windows kernel functions.
    /// </summary>
    public static class Kernel32
    {
        /// <summary>
        /// The options combine: both together give 0x3, a copy with the source's access that also
        /// closes the source handle.
        /// </summary>
        [Flags]
        public enum DUPLICATE_HANDLE_OPTIONS : uint
        {
            DUPLICATE_CLOSE_SOURCE = 0x00000001,
            DUPLICATE_SAME_ACCESS = 0x00000002
        }

        /// <summary>
        /// With SetLastError, Marshal.GetLastWin32Error gives the cause after a false result;
        /// dwDesiredAccess is ignored when DUPLICATE_SAME_ACCESS is set.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool DuplicateHandle(IntPtr hSourceProcessHandle, IntPtr hSourceHandle, IntPtr hTargetProcessHandle,
            out IntPtr lpTargetHandle, uint dwDesiredAccess, [MarshalAs(UnmanagedType.Bool)] bool bInheritHandle, DUPLICATE_HANDLE_OPTIONS dwOptions);
    }
}
