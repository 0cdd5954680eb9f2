/*
 * Runs as a WCF service that starts the engine executable in a separate process on request, waits
 * for it to confirm it has loaded, and later asks it to stop. Load, Unload and the process Exited
 * handler move a shared state field between NotLoaded, WaitForLoad, Loaded and Unloading. The
 * engine is reached only through two named events, whose names go on its command line along with
 * the target path, host process id and caller token. Start and stop are reported to the optional
 * IServiceNotify, and the class also answers loader info queries and can launch the loader's
 * registered uninstall command.
 */
namespace Elretra.Pcmover.Hosts.ExternalProcess.Infrastructure
{
    using Elretra.PcmoverLoad.Contracts;
    using Elretra.PcmoverLoader.Infrastructure;
    using Elretra.Tools.Helpers;
    using Elretra.Tools.Helpers.Wcf;
    using Microsoft.Win32;
    using Microsoft.Win32.SafeHandles;
    using System;
    using System.Collections;
    using System.Diagnostics;
    using System.IO;
    using System.Security.Principal;
    using System.ServiceModel;
    using System.Threading;

    /// <summary>
    /// One instance serves every call and calls may run concurrently, so Load and Unload serialize
    /// their state changes through _stateLock.
    /// </summary>
    [ServiceBehavior(Namespace = "http://elretra.com/services/pcmoverloadercontracts/v2.0041",
                     InstanceContextMode = InstanceContextMode.Single,
                     ConcurrencyMode = ConcurrencyMode.Multiple,
                     IncludeExceptionDetailInFaults = true)]
    public class PcmoverLoadManager : IPcmoverLoaderService
    {
        /// <summary>
        /// Folder handed to the engine on Load and reported, with an accessibility check, in loader
        /// info; each assignment is traced.
        /// </summary>
        public string Path
        {
            get => this._path;
            set
            {
                this._path = value;
                this.Ts.TraceInformation("Path = " + this._path);
            }
        }

        /// <summary>
        /// Launched as given; no folder is prepended to it.
        /// </summary>
        public string ExeName { get; set; } = "PcmoverEngine.exe";
        private string _path = ".";
        private readonly LlTraceSource Ts = new LlTraceSource("PcmoverLoader");
        private readonly object _stateLock = new object();
        /// <summary>
        /// Load moves NotLoaded to WaitForLoad, then to Loaded or back to NotLoaded; Unload moves
        /// Loaded to Unloading, and the process exit handler returns it to NotLoaded.
        /// </summary>
        private LoadState _state = LoadState.NotLoaded;
        /// <summary>
        /// Holds the engine process from a successful Process.Start until Process_Exited clears it.
        /// </summary>
        private Process _process;
        /// <summary>
        /// Fixed when the manager is constructed and reported as the loader's StartTime.
        /// </summary>
        private DateTime _startTime = DateTime.UtcNow;
        private readonly IServiceNotify _serviceNotify;
        /// <summary>
        /// Manual-reset named event whose name the engine gets on its command line; Unload sets it
        /// to ask the engine to stop, and it is disposed when the engine exits.
        /// </summary>
        private EventWaitHandle _signalStopEvent;

        /// <summary>
        /// Logging is set up first so the start message and later traces reach the log file;
        /// serviceNotify may be null, as every use of it is null-conditional.
        /// </summary>
        public PcmoverLoadManager(IServiceNotify serviceNotify)
        {
            this.Ts.InitLoggingFromAppData(@"Elretra\PCmover\PcmoverLoader.log");
            this.Ts.TraceInformation("Starting PcmoverLoadManager");
            this._serviceNotify = serviceNotify;
        }

        /// <summary>
        /// Returns the hosted service wired to this manager, or null when the helper returns none
        /// or throws; failures are only traced, so callers must check for null.
        /// </summary>
        public ServiceHost CreateServiceHost()
        {
            this.Ts.TraceInformation("Loader contracts namespace = http://elretra.com/services/pcmoverloadercontracts/v2.0041");

            ServiceHost serviceHost;

            try
            {
                serviceHost = LlServiceHost.CreateHost<PcmoverLoaderServiceServiceHost>(() =>
                    new PcmoverLoaderServiceServiceHost(this, this.Ts), false);

                if (serviceHost == null)
                {
                    this.Ts.TraceCaller("Host not created", nameof(this.CreateServiceHost));
                }
                else
                {
                    this.Ts.TraceInformation("Host created");
                }
            }
            catch (Exception e)
            {
                this.Ts.TraceException(e, nameof(this.CreateServiceHost));
                serviceHost = null;
            }

            return serviceHost;
        }

