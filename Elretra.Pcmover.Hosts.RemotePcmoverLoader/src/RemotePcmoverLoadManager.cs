/*
 * Serves the UI contract as one WCF service object and forwards each request to the loader service
 * on this machine through a named-pipe proxy. CreateServiceHost opens that proxy, builds the host
 * around this object and tells the window the service started. Each forwarded call runs through
 * TryCallingProxy, which retries once on a fresh proxy. A failure that is left over records
 * LastException, closes the proxy and reports the service stopped through IServiceNotify, after
 * which the window drops this manager. Concurrent calls share the proxy field; only its
 * replacement and closing are locked.
 */
using Elretra.Pcmover.Hosts.ExternalProcess.Infrastructure;
using Elretra.PcmoverLoad.Contracts;
using Elretra.PcmoverLoad.Proxies;
using Elretra.PcmoverLoader.Infrastructure;
using Elretra.Tools.Helpers;
using Elretra.Tools.Helpers.Wcf;
using System;
using System.Runtime.CompilerServices;
using System.Security.Principal;
using System.ServiceModel;


namespace Elretra.Pcmover.Hosts.RemotePcmoverLoader
{
    /// <summary>
    /// Single instance mode makes this one object serve every client, and Multiple concurrency lets
    /// their calls run on it at the same time, which is why proxy replacement is locked.
    /// </summary>
    [ServiceBehavior(Namespace = "http://elretra.com/services/pcmoverloadercontracts/v2.0041",
        InstanceContextMode = InstanceContextMode.Single,
        ConcurrencyMode = ConcurrencyMode.Multiple,
        IncludeExceptionDetailInFaults = true)]
    public class RemotePcmoverLoadManager : IPcmoverLoaderUi
    {
        private readonly string _pcmoverLoadServicePath = "pcmoverloaderservice/v2.0041/load";
        /// <summary>
        /// Null until CreateServiceHost and again after CloseLoadProxy; replaced by TryCallingProxy
        /// after a failed call.
        /// </summary>
        PcmoverLoaderClient<IPcmoverLoaderService> _loadProxy;
        private readonly object _proxyLock = new object();
        private readonly IServiceNotify _serviceNotify;
        /// <summary>
        /// Set by HandleException and never cleared; the window reads it from a freshly made
        /// manager, so it reflects only that manager's failures.
        /// </summary>
        public Exception LastException { get; private set; }
        readonly LlTraceSource Ts;

        public RemotePcmoverLoadManager(IServiceNotify serviceNotify, LlTraceSource ts)
        {
            _serviceNotify = serviceNotify;
            Ts = ts;
            Ts.TraceInformation("RemotePcmoverLoadManager constructor");
        }
        ~RemotePcmoverLoadManager()
        {
            Ts.TraceInformation("RemotePcmoverLoadManager Finalizer");
        }

        /// <summary>
        /// Connects over a named pipe to the loader service on this machine. Delegation lets that
        /// service use the caller's Windows identity, including toward other machines. Virtual so
        /// that a test can connect over net.tcp (Mono has no named pipes).
        /// </summary>
        protected virtual PcmoverLoaderClient<IPcmoverLoaderService> CreateLoadProxy()
        {
            Ts.TraceCaller(_pcmoverLoadServicePath, nameof(CreateLoadProxy));
            UriBuilder uriBuilder = new UriBuilder(Uri.UriSchemeNetPipe, "localhost", -1, _pcmoverLoadServicePath);

            var proxy = new PcmoverLoaderClient<IPcmoverLoaderService>(
                new NetNamedPipeBinding(),
                new EndpointAddress(uriBuilder.Uri));
            proxy.ClientCredentials.Windows.AllowedImpersonationLevel = TokenImpersonationLevel.Delegation;
            return proxy;
        }

        /// <summary>
        /// The caller's name is filled in by the compiler for the trace. Closing the proxy also
        /// reports the service stopped, so any handled failure ends this manager's service.
        /// </summary>
        private void HandleException(Exception ex,
                                [CallerMemberName] string caller = "")
        {
            Ts.TraceException(ex, caller);
            LastException = ex;
            CloseLoadProxy();
        }

