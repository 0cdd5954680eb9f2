/*
 * Runs a host process that loads two service-manager assemblies from a folder given on the command
 * line, opens a service host for each, and blocks until told to finish. Main builds the object,
 * whose constructor starts logging; Run parses the arguments, routes unresolved assembly lookups
 * to that folder, starts both services, signals an optional ready event, then waits. The arguments
 * name the folder, an existing stop-request event, an existing ready event, and a caller process
 * id plus handle that is duplicated here to build a Windows identity. That identity is
 * impersonated while loading assemblies and is handed to each manager together with a shared exit
 * event that this class never sets itself.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

using System.Security.Principal;

using System.ServiceModel;

using Elretra.PcmoverLoad.Contracts;

using Elretra.Tools.Helpers;
using Elretra.Tools.NativeMethods;
using Elretra.Service.Infrastructure;


namespace Elretra.Pcmover.Hosts.ExternalProcess
{
    internal class ManagerProcessAssembly
    {
        private readonly LlTraceSource Ts = new LlTraceSource("PcmoverEngine");
        /// <summary>
        /// Manual-reset and unsignaled at start; given to both managers as their ExitEvent and
        /// waited on by Run.
        /// </summary>
        private readonly ManualResetEvent _exitEvent = new ManualResetEvent(false);

        /// <summary>
        /// "." means the working directory until ParseParameters stores the first argument; used
        /// for every assembly path built here.
        /// </summary>
        private string _pcmoverFolder = ".";
        private ServiceHost _pcmoverServiceHost;
        private ServiceHost _downloadServiceHost;
        private IServiceManager _pcmoverManager;
        private EventWaitHandle _stopRequestEvent;
        /// <summary>
        /// Stays null when the process id or handle is zero or the handle duplication fails; a null
        /// identity makes every impersonation step run as this process.
        /// </summary>
        private WindowsIdentity _callerIdentity;
        private EventWaitHandle _notifyReadyEvent;

        /// <summary>
        /// The exit code is a LoadResult value cast to int.
        /// </summary>
        private static int Main(string[] args)
        {
            ManagerProcessAssembly manager = new ManagerProcessAssembly();

            return manager.Run(args);
        }

        private ManagerProcessAssembly()
        {
            Ts.InitLoggingFromAppData(@"Elretra\PCmover\PcmoverEngine.log");
        }

        private int Run(string[] args)
        {
            LoadResult result;

            Ts.TraceInformation("Starting service");

            if(!ParseParameters(args))
            {
                return (int)LoadResult.ArgumentParsingFailed;
            }
            // Hooked only after parsing, so lookups already use the passed folder when
            // StartService loads the managers and their dependencies.
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
            result = StartService();
            if(result != LoadResult.Success)
            {
                Ts.TraceError(result.ToString());
                return (int)result;
            }

            // Set only after both hosts exist, then dropped so it is signaled at most once.
            _notifyReadyEvent?.Set();
            _notifyReadyEvent = null;
            // WaitAny returns the index of the signaled handle, so 1 means the stop request; if
            // both are signaled together the lower index, the exit event, is reported.
            if (_stopRequestEvent is null)
            {
                _exitEvent.WaitOne();
            }
            else if (WaitHandle.WaitAny(new WaitHandle[] { _exitEvent, _stopRequestEvent }) == 1)
            {
                Ts.TraceCaller("Stop Request");
                StopService();
            }
            else
            {
                Ts.TraceCaller("Service Exited");
                CloseService();
            }
            Ts.TraceInformation("Service finished running");
            return (int)LoadResult.Success;
        }
        /// <summary>
        /// Needs at least five arguments: folder, stop-event name, ready-event name, caller process
        /// id, handle. The optional parts run as separate CodeHelper.trycatch blocks and share the
        /// captured nextArg, so their index reads depend on this order; the method returns true
        /// even when none of them produce a value.
        /// </summary>
        private bool ParseParameters(string[] args)
        {
            var cmdline = Environment.CommandLine;

            Ts.TraceCaller(cmdline);

            // For example four arguments return false, and Run exits with ArgumentParsingFailed.
            if (args.Length < 5)
            {
                Ts.TraceCaller($"At least 5 parameters are required. There are {args.Length}.");
                return false;
            }

            int nextArg = 0;
            _pcmoverFolder = args[nextArg++];

            CodeHelper.trycatch(Ts, () =>
                {
                    var stopRequestName = args[nextArg++];

                    if (!string.IsNullOrWhiteSpace(stopRequestName))
                    {
                        _stopRequestEvent = EventWaitHandle.OpenExisting(stopRequestName);
                    }
                });
            CodeHelper.trycatch(Ts, () =>
                {
                    var notifyReadyName = args[nextArg++];

                    if (!string.IsNullOrWhiteSpace(notifyReadyName))
                    {
                        _notifyReadyEvent = EventWaitHandle.OpenExisting(notifyReadyName);
                    }
                });
            CodeHelper.trycatch(Ts, () =>
                {
                    var processIdString = args[nextArg++];
                    var handleString = args[nextArg++];
                    var processId = Convert.ToInt32(processIdString);
                    var handle = Convert.ToInt32(handleString);

                    // Arguments "0 0" skip identity setup entirely.
                    if (processId != 0 && handle != 0)
                    {
                        var callerProcess = System.Diagnostics.Process.GetProcessById(processId);
                        var thisProcess = System.Diagnostics.Process.GetCurrentProcess();
                        IntPtr newHandle;

                        // The handle number is only valid in the caller's handle table, so it is
                        // copied into this process with the same access before WindowsIdentity
                        // wraps it as a token.
                        if (Kernel32.DuplicateHandle(
                            callerProcess.Handle,
                            new IntPtr(handle),
                            thisProcess.Handle,
                            out newHandle,
                            0,
                            false,
                            Kernel32.DUPLICATE_HANDLE_OPTIONS.DUPLICATE_SAME_ACCESS))
                        {
                            _callerIdentity = new WindowsIdentity(newHandle);
                        }
                    }
                });
            if(_callerIdentity is null)
            {
                Ts.TraceInformation("No identity to impersonate");
            }
            else
            {
                Ts.TraceInformation("Caller identity: " + _callerIdentity.Name);
            }
            return true;
        }
        private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            Ts.TraceInformation("AssemblyResolve of " + args.Name);

            var name = new AssemblyName(args.Name);
            var path = Path.Combine(_pcmoverFolder, name.Name + ".dll");
            
            try
            {
                // LoadFrom signals a missing or bad file by throwing, which sends control to the
                // impersonated retry.
                var assembly = Assembly.LoadFrom(path);

                if(assembly is null)
                {
                    Ts.TraceInformation("AssembyResolve failed at " + path);
                }
                return assembly;
            }
            catch (Exception)
            {
            }
            Ts.TraceInformation("Exception doing AssemblyResolve. Try to impersonate.");
            if(_callerIdentity is null)
            {
                Ts.TraceInformation("Cannot impersonate. No caller identity.");
                return null;
            }
            // Disposing the impersonation context reverts to the process identity, even when the
            // load throws.
            using (_callerIdentity.Impersonate())
            {
                try
                {
                    var assembly = Assembly.LoadFrom(path);

                    if (assembly is null)
                    {
                        Ts.TraceInformation("AssembyResolve failed at " + path);
                    }
                    return assembly;
                }
                catch (Exception)
                {
                    Ts.TraceInformation("Exception doing AssemblyResolve while impersonating.");
                }
            }
            return null;
        }
        /// <summary>
        /// Starts the PCmover manager and host first, then the download pair; a failure in the
        /// second half calls StopService so the already created PCmover host is closed. Failure
        /// codes come from CreateServiceManager or are Failed for a null host; any exception maps
        /// to ServiceHostCreationFailed.
        /// </summary>
        private LoadResult StartService()
        {
            LoadResult result = LoadResult.Success;

            try
            {
                string managerPath;

                managerPath = Path.Combine(_pcmoverFolder, "PcmoverService.dll");
                // A using over null is allowed and disposes nothing, so without an identity the
                // load runs as this process.
                using (_callerIdentity?.Impersonate())
                {
                    _pcmoverManager = CreateServiceManager(managerPath, out result);
                }
                if (_pcmoverManager is null)
                {
                    Ts.TraceError($"{result} creating PCmover service manager at {managerPath}");
                    return result;
                }
                // Runs before CreateServiceHost, so the manager already holds the exit event,
                // identity and environment when it builds its host.
                InitServiceManager(_pcmoverManager, "ServiceLoggingEnabled");

                Ts.TraceCaller("Creating Pcmover service host");
                _pcmoverServiceHost = _pcmoverManager.CreateServiceHost();
                if (_pcmoverServiceHost is null)
                {
                    Ts.TraceInformation("PcmoverManager.CreateServiceHost returned null");
                    return LoadResult.Failed;
                }
                Ts.TraceCaller("Pcmover service host created");

                IServiceManager downloadManager = null;

                managerPath = Path.Combine(_pcmoverFolder, "DownloadService.dll");
                using (_callerIdentity?.Impersonate())
                {
                    downloadManager = CreateServiceManager(managerPath, out result);
                }
                if (downloadManager is null)
                {
                    Ts.TraceError($"{result} creating Download service manager at {managerPath}");
                    StopService();
                    return result;
                }
                InitServiceManager(downloadManager, "DownloadLoggingEnabled");

                // The download manager is kept only in this local, so StopService cannot call
                // OnStop on it.
                _downloadServiceHost = downloadManager?.CreateServiceHost();
                if (_downloadServiceHost is null)
                {
                    Ts.TraceInformation("DownloadManager.CreateServiceHost returned null");
                    StopService();
                    return LoadResult.Failed;
                }

                Ts.TraceInformation("Service started");
                return LoadResult.Success;
            }
            catch(Exception exc)
            {
                Ts.TraceException(exc);
                return LoadResult.ServiceHostCreationFailed;
            }
        }
        /// <summary>
        /// Both managers get the same exit event and caller identity; only the setting name
        /// differs, ServiceLoggingEnabled or DownloadLoggingEnabled. The environment is a snapshot
        /// of this process taken at call time.
        /// </summary>
        private void InitServiceManager(IServiceManager sm, string enabledSettingName)
        {
            sm.EnabledSettingName = enabledSettingName;
            sm.ExitEvent = _exitEvent;
            sm.InvokerIdentity = _callerIdentity;
            sm.InvokerEnvironment = Environment.GetEnvironmentVariables();
        }
        /// <summary>
        /// Maps outcomes to result: missing file gives ServiceFileMissing, no exported class
        /// implementing IServiceManager gives MissingIServiceManager, and any exception gives
        /// IServiceManagerCreationFailed with a null return. Only the first matching exported type
        /// is instantiated.
        /// </summary>
        private IServiceManager CreateServiceManager(string assemblyPath, out LoadResult result)
        {
            result = LoadResult.Success;

            IServiceManager mgr = null;

            try
            {
                if (!File.Exists(assemblyPath))
                {
                    Ts.TraceCaller("Assembly " + assemblyPath + " does not exist");
                    result = LoadResult.ServiceFileMissing;
                }
                else
                {
                    Ts.TraceCaller("Loading " + assemblyPath);

                    var assembly = Assembly.LoadFrom(assemblyPath);

                    Ts.TraceCaller("Assembly " + assemblyPath + " loaded");

                    foreach (var type in assembly.GetExportedTypes())
                    {
                        if (type.IsClass && typeof(IServiceManager).IsAssignableFrom(type))
                        {
                            // Activator.CreateInstance(Type) requires a public parameterless
                            // constructor; otherwise it throws into the catch below.
                            var instance = Activator.CreateInstance(type);

                            Ts.TraceCaller("IServiceManager instance created");
                            mgr = instance as IServiceManager;
                            // Runs only after a match; its return value is not used.
                            PreloadReferencedAssemblies(assembly);
                            break;
                        }
                    }
                    if (mgr is null)
                    {
                        result = LoadResult.MissingIServiceManager;
                    }
                }
            }
            catch (Exception exc)
            {
                Ts.TraceException(exc);
                mgr = null;
                result = LoadResult.IServiceManagerCreationFailed;
            }
            Ts.TraceCaller("Complete");
            return mgr;
        }
        /// <summary>
        /// Depth-first preload of each reference found as folder\Name.dll. A reference already in
        /// the AppDomain is skipped before loading, which also ends cycles: if A references B and B
        /// references A, the second visit to A is skipped. References absent from the folder are
        /// skipped, not counted as failures. The result reflects only failures at this level;
        /// nested calls' results are not used.
        /// </summary>
        private bool PreloadReferencedAssemblies(Assembly assembly)
        {
            Ts.TraceCaller("Preloading " + assembly.FullName);

            int countLoaded = 0;
            int countLoadFailures = 0;

            foreach (var refName in assembly.GetReferencedAssemblies())
            {
                try
                {
                    if (IsAssemblyLoaded(refName))
                    {
                        continue;
                    }
                    var baseName = refName.Name;
                    var path = Path.Combine(_pcmoverFolder, baseName + ".dll");

                    if (!File.Exists(path))
                    {
                        Ts.TraceCaller(path + " does not exist");
                        continue;
                    }
                    Ts.TraceCaller("Loading " + path);
                    var refAssembly = Assembly.LoadFrom(path);

                    if (refAssembly != null)
                    {
                        PreloadReferencedAssemblies(refAssembly);
                    }
                    countLoaded++;
                }
                catch (Exception exc)
                {
                    Ts.TraceException(exc);
                    countLoadFailures++;
                }
            }
            return countLoadFailures == 0;
        }
        private bool IsAssemblyLoaded(AssemblyName assemblyName)
        {
            // Compares full names, so a loaded copy with another version, culture or key token
            // counts as not loaded.
            if(AppDomain.CurrentDomain.GetAssemblies().Where(a => a.FullName == assemblyName.FullName).FirstOrDefault() != null)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// OnStop goes to the PCmover manager only, before both hosts are closed.
        /// </summary>
        private void StopService()
        {
            _pcmoverManager?.OnStop();
            CloseService();
        }
        /// <summary>
        /// Each host is closed, disposed and cleared in turn; one try covers both, so an exception
        /// while closing the PCmover host leaves the download host open.
        /// </summary>
        private void CloseService()
        {
            try
            {
                Ts.TraceCaller("Closing Pcmover service");
                _pcmoverServiceHost?.Close();
                ((IDisposable)_pcmoverServiceHost)?.Dispose();
                _pcmoverServiceHost = null;
                _pcmoverManager = null;
                Ts.TraceCaller("Closing Download service");
                _downloadServiceHost?.Close();
                ((IDisposable)_downloadServiceHost)?.Dispose();
                _downloadServiceHost = null;
                Ts.TraceCaller("Complete");
            }
            catch (Exception exc)
            {
                Ts.TraceException(exc);
            }
        }
    }
}