        /// <summary>
        /// ValidProperties echoes the requested flags so the caller knows which optional fields
        /// were filled; the basic fields are filled for every request.
        /// </summary>
        LoaderInfo IPcmoverLoaderBase.GetLoaderInfo(LoaderInfoFlags flags)
        {
            LoaderInfo loaderInfo = new LoaderInfo
            {
                ValidProperties = flags,
                IsService = true,
                StartTime = this._startTime,
                State = this._state,
                WindowsVersion = Environment.OSVersion.Version,
                MachineName = Environment.MachineName
            };

            if (flags.HasFlag(LoaderInfoFlags.PcmoverPath))
            {
                loaderInfo.PcmoverPath = this.Path;
                var identity = ServiceSecurityContext.Current?.WindowsIdentity; // this should be the identity loaded out of the provided token
                // Directory.Exists runs under the caller's Windows identity, so the result
                // reflects the caller's access rather than the service account's; with no
                // identity, using(null) skips disposal and the check runs as the service.
                using (identity?.Impersonate())
                {
                    loaderInfo.IsPcmoverAccessible = this.IsAccessible(this.Path);
                }
            }

            if (flags.HasFlag(LoaderInfoFlags.CreationTime))
            {
                loaderInfo.CreationTime = MachineAge.GetMyCreationTime();
            }

            if (flags.HasFlag(LoaderInfoFlags.PendingReboot))
            {
                loaderInfo.RebootPending = CheckRebootHelper.GetRebootPendingReasons(this.Ts);
            }

            if (flags.HasFlag(LoaderInfoFlags.Environment))
            {
                loaderInfo.EnvironmentVariables = Environment.GetEnvironmentVariables();
            }

            this.Ts.TraceVerbose($"Returning loader info for {flags}");
            return loaderInfo;
        }

        /// <summary>
        /// Contract entry point: loads from the configured Path for the calling client's Windows
        /// identity, which is null when the call carries none.
        /// </summary>
        LoadResult IPcmoverLoaderBase.Load(IDictionary environment)
        {
            return this.Load(this.Path, environment, ServiceSecurityContext.Current?.WindowsIdentity);
        }