        public ServiceHost CreateServiceHost()
        {
            Ts.TraceInformation("Loader contracts namespace = http://elretra.com/services/pcmoverloadercontracts/v2.0041");
            try
            {
                // A proxy that already exists is reused instead of opened again.
                if(_loadProxy == null)
                {
                    _loadProxy = CreateLoadProxy();
                    _loadProxy.Open();
                }

                Ts.TraceInformation("Initializing ServiceHost");
                var host = LlServiceHost.CreateHost(() => new PcmoverLoaderUiServiceHost(this, Ts), false);

                // A null host closes the proxy, which reports the service stopped, and returns
                // null without setting LastException, so the window shows "Unexpected error".
                if (host == null)
                {
                    CloseLoadProxy();
                }
                else
                {
                    _serviceNotify.OnServiceStarted();
                }
                _serviceHost = host;
                return host;
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }

            return null;
        }

        PcmoverLoaderUiServiceHost _serviceHost;

        private void CloseLoadProxy()
        {
            // Same lock as the replacement in TryCallingProxy, so closing and replacing cannot
            // interleave.
            lock (_proxyLock)
            {
                CodeHelper.trycatch(() => _loadProxy?.Close());
                _loadProxy = null;
            }
            Ts.TraceInformation("Load proxy closed");
            // Called outside the lock; the window's handler closes the service host and drops this
            // manager.
            _serviceNotify.OnServiceStopped();
        }
        /// <summary>
        /// Runs the code once. On any failure it replaces the proxy and runs the code a second
        /// time. A second failure goes to the caller, whose catch drops the proxy. Calls still run
        /// at the same time; only the replacement is locked, and a proxy that another call has
        /// already replaced is left as it is.
        /// </summary>
        private void TryCallingProxy(Action code)
        {
            // Captured before the call so that after a failure it can tell whether another call
            // has already replaced the proxy.
            var proxy = _loadProxy;
            try
            {
                code();
            }
            catch(Exception ex)
            {
                Ts.TraceException(ex);
                lock (_proxyLock)
                {
                    // Example: two calls fail on proxy A; the first closes A and creates B, the
                    // second finds B instead of A and keeps it.
                    if (_loadProxy == proxy || _loadProxy == null)
                    {
                        try
                        {
                            _loadProxy?.Close();
                        }
                        catch { }
                        _loadProxy = CreateLoadProxy();
                    }
                }
                // The lambda reads _loadProxy again, so the retry uses the current proxy; an
                // exception here goes to the caller's catch.
                code();
            }
        }

        LoaderInfo IPcmoverLoaderBase.GetLoaderInfo(LoaderInfoFlags flags)
        {
            LoaderInfo info;

            try
            {
                // If the remote call yields null, the next line throws and the catch returns null.
                info = null;
                TryCallingProxy(() => info = _loadProxy.GetLoaderInfo(flags & ~LoaderInfoFlags.EnvironmentVariables /* User environment variables are passed to us by the proxy, in the server environment*/));

                // Reports all the flags asked for, including EnvironmentVariables, which was
                // removed from the remote request and is filled locally below.
                info.ValidProperties = flags;
                info.IsService = false;
                if (flags.HasFlag(LoaderInfoFlags.EnvironmentVariables))
                {
                    /* User environment variables are passed to us by the proxy. But here we want the machine environment acoording to the server */
                    info.EnvironmentVariables = Environment.GetEnvironmentVariables();
                }
                Ts.TraceVerbose($"Returning loader info for {flags}");
                return info;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }

        LoadResult IPcmoverLoaderBase.Load(System.Collections.IDictionary environment)
        {
            LoadResult result;

            try
            {
                // The starting value is needed for definite assignment, since the result is only
                // set inside the lambda.
                result = LoadResult.UnknownError;
                if(environment == null)
                {
                    // With no environment given, this process's own variables are sent.
                    environment = Environment.GetEnvironmentVariables();
                }
                TryCallingProxy(() => result = _loadProxy.Load(environment));

                Ts.TraceCaller(result.ToString());
                return result;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return LoadResult.Error;
            }
        }

        LoadResult IPcmoverLoaderBase.Unload()
        {
            LoadResult result;

            try
            {
                result = LoadResult.UnknownError;
                TryCallingProxy(() => result = _loadProxy.Unload());

                Ts.TraceCaller(result.ToString());

                return result;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return LoadResult.Error;
            }
        }

        bool IPcmoverLoaderBase.UninstallLoader()
        {
            bool result;

            try
            {
                result = false;
                TryCallingProxy(() => result = _loadProxy.UninstallLoader());

                Ts.TraceCaller(result ? "Succeeded" : "Failed");

                // Only a successful uninstall notifies the window, which then stops the loader and
                // shuts the application down.
                if (result)
                {
                    _serviceNotify.OnLoaderUninstalled();
                }
                return result;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return false;
            }
        }
    }
}
