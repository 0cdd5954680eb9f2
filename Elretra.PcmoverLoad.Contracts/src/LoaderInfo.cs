using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Elretra.Tools.Helpers;

#pragma warning disable 1591

namespace Elretra.PcmoverLoad.Contracts
{
    /// <summary>
    ///     The state that the app is in.
    /// </summary>
    public enum LoadState
    {
        /// <summary>
        /// Members rely on default numbering from zero, so reordering or inserting values changes
        /// what each number means on the wire between builds.
        /// </summary>
        Unloading,
        Unloaded,
        Loading,
        Loaded,

        /// <summary> The loader has been uninstalled from the computer. </summary>
        UnInstalled,

        // The same states under the names other callers use.
        NotLoaded = Unloaded,
        UnLoaded = Unloaded,
        NotRunning = Unloaded,
        WaitForLoad = Loading,
        PcmoverAvailable = Loaded,
        Connected = Loaded
    }

    /// <summary>
    ///     The result from a state transition action request.  If Success is returned, the UI is expected to display a UI that
    ///     indicates successful transition of states.
    /// </summary>
    public enum LoadResult
    {
        /// <summary>
        /// Success is zero, so a default or uninitialized result reads as success; new codes belong
        /// at the end to keep existing numbers stable.
        /// </summary>
        Success,
        BadState,
        LaunchError,
        Timeout,
        BadParameters,
        CannotFindFile,
        CannotLoadService,
        InvalidService,
        CannotCreateServiceHost,
        UnexpectedError,

        /// <summary> Load was asked for while PCmover is already loaded. </summary>
        AlreadyLoaded,

        /// <summary> Unload was asked for while PCmover is not loaded. </summary>
        NotLoaded,

        // The same results under the names other callers use.
        CreationFailed = LaunchError,
        WaitTimeout = Timeout,
        ArgumentParsingFailed = BadParameters,
        ServiceFileMissing = CannotFindFile,
        MissingIServiceManager = InvalidService,
        IServiceManagerCreationFailed = CannotLoadService,
        ServiceHostCreationFailed = CannotCreateServiceHost,
        Failed = CannotCreateServiceHost,
        UnspecifiedError = UnexpectedError,
        UnknownError = UnexpectedError,
        Error = UnexpectedError
    }

    /// <summary>
    ///     The flags that indicate which properties have VALID VALUES in the LaunchInfo object.
    /// </summary>
    [Flags]
    public enum LoaderInfoFlags
    {
        /// <summary>
        ///     Basic information (Service/User, State, OS Version, Machine Name, Start Time)
        /// </summary>
        Base = 0x00,

        /// <summary>
        ///     Include the Path to PCmover Full (if known) and if it is locally accessible.
        /// </summary>
        PcmoverPath = 0x01,

        /// <summary>
        ///     Include the CreationTime property so we can sort LoaderInfo objects.
        /// </summary>
        CreationTime = 0x02,

        /// <summary>
        ///     Include the RebootPending property to indicate if a reboot is pending
        /// </summary>
        RebootPending = 0x04,

        /// <summary>
        ///     Include the Environment Variables from the Loader service
        /// </summary>
        EnvironmentVariables = 0x08,

        /// <summary>
        ///     Include all fields.
        /// </summary>
        All = PcmoverPath | CreationTime | RebootPending | EnvironmentVariables,

        // The same flags under the names other callers use.
        PendingReboot = RebootPending,
        Environment = EnvironmentVariables,

        /// <summary> What a monitor refreshes: the base information and RebootPending. </summary>
        GetMonitorInfo = RebootPending,

        /// <summary> The machine's details: the base information, PCmover's path, creation time and RebootPending. </summary>
        GetMachineInfo = PcmoverPath | CreationTime | RebootPending,

        /// <summary> The versions are part of the base information. </summary>
        GetLoaderVersions = Base
    }

    /// <summary>
    ///     Gets info about the Loader service Some values are only valid if the callers Trust level is greater than Normal
    /// </summary>
    public class LoaderInfo
    {
        /// <summary>
        ///     This is a bitmask of which of these properties are valid.  Some of these properties are only valid if the callers
        ///     trust level is high enough.
        /// </summary>
        public LoaderInfoFlags ValidProperties { get; set; }

        /// <summary>
        ///     True if the loader app is the Administrator service, false if it is the user ui
        /// </summary>
        public bool IsService { get; set; }

        /// <summary>
        ///     Time at which the service was started
        /// </summary>
        public DateTime StartTime { get; set; }

        /// <summary>
        ///     The state the service is in.  In almost all cases this will be either Unloaded or Loaded.
        /// </summary>
        public LoadState State { get; set; }

        /// <summary>
        ///     The Windows version of the computer.
        /// </summary>
        public Version WindowsVersion { get; set; }

        /// <summary>
        ///     Machine name or IP address
        /// </summary>
        public string MachineName { get; set; }

        /// <summary>
        ///     PCmover's full path -- useful to know if PCmover Full is already running
        /// </summary>
        public string PcmoverPath { get; set; }

        /// <summary>
        ///     True if the PCmover executable still exists on the computer
        /// </summary>
        public bool IsPcmoverAccessible { get; set; }

        /// <summary>
        /// Time UTC at which the Loader object was created
        /// </summary>
        public DateTime CreationTime { get; set; }

        /// <summary>
        /// Whether or not there is a reboot pending on the computer and why.
        /// </summary>
        public RebootPendingReasons RebootPending { get; set; }

        /// <summary>
        /// The environment variables currently being used by the service.
        /// </summary>
        public IDictionary EnvironmentVariables { get; set; }

        /// <summary>
        ///     Returns this object as a string for logging
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Base fields are always written, whatever flags were set, because Base is zero and
            // needs no flag.
            var s = string.Format(
                "IsService: {0}\nStartTime: {1}\nState: {2}\nWindowsVersion: {3}\nMachineName: {4}",
                IsService, StartTime, State, WindowsVersion, MachineName);
            // HasFlag with a zero flag is always true, so only the nonzero flags are tested; a
            // property whose flag is clear may hold a default value and is left out.
            if (ValidProperties.HasFlag(LoaderInfoFlags.PcmoverPath))
            {
                s += string.Format("\nPcmoverPath: {0}\nIsPcmoverAccessible: {1}", PcmoverPath, IsPcmoverAccessible);
            }

            if (ValidProperties.HasFlag(LoaderInfoFlags.CreationTime))
            {
                s += string.Format("\nCreationTime: {0}", CreationTime);
            }

            if (ValidProperties.HasFlag(LoaderInfoFlags.RebootPending))
            {
                s += string.Format("\nRebootPending: {0}", RebootPending);
            }

            // Only the key count is logged, not the variables themselves, keeping the log short; a
            // null dictionary with this flag set throws here.
            if (ValidProperties.HasFlag(LoaderInfoFlags.EnvironmentVariables))
            {
                // For example, a service reporting 42 variables logs "Environment variables: 42".
                s += string.Format("\nEnvironment variables: {0}", EnvironmentVariables.Keys.Count);
            }
            return s;
        }
    }
}