        /// <summary>
        /// Runs entirely under _stateLock, so a second Load or an Unload waits until this one has
        /// launched the engine and its wait of up to 60 seconds has ended.
        /// </summary>
        public LoadResult Load(string path, IDictionary environment, WindowsIdentity identity)
        {
            lock (this._stateLock)
            {
                try
                {
                    this.Ts.TraceInformation("Processing Load request");
                    if (this._state != LoadState.NotLoaded)
                    {
                        this.Ts.TraceInformation($"Cannot load. State is {this._state}.");
                        return LoadResult.AlreadyLoaded;
                    }

                    // A fresh GUID makes both event names unique to this load, so an event left
                    // from an earlier engine cannot be mistaken for the new one.
                    var guid = Guid.NewGuid().ToString();
                    var engineEventStopName = "PcmoverLoad.Stop." + guid;
                    this._signalStopEvent = new EventWaitHandle(false,
                        EventResetMode.ManualReset, engineEventStopName);

                    var notifyLoadDoneName = "PcmoverLoad.Notify." + guid;

                    var notifyLoadDone = new EventWaitHandle(false,
                        EventResetMode.ManualReset, notifyLoadDoneName);

                    string hostProcessId = Process.GetCurrentProcess().Id.ToString();
                    // The token's handle value goes to the engine as a decimal number; 0 stands
                    // for no caller identity.
                    string token = identity == null ? "0" : identity.Token.ToString();

                    // A trailing backslash is doubled so the closing quote added next is not read
                    // as an escaped quote under the usual Windows argument rules, e.g. C:\Data\
                    // becomes "C:\Data\\".
                    if (path.EndsWith("\\"))
                    {
                        path += "\\";
                    }

                    // The engine receives, in order: the quoted path, the stop event name, the
                    // load-done event name, this process's id and the token.
                    var args = "\"" + path + "\" " + engineEventStopName + " " + notifyLoadDoneName + " " + hostProcessId + " " + token;
                    this.Ts.TraceCaller("Launching " + this.ExeName + " " + args, nameof(this.Load));

                    var startInfo = new ProcessStartInfo(this.ExeName, args) { UseShellExecute = false };

                    if (environment != null)
                    {
                        // startInfo.Environment starts as a copy of this process's environment;
                        // caller values overwrite it under uppercased names, except PATH and names
                        // in Excluded6432Vars, which keep this process's values.
                        foreach (DictionaryEntry entry in environment)
                        {
                            var varname = entry.Key.ToString().ToUpper();
                            if (!EnvLookup.Excluded6432Vars.Contains(varname) && varname != "PATH")
                            {
                                startInfo.Environment[varname] = entry.Value.ToString();
                            }
                        }
                    }

                    this._process = Process.Start(startInfo);
                    if (this._process == null)
                    {
                        this.Ts.TraceInformation("Error trying to start host");
                        return LoadResult.CreationFailed;
                    }

                    // From here until the wait ends, the catch below can roll the state back.
                    this._state = LoadState.WaitForLoad;

                    // Wraps the process handle, without taking ownership of it, so the engine's
                    // exit can be awaited alongside the load-done event.
                    var processHandle = new ManualResetEvent(false)
                    {
                        SafeWaitHandle = new SafeWaitHandle(this._process.Handle, false)
                    };

                    var timeout = 60000; // 60 seconds
                    // Index 0 means the engine signaled load done, 1 means it exited first, and
                    // WaitTimeout means neither happened within 60 seconds; if both are set,
                    // WaitAny reports the lower index, so a done signal wins.
                    var ret = WaitHandle.WaitAny(new WaitHandle[] { notifyLoadDone, processHandle }, timeout);

                    if (ret != 0)
                    {
                        LoadResult retcode;
                        if (ret == WaitHandle.WaitTimeout)
                        {
                            this.Ts.TraceInformation("Time out waiting for host to notify that it is done.");
                            this._process.Kill();
                            retcode = LoadResult.WaitTimeout;
                        }
                        else
                        {
                            // An engine that exits before signaling passes its exit code back as
                            // the LoadResult.
                            retcode = (LoadResult)this._process.ExitCode;
                            this.Ts.TraceInformation($"Host terminated unexpectedly: {retcode}");
                        }

                        this._state = LoadState.NotLoaded;

                        return retcode;
                    }

                    this.Ts.TraceInformation("Host started");
                    this._state = LoadState.Loaded;

                    this._serviceNotify?.OnServiceStarted();

                    // The handler is attached after the process may already have exited; the
                    // HasExited check runs the cleanup directly in that case, leaving the state
                    // NotLoaded while Success is still returned.
                    this._process.EnableRaisingEvents = true;
                    var process = this._process;
                    process.Exited += this.Process_Exited;

                    if (process.HasExited)
                    {
                        this.Process_Exited(this, null);
                    }

                    return LoadResult.Success;
                }
                catch (Exception e)
                {
                    this.Ts.TraceException(e, nameof(this.Load));
                    // Only a launch that is still waiting is rolled back; a failure after reaching
                    // Loaded keeps that state so the running engine can still be unloaded.
                    if (this._state == LoadState.WaitForLoad)
                    {
                        this._state = LoadState.NotLoaded;
                    }

                    return LoadResult.UnspecifiedError;
                }
            }
        }

        /// <summary>
        /// Runs when the engine exits, whether after an unload or not; it resets every per-load
        /// field so the next Load is accepted, then reports the stop.
        /// </summary>
        private void Process_Exited(object sender, EventArgs e)
        {
            this.Ts.TraceInformation("Host process exited");

            this._process = null;
            this._signalStopEvent?.Dispose();
            this._signalStopEvent = null;
            this._state = LoadState.NotLoaded;

            this._serviceNotify?.OnServiceStopped();
        }

        /// <summary>
        /// Only asks the engine to stop by setting the stop event, then returns at once; the state
        /// stays Unloading until the exit handler sets NotLoaded, so a Load in between returns
        /// AlreadyLoaded.
        /// </summary>
        public LoadResult Unload()
        {
            lock (this._stateLock)
            {
                this.Ts.TraceInformation("Processing Unload request");
                if (this._state != LoadState.Loaded)
                {
                    this.Ts.TraceInformation($"Cannot unload. State is {this._state}.");
                    return LoadResult.NotLoaded;
                }

                this._state = LoadState.Unloading;

                this._signalStopEvent?.Set();

                return LoadResult.Success;
            }
        }

        /// <summary>
        /// A path counts as accessible when it exists as a directory for the current, possibly
        /// impersonated, identity.
        /// </summary>
        private bool IsAccessible(string path)
        {
            return Directory.Exists(path);
        }

        /// <summary>
        /// Reads the product code from the 32-bit registry view; returns null when the key or a
        /// string value is missing.
        /// </summary>
        private string GetProductCode()
        {
            using (var bklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))  // We want PCmoverLoader, which was always register in WoW64
            {
                using (var loader = bklm?.OpenSubKey(@"Software\Elretra\PCmoverLoader"))
                {
                    if (loader?.GetValue("ProductCode") is string productCode)
                    {
                        return productCode;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Prefers QuietUninstallString as is; otherwise takes UninstallString with /qn appended,
        /// the Windows Installer switch for no user interface. Returns null when neither string
        /// value exists.
        /// </summary>
        private string GetUninstallString(string productCode)
        {
            using (var bklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))  // We want PCmoverLoader, which was always register in WoW64
            {
                using (var uninstall = bklm?.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\" + productCode))
                {
                    if (uninstall?.GetValue("QuietUninstallString") is string quietUninstallstring)
                    {
                        return quietUninstallstring;
                    }

                    if (uninstall?.GetValue("UninstallString") is string uninstallstring)
                    {
                        return uninstallstring + " /qn";
                    }
                }
            }

            return null;
        }

        private ProcessStartInfo ParseCommandLine(string commandLine)
        {
            if (string.IsNullOrWhiteSpace(commandLine)) return null;
            var cleanupString = commandLine.Trim();

            string path = null;
            string args = null;
            if (cleanupString[0] == '"')
            {
                var index = cleanupString.IndexOf('"', 1);
                if (index > 0)
                {
                    path = cleanupString.Substring(1, index - 1);
                    args = cleanupString.Substring(index + 1).Trim();
                }
            }
            else
            {
                var index = cleanupString.IndexOf(' ');
                if (index > 0)
                {
                    path = cleanupString.Substring(0, index);
                    args = cleanupString.Substring(index + 1).Trim();
                }
            }

            if (path == null)
            {
                path = cleanupString;
            }

            return new ProcessStartInfo(path, args) { UseShellExecute = false, CreateNoWindow = true };
        }

        /// <summary>
        /// Chains product code, uninstall command and parsed start info; any missing step logs an
        /// error and returns false. True means only that the uninstaller started, not that it
        /// finished, and the notifier is told at that point.
        /// </summary>
        public bool UninstallLoader()
        {
            var productCode = this.GetProductCode();
            if (productCode == null)
            {
                this.Ts.TraceCaller(TraceEventType.Error, "Cannot find product code", nameof(this.UninstallLoader));
                return false;
            }

            var uninstallString = this.GetUninstallString(productCode);
            if (uninstallString == null)
            {
                this.Ts.TraceCaller(TraceEventType.Error, "Cannot find uninstall string", nameof(this.UninstallLoader));
                return false;
            }

            var startInfo = this.ParseCommandLine(uninstallString);
            if (startInfo == null)
            {
                this.Ts.TraceCaller(TraceEventType.Error, "Cannot parse uninstall string: " + uninstallString, nameof(this.UninstallLoader));
                return false;
            }

            try
            {
                if (Process.Start(startInfo) != null)
                {
                    this.Ts.TraceCaller("Uninstall underway", nameof(this.UninstallLoader));
                    this._serviceNotify?.OnLoaderUninstalled();

                    return true;
                }
            }
            catch (Exception e)
            {
                this.Ts.TraceException(e, nameof(this.UninstallLoader));
            }

            this.Ts.TraceCaller(TraceEventType.Error, "Cannot start process " + uninstallString, nameof(this.UninstallLoader));
            return false;
        }
    }
}
