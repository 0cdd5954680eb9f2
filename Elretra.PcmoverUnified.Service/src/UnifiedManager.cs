/*
 * Acts as a single WCF front door that forwards loader, download and PCmover calls to local
 * services it learns about through endpoint discovery. OnEndpointFound and OnEndpointLost keep
 * only net.pipe or net.tcp endpoints on this machine and store them through the endpoint
 * properties. Each endpoint setter drops the cached client and reports changed contract flags to
 * unified callback subscribers. Clients are built lazily in property getters, rebuilt whenever
 * they are not Opened, and all endpoint and client changes go through _connectionChangeLock.
 * Control calls are checked against a local controller manager before they are forwarded.
 * BecomeController claims the role locally first, then upstream, and undoes the local claim if the
 * upstream service refuses.
 */
using Elretra.Discovery.Infrastructure;
using Elretra.Download.Contracts;
using Elretra.Download.Proxies;
using Elretra.PcmoverLoad.Contracts;
using Elretra.PcmoverLoad.Proxies;
using Elretra.PcmoverLoader.Infrastructure;
using Elretra.Pcmover.Contracts;
using Elretra.Pcmover.Proxies;
using Elretra.PcmoverService.Infrastructure;
using Elretra.PcmoverUnified.Contracts;
using Elretra.Service.Contracts;
using Elretra.Service.Infrastructure;
using Elretra.Tools.Helpers;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Security.Principal;
using System.ServiceModel;
using System.ServiceModel.Discovery;

namespace Elretra.PcmoverUnified.Service
{
	/// <summary>
	///     Unified contracts for working with PCmover.
	/// </summary>
	[ServiceBehavior(Namespace = UnifiedManager.UnifiedcontractsNamespace,
		InstanceContextMode = InstanceContextMode.Single,
		ConcurrencyMode = ConcurrencyMode.Multiple,
		IncludeExceptionDetailInFaults = true)]
	public class UnifiedManager : AnnouncementCustomer, ITopUnified, IPcmoverLoaderBase, IDownloadQuery,
		IDownloadMonitor, IDownloadControl, IPcmoverControl, IPcmoverMonitor, IPcmoverQuery, IPcmoverUnified
	{
		/// <summary>
		/// Used as the WCF namespace in the ServiceBehavior attribute and written to the trace in
		/// OnStart.
		/// </summary>
		private const string UnifiedcontractsNamespace = "http://elretra.com/services/unifiedcontracts/v2.0041";

		/// <summary>
		/// Current Download Control endpoint. Change it only through DownloadEndpoint, whose setter
		/// also resets the client and notifies subscribers.
		/// </summary>
		private UnifiedEndpointAddress _downloadEndpoint;

		/// <summary>
		/// Cached Download Control proxy. It is stored only after Open succeeds and is discarded by
		/// the getter once its state is no longer Opened.
		/// </summary>
		private DownloadControlClient _downloadClient;

		/// <summary>
		/// Contract flags most recently sent to unified callbacks. It starts at 0, so no
		/// notification goes out until at least one endpoint is known.
		/// </summary>
		private AvailablePcmoverContracts _prevContracts;

		/// <summary>
		/// Current Loader Service endpoint. It is used only when no UI loader endpoint is known.
		/// </summary>
		private UnifiedEndpointAddress _loaderServiceEndpoint;

		/// <summary>
		/// Holds the pipe and TCP addresses of the UI loader. LoaderClient tries the pipe address
		/// first and the TCP address second.
		/// </summary>
		private PipeAndTcpEndpoint _loaderUiDoubleEndpoint = new PipeAndTcpEndpoint();

		/// <summary>
		/// True when the cached loader client was built from the loader service endpoint, false
		/// when it came from the UI loader. It decides which endpoint changes discard the cached
		/// client.
		/// </summary>
		private bool _isClientUsingService;

		/// <summary>
		/// Typed as the interface because it may hold either a service-loader proxy or a UI-loader
		/// proxy.
		/// </summary>
		private IPcmoverLoaderBase _loaderClient;

		/// <summary>
		/// Current PCmover Control endpoint. It is replaced only through PcmoverEndpoint.
		/// </summary>
		private UnifiedEndpointAddress _pcmoverEndpoint;

		/// <summary>
		/// Cached PCmover Control proxy. It follows the same lifetime rules as _downloadClient.
		/// </summary>
		private PcmoverControlClient _pcmoverClient;

		/// <summary>
		/// Host created by CreateServiceHost. It wraps this same instance.
		/// </summary>
		private UnifiedServiceHost _serviceHost;

		/// <summary>
		/// Guards every endpoint and client field. C# locks are reentrant, so setters that hold it
		/// can call other locked members, such as the client setters and AvailableContracts, on the
		/// same thread.
		/// </summary>
		private readonly object _connectionChangeLock = new object();

		#region Download related

		/// <summary>
		///     Download Service download Control endpoint.
		/// </summary>
		private UnifiedEndpointAddress DownloadEndpoint
		{
			// Reads without the lock. Callers that need a consistent view take
			// _connectionChangeLock themselves.
			get => _downloadEndpoint;
			set
			{
				lock (_connectionChangeLock)
				{
					// Addresses are compared, so assigning an equal address, or null over null,
					// does nothing and sends no notification.
					if (_downloadEndpoint?.Address != value?.Address)
					{
						var oldEndpoint = _downloadEndpoint;

						_downloadEndpoint = value;

						// Running the DownloadClient setter closes the old proxy, so the next
						// getter call connects to the new address. When the new value is null, the
						// next getter call faults.
						DownloadClient = null;

						if (value == null)
							Ts.TraceCaller($"Removing {oldEndpoint}");
						else
							Ts.TraceCaller(value.ToString());

						// Called while the lock is still held, so the recalculated flags match the
						// endpoint just stored.
						OnAvailableContractsChanged();
					}
				}
			}
		}

		/// <summary>
		/// Duplex callback object for the current Download Control proxy. It is created with the
		/// proxy and set to null whenever the proxy is replaced or cleared.
		/// </summary>
		private DownloadControlCallback DownloadControlCallback { get; set; }

		/// <summary>
		///     Download Control contract client.
		/// </summary>
		private DownloadControlClient DownloadClient
		{
			get
			{
				// The cached proxy is read without the lock. A connection is created under the
				// lock only when no usable proxy exists.
				var localClient = _downloadClient;

				if (localClient != null)
				{
					var commObj = localClient as ICommunicationObject;

					// Any state other than Opened, such as Faulted or Closed, counts as unusable.
					// Running the setter with null closes or aborts that proxy before a new one is
					// built.
					if (commObj.State != CommunicationState.Opened)
					{
						DownloadClient = null;
						localClient = null;
					}
				}

				if (localClient == null)
				{
					EndpointAddress endpointAddress = null;

					try
					{
						lock (_connectionChangeLock)
						{
							// If no Download endpoint is known, this throws inside the try. The
							// catch then reports the fault with an empty address.
							endpointAddress = _downloadEndpoint.Address;

							Ts.TraceVerbose($"Creating Download Control connection at {endpointAddress}");

							var endpoint = new DownloadControlEndpoint
							{
								Uri = endpointAddress.Uri
							};

							// The callback object goes into the InstanceContext so that duplex
							// calls from the download service reach this manager.
							DownloadControlCallback = new DownloadControlCallback(this);

							var context = new InstanceContext(DownloadControlCallback);

							localClient = new DownloadControlClient(context, endpoint.Binding, endpoint.EndpointAddress);

							// Delegation lets the download service impersonate the caller,
							// including when it accesses other machines.
							localClient.ClientCredentials.Windows.AllowedImpersonationLevel =
								TokenImpersonationLevel.Delegation;

							localClient.Open();

							// The proxy is cached only after Open succeeds, so a failed connection
							// leaves no half-open client behind.
							_downloadClient = localClient;
						}
					}
					catch (Exception e)
					{
						// The failure is traced, the cached state is cleared, and the exception is
						// rethrown as a typed fault that a WCF caller can receive. The message
						// includes the exception type, the address and the original message.
						Ts.TraceException(e);

						_downloadClient = null;
						DownloadControlCallback = null;

						var logMsg =
							$"{e.GetType()} trying to connect to Download Control at {endpointAddress}: {e.Message}";

						//log first, then fault
						throw new FaultException<InvalidOperationException>(new InvalidOperationException(logMsg), logMsg);
					}
				}

				return localClient;
			}
			// Closes the previous proxy only when a different value replaces it. The callback
			// reference is cleared on every assignment, including when the same value is assigned
			// again.
			set
			{
				lock (_connectionChangeLock)
				{
					var oldClient = _downloadClient;

					if (value != oldClient && oldClient != null) CloseClient(oldClient);

					_downloadClient = value;

					DownloadControlCallback = null;
				}
			}
		}

		#endregion

		#region Contracts management

		/// <summary>
		///     Get contracts available
		/// </summary>
		/// <remarks>Unified Service supports different sets on contracts from local process (UI) and services</remarks>
		/// <returns></returns>
		private AvailablePcmoverContracts AvailableContracts
		{
			get
			{
				// Recalculated on each read from whichever endpoints are currently non-null. For
				// example, with a loader service endpoint and a PCmover endpoint but no UI or
				// Download endpoint, the result is PcmoverLoader | PcmoverControl.
				AvailablePcmoverContracts contracts = 0;

				lock (_connectionChangeLock)
				{
					if (LoaderServiceEndpoint != null) contracts |= AvailablePcmoverContracts.PcmoverLoader;

					// The UI loader counts as available when the double endpoint reports a current
					// Endpoint, whether it is reached by pipe or TCP.
					if (_loaderUiDoubleEndpoint.Endpoint != null) contracts |= AvailablePcmoverContracts.PcmoverLoaderUi;

					if (PcmoverEndpoint != null) contracts |= AvailablePcmoverContracts.PcmoverControl;

					if (DownloadEndpoint != null) contracts |= AvailablePcmoverContracts.DownloadControl;
				}

				return contracts;
			}
		}


		/// <summary>
		///     Notify callbacks if available contracts changed since we last notified them.
		/// </summary>
		private void OnAvailableContractsChanged()
		{
			// Endpoint setters call this from inside the lock. Replacing one pipe address with
			// another for the same contract leaves the flags unchanged, so no callback is sent in
			// that case.
			var availableContracts = AvailableContracts;

			if (availableContracts != _prevContracts)
			{
				// Recorded before the callbacks are called, so the next call compares against the
				// flags that were just announced.
				_prevContracts = availableContracts;

				Ts.TraceInformation(availableContracts.ToString());

				// Each registered unified callback receives the new flag set.
				UnifiedMcm.Call(cb => cb.AvailableContractsChanged(availableContracts));
			}
		}

		/// <summary>
		///     The callback manager for unified callback requests
		/// </summary>
		private MonitorCallbackManager<IPcmoverUnifiedCallback> UnifiedMcm { get; }

		/// <summary>
		///     ITopUnified --- Call this to coordinate callback configuration for our unified contract callbacks. Each sent callback
		///     is called on a thread from the thread pool.
		/// </summary>
		/// <remarks>By default, callbacks will be called for all callback events</remarks>
		void ITopUnified.ConfigureMonitorCallbacksUnified(CallbackState monitorCallbackState)
		{
			// Must run inside a WCF operation, because it reads the current session id and duplex
			// callback channel from OperationContext.Current.
			UnifiedMcm.Configure(monitorCallbackState, OperationContext.Current.SessionId,
				OperationContext.Current.GetCallbackChannel<IPcmoverUnifiedCallback>());
		}

		/// <summary>
		///     ITopUnified --- Called when a client requests what contracts are available
		/// </summary>
		/// <returns>Flags indicating which PCmover contracts are available</returns>
		AvailablePcmoverContracts ITopUnified.GetAvailableContracts()
		{
			// Returns freshly calculated flags rather than _prevContracts.
			return AvailableContracts;
		}

		#endregion

		#region Loader related

		/// <summary>
		///     Loader Service endpoint.
		/// </summary>
		private UnifiedEndpointAddress LoaderServiceEndpoint
		{
			// Reads without the lock, like DownloadEndpoint.
			get => _loaderServiceEndpoint;
			set
			{
				lock (_connectionChangeLock)
				{
					// Addresses are compared, so repeated announcements of the same address cause
					// no reset.
					if (_loaderServiceEndpoint?.Address != value?.Address)
					{
						var oldEndpoint = _loaderServiceEndpoint;

						_loaderServiceEndpoint = value;

						// The cached loader client is dropped only when it came from the service.
						// A UI-loader client stays in use whatever happens to the service
						// endpoint.
						if (_isClientUsingService) LoaderClient = null;

						if (value == null)
							Ts.TraceCaller($"Removing {oldEndpoint}");
						else
							Ts.TraceCaller(value.ToString());

						// Notifies subscribers only if this change alters the set of flags.
						OnAvailableContractsChanged();
					}
				}
			}
		}

		/// <summary>
		///     Set the UI loader endpoint address.
		/// </summary>
		/// <param name="endpointAddress"></param>
		private void SetLoaderUiEndpoint(EndpointAddress endpointAddress)
		{
			lock (_connectionChangeLock)
			{
				// Only a true result from SetEndpoint leads to a client reset, a trace and a
				// notification.
				if (_loaderUiDoubleEndpoint.SetEndpoint(endpointAddress))
				{
					// Drops only a UI-loader client. A service-loader client is replaced by the
					// LoaderClient getter instead, which switches to the UI loader as soon as the
					// UI endpoint appears.
					if (!_isClientUsingService) LoaderClient = null;

					Ts.TraceCaller(endpointAddress.ToString());

					OnAvailableContractsChanged();
				}
			}
		}

		/// <summary>
		///     Remove the UI loader endpoint address.
		/// </summary>
		/// <param name="endpointAddress"></param>
		private void RemoveLoaderUiEndpoint(EndpointAddress endpointAddress)
		{
			lock (_connectionChangeLock)
			{
				// Only a true result from RemoveEndpoint leads to a reset and a notification.
				if (_loaderUiDoubleEndpoint.RemoveEndpoint(endpointAddress))
				{
					// A service-loader client is left alone, because losing a UI endpoint does not
					// affect it.
					if (!_isClientUsingService) LoaderClient = null;

					Ts.TraceCaller($"Removing {endpointAddress}");

					OnAvailableContractsChanged();
				}
			}
		}

		/// <summary>
		///     Loader Service Contract client.
		/// </summary>
		private IPcmoverLoaderBase LoaderClient
		{
			get
			{
				// Unlike the Download and PCmover getters, this whole getter runs under the lock,
				// including the connection attempts.
				lock (_connectionChangeLock)
				{
					var localClient = _loaderClient;

					if (localClient != null)
					{
						var commObj = localClient as ICommunicationObject;

						// The interface-typed client is checked with as. A value that is not a
						// communication object is kept as is.
						if (commObj != null)
							if (commObj.State != CommunicationState.Opened)
							{
								Ts.TraceInformation($"While retrieving LoaderClient, the old client was {commObj.State}");
								_loaderClient = null;
								localClient = null;
							}
					}

					// The UI loader is preferred. For example, if the service loader is in use and
					// the UI loader then announces itself, the service client is closed here and a
					// UI client is opened below.
					if (localClient != null && _isClientUsingService && _loaderUiDoubleEndpoint.Endpoint != null)
					{
						Ts.TraceInformation("Switch from Service loader to Ui loader");

						CloseClient(localClient);
						_loaderClient = null;
						localClient = null;
					}

					if (localClient == null)
					{
						EndpointAddress endpointAddress = null;

						try
						{
							// The UI loader wins whenever it has an endpoint. The service endpoint
							// is only the fallback.
							if (_loaderUiDoubleEndpoint.Endpoint != null)
							{
								try
								{
									// OpenLoaderUi returns null for a null pipe address, so a UI
									// loader known only by TCP goes straight to the TCP attempt.
									localClient = OpenLoaderUi(_loaderUiDoubleEndpoint.PipeEndpoint);
								}
								catch (Exception e)
								{
									//return null if we don't have a backup
									if (_loaderUiDoubleEndpoint.TcpEndpoint == null) throw;

									//ignore error, go check TCP port (or if this is first time, try TCP port)
									Ts.TraceException(e);
								}

								// Reached when the pipe address was null or the pipe attempt
								// failed with a TCP address available. If the TCP attempt throws,
								// the outer catch turns it into a fault.
								if (localClient == null)
									//try other end point
									localClient = OpenLoaderUi(_loaderUiDoubleEndpoint.TcpEndpoint);
	
								if (localClient != null)
								{
									// The UI-loader flag is set only after a UI client actually
									// opened.
									_isClientUsingService = false;

									Ts.TraceInformation("UI Loader in use");
								}
							}
							else if (_loaderServiceEndpoint != null)
							{
								// Recorded so that a failure to connect to the service shows the
								// address in the fault message. In the UI branch the address stays
								// null.
								endpointAddress = _loaderServiceEndpoint.Address;

								Ts.TraceVerbose($"Creating loader connection at {endpointAddress}");

								var endpoint = new PcmoverLoaderServiceEndpoint
								{
									Uri = endpointAddress.Uri
								};

								// The service loader is reached through a proxy typed for the
								// service loader contract, using the binding of the service
								// endpoint.
								var client = new PcmoverLoaderClient<IPcmoverLoaderService>(endpoint.Binding, endpoint.EndpointAddress);

								client.ClientCredentials.Windows.AllowedImpersonationLevel = TokenImpersonationLevel.Delegation;

								client.Open();

								// Stored only after Open succeeds.
								localClient = client;

								_isClientUsingService = true;

								Ts.TraceInformation("Service Loader in use");
							}

							// Caches whatever was opened. This is still null when neither endpoint
							// is known, and the check below handles that case.
							_loaderClient = localClient;
						}
						catch (Exception e)
						{
							// Any connection failure clears the cache and is rethrown as a typed
							// fault. The message includes the exception type, the address and the
							// original message.
							Ts.TraceException(e);

							_loaderClient = null;

							var logMsg =
								$"{e.GetType()} trying to connect to Loader at {endpointAddress}: {e.Message}";

							//log first, then fault
							throw new FaultException<InvalidOperationException>(new InvalidOperationException(logMsg),
								logMsg);
						}

						// No UI and no service endpoint, so this returns a fault instead of a null
						// client.
						if (localClient == null)
						{
							var message = "LoaderClient requested with no loader available";

							Ts.TraceError(message);

							throw new FaultException<InvalidOperationException>(new InvalidOperationException(message), message);
						}
					}

					return localClient;
				}
			}
			// Closes the previous client only when a different value replaces it. It does not
			// change _isClientUsingService.
			set
			{
				lock (_connectionChangeLock)
				{
					var oldClient = _loaderClient;

					if (value != oldClient && oldClient != null)
					{
						Ts.TraceInformation("Closing old loader client because we are setting a new value");
						CloseClient(oldClient);
					}

					_loaderClient = value;
				}
			}
		}

		/// <summary>
		/// Opens a proxy for the UI loader contract at the given address. A null address returns
		/// null so that the caller can try the other transport. Exceptions from Open reach the
		/// caller.
		/// </summary>
		private IPcmoverLoaderBase OpenLoaderUi(EndpointAddress endpointAddress)
		{
			if (endpointAddress == null) return null;

			Ts.TraceVerbose($"Creating loader connection at {endpointAddress}");

			var endpoint = new PcmoverLoaderUiEndpoint
			{
				Uri = endpointAddress.Uri
			};

			var client = new PcmoverLoaderClient<IPcmoverLoaderUi>(endpoint.Binding, endpoint.EndpointAddress);

			// Uses the same Delegation impersonation level as the other proxies.
			client.ClientCredentials.Windows.AllowedImpersonationLevel = TokenImpersonationLevel.Delegation;

			client.Open();

			return client;
		}

		/// <summary>
		///     Get current loader information, such as server and version info
		/// </summary>
		/// <param name="flags">Flags indicating what pieces of info are desired</param>
		/// <returns>Object describing loader information</returns>
		LoaderInfo IPcmoverLoaderBase.GetLoaderInfo(LoaderInfoFlags flags)
		{
			// Loader calls are not checked for a controller. Each call goes through the
			// LoaderClient getter, which may switch or reopen the connection or raise a fault
			// before anything is forwarded.
			return LoaderClient.GetLoaderInfo(flags);
		}

		/// <summary>
		///     Loads PCmover based on current environment and returns the result of loading the application into memory.
		/// </summary>
		/// <param name="environment">Client Process Environment</param>
		/// <returns>LoadResult indicating the result of loaded executable</returns>
		LoadResult IPcmoverLoaderBase.Load(IDictionary environment)
		{
			// The caller's environment dictionary is forwarded unchanged to whichever loader is
			// current.
			return LoaderClient.Load(environment);
		}

		/// <summary>
		///     Remove the PCmover Loader from being used (fix for DLMgr.exe bug)
		/// </summary>
		/// <returns>true if succeeded</returns>
		bool IPcmoverLoaderBase.UninstallLoader()
		{
			// Forwarded to the loader chosen by LoaderClient, which is the UI loader when one is
			// known.
			return LoaderClient.UninstallLoader();

		}

		/// <summary>
		///     Unloads the currently loaded executable and returns the result of unloading the application from memory.
		/// </summary>
		/// <returns>LoadResult indicating the result of unloaded executable</returns>
		LoadResult IPcmoverLoaderBase.Unload()
		{
			// Forwarded like Load. If the loader client has to be rebuilt, this call goes to the
			// newly opened loader.
			return LoaderClient.Unload();
		}

		#endregion

		#region Download related

		/// <summary>
		/// Every read of this and the other download views runs the DownloadClient getter, which
		/// can open a connection or raise a fault.
		/// </summary>
		private IDownloadQuery DownloadQuery => DownloadClient;

		/// <summary>
		///     Get information about running the current package (download, install, or failed)
		/// </summary>
		DownloadStatusInfo IDownloadQuery.GetDownloadStatus()
		{
			// The callback check runs first so that a controller whose callback is no longer valid
			// is released upstream. Its result is ignored, and the status is fetched either way.
			ValidateDownloadControlCallback();

			return DownloadQuery.GetDownloadStatus();
		}

		Version IDownloadQuery.GetDownloadVersion()
		{
			// No controller or callback check is made for this query.
			return DownloadQuery.GetDownloadVersion();
		}

		private IDownloadMonitor DownloadMonitor => DownloadClient;

		/// <summary>
		///     The callback manager for DownloadMonitor API
		/// </summary>
		public UnifiedMonitorCallbackManager DownloadMcm { get; private set; }

		/// <summary>
		///     Called when a client wants to configure Download monitor callbacks
		/// </summary>
		/// <param name="monitorCallbackState">The callbacks desired</param>
		void IDownloadMonitor.ConfigureMonitorCallbacks(CallbackState monitorCallbackState)
		{
			// The caller's wishes are registered with the local manager first. Then the manager's
			// RequiredState, rather than the caller's own state, is sent to the download service.
			DownloadMcm.Configure(monitorCallbackState, OperationContext.Current.SessionId,
				OperationContext.Current.GetCallbackChannel<IPcmoverUnifiedCallback>());

			DownloadMonitor.ConfigureMonitorCallbacks(DownloadMcm.RequiredState);
		}

		private IDownloadControl DownloadServiceController => DownloadClient;

		/// <summary>
		///     The callback manager for Download Controller API
		/// </summary>
		public UnifiedControlCallbackManager DownloadCcm { get; private set; }

		/// <summary>
		///     Verify that someone has set the control callback, or raise fault exception. Pass property name to get nicer message
		///     about what is failing
		/// </summary>
		private void VerifyDownloadControl([CallerMemberName] string caller = "")
		{
			// CallerMemberName supplies the calling member's name, so a rejected call is reported
			// under that name.
			DownloadCcm.VerifyControl(caller);
		}

		/// <summary>
		///     DownloadControlCallback --- Called when a client wants to become the controller for Download because they are
		///     going to issue control requests
		/// </summary>
		/// <param name="controlCallbackState">Control callback configuration to use</param>
		/// <returns>True if we are now the controller, or false if controller was not available</returns>
		bool IDownloadControl.BecomeController(CallbackState controlCallbackState)
		{
			// Two-step claim. If another client already holds the local role, the download service
			// is never contacted.
			if (!DownloadCcm.BecomeController(controlCallbackState))
			{
				Ts.TraceInformation("Could not become Download controller");

				return false;
			}

			// The upstream service can still refuse even after the local claim succeeds.
			if (DownloadServiceController.BecomeController(controlCallbackState))
				return true;

			Ts.TraceInformation(
				"We could become Download controller locally, but Download did not allow it, for unknown reason");

			// The local claim is undone so that the local manager does not record this client as
			// controller when the download service refused.
			DownloadCcm.StopBeingController();

			return false;
		}

		/// <summary>
		///     DownloadControlCallback --- Called to change which callbacks this client wants to use
		/// </summary>
		/// <param name="controlCallbackState"></param>
		void IDownloadControl.ConfigureControlCallbacks(CallbackState controlCallbackState)
		{
			// The new state is applied locally and forwarded upstream without checking whether
			// this client is the controller.
			DownloadCcm.ConfigureControlCallbacks(controlCallbackState);

			DownloadServiceController.ConfigureControlCallbacks(controlCallbackState);
		}

		/// <summary>
		///     DownloadControlCallback --- Called when a client knows they are no longer controlling, due to normal shutdown or
		///     the callback faulted
		/// </summary>
		void IDownloadControl.StopBeingController()
		{
			// Only a client that the local manager considers the controller can release the
			// upstream role. For other clients the call does nothing.
			if (DownloadCcm.IsController)
			{
				DownloadCcm.StopBeingController();

				DownloadServiceController.StopBeingController();
			}
		}

		/// <summary>
		///     Verify our callback, and if it is the last one used then stop being controller
		/// </summary>
		/// <returns>False if we are no longer the controller</returns>
		/// <remarks>Caller already verified that we are the controller, timer is on thread pool thread</remarks>
		private bool ValidateDownloadControlCallback()
		{
			// When the local manager still accepts the control callback, nothing else happens and
			// the method returns true.
			if (DownloadCcm.ValidateControlCallback()) return true;

			Ts.TraceInformation(
				"DownloadControlCallback was disabled, so we will stop being controller");

			// The local manager rejected the callback, so the download service is told that this
			// manager is no longer controller.
			DownloadServiceController.StopBeingController();

			return false;
		}

		private IDownloadControl DownloadControl => DownloadClient;

		/// <summary>
		///     Tell download service to cancel a package
		/// </summary>
		/// <param name="Id">Package ID</param>
		void IDownloadControl.CancelPackage(string Id)
		{
			// The controller check runs before DownloadControl is read, so a non-controller is
			// rejected before any connection is opened.
			VerifyDownloadControl();

			DownloadControl.CancelPackage(Id);
		}

		/// <summary>
		///     Get download package list
		/// </summary>
		/// <returns>list of packages to be downloaded</returns>
		ObservableCollection<DownloadPackage> IDownloadControl.GetDownloadPackages()
		{
			// The package list comes from the download service as it is. Only the controller may
			// read it through this route.
			VerifyDownloadControl();

			return DownloadControl.GetDownloadPackages();
		}

		/// <summary>
		///     Tell Download Service that it is time to reboot so a package can run
		/// </summary>
		void IDownloadControl.PerformPendingReboot()
		{
			// Controller only. The reboot request is passed on without any local handling.
			VerifyDownloadControl();

			DownloadControl.PerformPendingReboot();
		}

		/// <summary>
		///     Tell Download Service to do some processing, we may not be done, but we are through with our current loop
		/// </summary>
		void IDownloadControl.ProcessAll()
		{
			// Controller only. The request is forwarded as it is.
			VerifyDownloadControl();

			DownloadControl.ProcessAll();
		}

		/// <summary>
		///     Tell download service about a new data file which should be used to process all future updates
		/// </summary>
		/// <param name="DataFile">Data file full path and name</param>
		void IDownloadControl.SetDataFile(string DataFile)
		{
			// Controller only. The path is forwarded without any check here.
			VerifyDownloadControl();

			DownloadControl.SetDataFile(DataFile);
		}

		/// <summary>
		///     Add or remove a registry key which should be added to the Local_Machine/Software/Microsoft/Windows/Currentversion/RunOnce before interupting a package
		/// </summary>
		/// <param name="ValueName">value name to update</param>
		/// <param name="Value">new value</param>
		/// <param name="Remove">set to true to remove a value.</param>
		void IDownloadControl.UpdateRunKey(string ValueName, string Value, bool Remove)
		{
			// Controller only. All three arguments, including the Remove flag, go to the download
			// service unchanged.
			VerifyDownloadControl();

			DownloadControl.UpdateRunKey(ValueName, Value, Remove);
		}

		#endregion

		#region Pcmover Control Contract

		/// <summary>
		/// Every read runs the PcmoverClient getter, so each forwarded call may reconnect or fault
		/// first.
		/// </summary>
		private IPcmoverControl PcmoverControl => PcmoverClient;

		//
		// Calls from IPcmoverControl to Proxy
		//

		bool IPcmoverControl.ApplyDataUpdate()
		{
			// Every control call follows this pattern: VerifyPcmoverControl raises a fault for a
			// client that is not the controller, and only then is the proxy obtained and the call
			// forwarded.
			VerifyPcmoverControl();

			return PcmoverControl.ApplyDataUpdate();
		}

		AppUpdateData IPcmoverControl.CheckForUpdate()
		{
			VerifyPcmoverControl();

			return PcmoverControl.CheckForUpdate();
		}

		RebootPendingReasons IPcmoverControl.CheckRebootPending()
		{
			VerifyPcmoverControl();

			return PcmoverControl.CheckRebootPending();
		}

		void IPcmoverControl.ClearAllProperties()
		{
			VerifyPcmoverControl();

			PcmoverControl.ClearAllProperties();
		}

		bool IPcmoverControl.ConfigureAppInventoryActivity(int appInventoryActivityHandle, AppInventoryAmount amount)
		{
			VerifyPcmoverControl();

			return PcmoverControl.ConfigureAppInventoryActivity(appInventoryActivityHandle, amount);
		}

		ActivityInfo IPcmoverControl.CreateAppInventoryActivity(int machineHandle, AppInventoryAmount amount)
		{
			VerifyPcmoverControl();

			return PcmoverControl.CreateAppInventoryActivity(machineHandle, amount);
		}

		ActivityInfo IPcmoverControl.CreateBuildChangeListsActivity(int fillTaskHandle)
		{
			VerifyPcmoverControl();

			return PcmoverControl.CreateBuildChangeListsActivity(fillTaskHandle);
		}

		uint IPcmoverControl.CreateCertificate(string serialNumber, string email, string caServer)
		{
			VerifyPcmoverControl();

			return PcmoverControl.CreateCertificate(serialNumber, email, caServer);
		}

		public string GetDefaultCertificateName()
		{
			// Implemented as a public method without VerifyPcmoverControl, so it is forwarded
			// whether or not the caller is the controller.
			return PcmoverControl.GetDefaultCertificateName();
		}

		ActivityInfo IPcmoverControl.CreateDiscoveryActivity(IEnumerable<int> transferMethodHandles, int timeout,
			string discoveryId)
		{
			VerifyPcmoverControl();

			return PcmoverControl.CreateDiscoveryActivity(transferMethodHandles, timeout, discoveryId);
		}

		public bool AddRemoteMachine(ConnectableMachine machine, string discoveryId, bool bSecure)
		{
			// Also public and without the controller check. All three arguments are forwarded
			// unchanged.
			return PcmoverControl.AddRemoteMachine(machine, discoveryId, bSecure);
		}

		ActivityInfo IPcmoverControl.CreateExpandSnapshotActivity(ExpandSnapshotActivityParameters esaParameters)
		{
			VerifyPcmoverControl();

			return PcmoverControl.CreateExpandSnapshotActivity(esaParameters);
		}

		int IPcmoverControl.CreateFillTask(int oldMachineHandle, int newMachineHandle, int transferMethodHandle,
			string selectionRoots)
		{
			VerifyPcmoverControl();

			return PcmoverControl.CreateFillTask(oldMachineHandle, newMachineHandle, transferMethodHandle, selectionRoots);
		}

		ActivityInfo IPcmoverControl.CreateGenerateReportsActivity(int taskHandle, IEnumerable<ReportData> reports)
		{
			VerifyPcmoverControl();

			return PcmoverControl.CreateGenerateReportsActivity(taskHandle, reports);
		}

		ActivityInfo IPcmoverControl.CreateGetSnapshotActivity(int transferMethodHandle)
		{
			VerifyPcmoverControl();

			return PcmoverControl.CreateGetSnapshotActivity(transferMethodHandle);
		}

		ActivityInfo IPcmoverControl.CreateListenActivity(IEnumerable<int> transferMethodHandles, string discoveryId)
		{
			VerifyPcmoverControl();

			return PcmoverControl.CreateListenActivity(transferMethodHandles, discoveryId);
		}

		public bool SetDirection(ConnectableMachine remoteMachine)
		{
			// Forwarded without VerifyPcmoverControl, like AddRemoteMachine.
			return PcmoverControl.SetDirection(remoteMachine);
		}

		ActivityInfo IPcmoverControl.CreateLoadMovingJournalActivity(int transferMethodHandle)
		{
			VerifyPcmoverControl();

			return PcmoverControl.CreateLoadMovingJournalActivity(transferMethodHandle);
		}

		ActivityInfo IPcmoverControl.CreateSaveMovingVanActivity(int fileTransferMethodHandle, int fillTaskHandle)
		{
			VerifyPcmoverControl();

			return PcmoverControl.CreateSaveMovingVanActivity(fileTransferMethodHandle, fillTaskHandle);
		}

		ActivityInfo IPcmoverControl.CreateSaveSnapshotActivity(int fileTransferMethodHandle, int machineHandle)
		{
			VerifyPcmoverControl();

			return PcmoverControl.CreateSaveSnapshotActivity(fileTransferMethodHandle, machineHandle);
		}

		ActivityInfo IPcmoverControl.CreateTransferActivity(TransferActivityParameters transferActivityParameters)
		{
			VerifyPcmoverControl();

			return PcmoverControl.CreateTransferActivity(transferActivityParameters);
		}

		int IPcmoverControl.CreateTransferMethod(TransferMethodEnum tm)
		{
			VerifyPcmoverControl();

			return PcmoverControl.CreateTransferMethod(tm);
		}

		ActivityInfo IPcmoverControl.CreateUndoActivity()
		{
			VerifyPcmoverControl();

			return PcmoverControl.CreateUndoActivity();
		}

		bool IPcmoverControl.DeleteActivity(int activityHandle)
		{
			VerifyPcmoverControl();

			return PcmoverControl.DeleteActivity(activityHandle);
		}

		bool IPcmoverControl.DeleteMachine(int machineHandle)
		{
			VerifyPcmoverControl();

			return PcmoverControl.DeleteMachine(machineHandle);
		}

		bool IPcmoverControl.DeleteTask(int taskHandle)
		{
			VerifyPcmoverControl();

			return PcmoverControl.DeleteTask(taskHandle);
		}

		bool IPcmoverControl.DeleteTransferMethod(int transferMethodHandle)
		{
			VerifyPcmoverControl();

			return PcmoverControl.DeleteTransferMethod(transferMethodHandle);
		}

		IDictionary<string, string> IPcmoverControl.GetAllControllerProperties()
		{
			VerifyPcmoverControl();

			return PcmoverControl.GetAllControllerProperties();
		}

		IEnumerable<ConnectableMachine> IPcmoverControl.GetConnectableMachines(int discoveryActivityHandle)
		{
			VerifyPcmoverControl();

			return PcmoverControl.GetConnectableMachines(discoveryActivityHandle);
		}

		ConnectionPolicyMethods IPcmoverControl.GetConnectionPolicyMethods()
		{
			VerifyPcmoverControl();

			return PcmoverControl.GetConnectionPolicyMethods();
		}

		string IPcmoverControl.GetControllerProperty(string key)
		{
			VerifyPcmoverControl();

			return PcmoverControl.GetControllerProperty(key);
		}

		IEnumerable<TransferMethodEnum> IPcmoverControl.GetDiscoveryTransferMethods()
		{
			VerifyPcmoverControl();

			return PcmoverControl.GetDiscoveryTransferMethods();
		}

		EngineLogData IPcmoverControl.GetEngineLogData()
		{
			VerifyPcmoverControl();

			return PcmoverControl.GetEngineLogData();
		}

		string IPcmoverControl.GetLastSerialNumber()
		{
			VerifyPcmoverControl();

			return PcmoverControl.GetLastSerialNumber();
		}

		SslInfo IPcmoverControl.GetLocalSslInfo()
		{
			VerifyPcmoverControl();

			return PcmoverControl.GetLocalSslInfo();
		}

		IEnumerable<NetworkInfo> IPcmoverControl.GetNetworkInfos()
		{
			VerifyPcmoverControl();

			return PcmoverControl.GetNetworkInfos();
		}

		string IPcmoverControl.GetPolicy(RequestedPage page)
		{
			VerifyPcmoverControl();

			return PcmoverControl.GetPolicy(page);
		}

		SecurityProductsData IPcmoverControl.GetSecurityProducts()
		{
			VerifyPcmoverControl();

			return PcmoverControl.GetSecurityProducts();
		}

		SerialNumberInfo IPcmoverControl.GetSerialNumberInfo(string serialNumber)
		{
			VerifyPcmoverControl();

			return PcmoverControl.GetSerialNumberInfo(serialNumber);
		}

		SslInfo IPcmoverControl.GetSslInfo(int networkTransferMethodHandle)
		{
			VerifyPcmoverControl();

			return PcmoverControl.GetSslInfo(networkTransferMethodHandle);
		}

		DateTime IPcmoverControl.GetUndoTime()
		{
			VerifyPcmoverControl();

			return PcmoverControl.GetUndoTime();
		}

		uint IPcmoverControl.GetValidNetworkAdapterCount()
		{
			VerifyPcmoverControl();

			return PcmoverControl.GetValidNetworkAdapterCount();
		}

		string IPcmoverControl.GetWindowsOld()
		{
			VerifyPcmoverControl();

			return PcmoverControl.GetWindowsOld();
		}

		/// <summary>
		/// Controller check first. The PCmover state returned by the service comes back unchanged.
		/// </summary>
		PcmoverState IPcmoverControl.InitPcmoverApp(InitPcmoverData data)
		{
			VerifyPcmoverControl();

			return PcmoverControl.InitPcmoverApp(data);
		}

		bool IPcmoverControl.LaunchStartupAutoRun()
		{
			VerifyPcmoverControl();

			return PcmoverControl.LaunchStartupAutoRun();
		}

		IEnumerable<CategoryDefinition> IPcmoverControl.MachineGetCategories(int machineHandle,
			CategoryParameters categoryParameters, RequestedPage page)
		{
			VerifyPcmoverControl();

			return PcmoverControl.MachineGetCategories(machineHandle, categoryParameters, page);
		}

		MachineDriveInfo IPcmoverControl.MachineGetDriveInfo(int machineHandle)
		{
			VerifyPcmoverControl();

			return PcmoverControl.MachineGetDriveInfo(machineHandle);
		}

		IEnumerable<DriveSpaceData> IPcmoverControl.MachineGetDriveSpace(int machineHandle)
		{
			VerifyPcmoverControl();

			return PcmoverControl.MachineGetDriveSpace(machineHandle);
		}

		IEnumerable<ApplicationData> IPcmoverControl.MachineGetApplications(int machineHandle,
			GetApplicationsParameters parameters, RequestedPage page)
		{
			VerifyPcmoverControl();

			return PcmoverControl.MachineGetApplications(machineHandle, parameters, page);
		}

		IEnumerable<ApplicationData> IPcmoverControl.MachineGetMicrosoftOfficeTrialApps(int machineHandle,
			GetApplicationsParameters parameters)
		{
			VerifyPcmoverControl();

			return PcmoverControl.MachineGetMicrosoftOfficeTrialApps(machineHandle, parameters);
		}

		bool IPcmoverControl.MarkUserDeferredComplete(string userName, string userSid)
		{
			VerifyPcmoverControl();

			return PcmoverControl.MarkUserDeferredComplete(userName, userSid);
		}

		bool IPcmoverControl.Reboot(uint delay)
		{
			VerifyPcmoverControl();

			return PcmoverControl.Reboot(delay);
		}

		bool IPcmoverControl.RefreshNetworkAdapters()
		{
			VerifyPcmoverControl();

			return PcmoverControl.RefreshNetworkAdapters();
		}

		/// <summary>
		/// The only explicit IPcmoverControl member here without VerifyPcmoverControl, so test
		/// requests are forwarded for any client.
		/// </summary>
		TestResultData IPcmoverControl.RunTest(TestParameterData p)
		{
			return PcmoverControl.RunTest(p);
		}

		void IPcmoverControl.SendCallbackReply(int replyHandle, int reply)
		{
			// Controller only. The reply handle and value are passed to PCmover unchanged.
			VerifyPcmoverControl();

			PcmoverControl.SendCallbackReply(replyHandle, reply);
		}

		void IPcmoverControl.SetControllerProperty(string key, string value)
		{
			VerifyPcmoverControl();

			PcmoverControl.SetControllerProperty(key, value);
		}

		void IPcmoverControl.SetEngineLogData(EngineLogData data)
		{
			VerifyPcmoverControl();

			PcmoverControl.SetEngineLogData(data);
		}

		bool IPcmoverControl.SetFileTransferMethodInfo(int fileTransferMethodHandle, FileTransferMethodInfo info)
		{
			VerifyPcmoverControl();

			return PcmoverControl.SetFileTransferMethodInfo(fileTransferMethodHandle, info);
		}

		bool IPcmoverControl.SetImageTransferMethodInfo(int imageTransferMethodHandle, ImageMapData imageMapData)
		{
			VerifyPcmoverControl();

			return PcmoverControl.SetImageTransferMethodInfo(imageTransferMethodHandle, imageMapData);
		}

		bool IPcmoverControl.SetNetworkTransferMethodInfo(int networkTransferMethodHandle,
			NetworkTransferMethodInfo info)
		{
			VerifyPcmoverControl();

			return PcmoverControl.SetNetworkTransferMethodInfo(networkTransferMethodHandle, info);
		}

		bool IPcmoverControl.SetPolicy(string p, int fullSize, bool firstPage, bool lastPage)
		{
			VerifyPcmoverControl();

			return PcmoverControl.SetPolicy(p, fullSize, firstPage, lastPage);
		}

		void IPcmoverControl.SetProductCulture(string language, string country)
		{
			VerifyPcmoverControl();

			PcmoverControl.SetProductCulture(language, country);
		}

		bool IPcmoverControl.SetProxyAuth(string proxy, string username, string Password)
		{
			VerifyPcmoverControl();

			return PcmoverControl.SetProxyAuth(proxy, username, Password);
		}

		void IPcmoverControl.SetPublicProperty(string key, string value)
		{
			VerifyPcmoverControl();

			PcmoverControl.SetPublicProperty(key, value);
		}

		bool IPcmoverControl.SetWinUpgradeTransferMethodInfo(int winUpgradeTransferMethodHandle,
			WinUpgradeTransferMethodInfo info)
		{
			VerifyPcmoverControl();

			return PcmoverControl.SetWinUpgradeTransferMethodInfo(winUpgradeTransferMethodHandle, info);
		}

		/// <summary>
		/// Controller only. terminateService is forwarded and no local state is changed here.
		/// </summary>
		PcmoverState IPcmoverControl.ShutdownPcmoverApp(bool terminateService)
		{
			VerifyPcmoverControl();

			return PcmoverControl.ShutdownPcmoverApp(terminateService);
		}

		ActivityInfo IPcmoverControl.StartActivity(int activityHandle)
		{
			VerifyPcmoverControl();

			return PcmoverControl.StartActivity(activityHandle);
		}

		ActivityInfo IPcmoverControl.StopActivity(int activityHandle)
		{
			VerifyPcmoverControl();

			return PcmoverControl.StopActivity(activityHandle);
		}

		bool IPcmoverControl.SuspendSleep(bool suspend)
		{
			VerifyPcmoverControl();

			return PcmoverControl.SuspendSleep(suspend);
		}

		CustomizationData IPcmoverControl.TaskChangeApplicationData(int taskHandle, ApplicationData data)
		{
			VerifyPcmoverControl();

			return PcmoverControl.TaskChangeApplicationData(taskHandle, data);
		}

		CustomizationData IPcmoverControl.TaskChangeContainerData(int taskHandle, ItemType type, string containerPath,
			string itemName, bool isContainer, bool? userSelected, string target, bool containerAllAppsOnly)
		{
			VerifyPcmoverControl();

			// All eight arguments, including the nullable userSelected, go to PCmover unchanged
			// after the controller check.
			return PcmoverControl.TaskChangeContainerData(taskHandle, type, containerPath, itemName, isContainer, userSelected, target, containerAllAppsOnly);
		}

		CustomizationData IPcmoverControl.TaskChangeDriveMapping(int taskHandle, DrivePair drivePair)
		{
			VerifyPcmoverControl();

			return PcmoverControl.TaskChangeDriveMapping(taskHandle, drivePair);
		}

		CustomizationData IPcmoverControl.TaskChangeItemFilter(int taskHandle, ItemType type, int index,
			ItemFilterData filter)
		{
			VerifyPcmoverControl();

			return PcmoverControl.TaskChangeItemFilter(taskHandle, type, index, filter);
		}

		CustomizationData IPcmoverControl.TaskChangeMigrationItems(int fillTaskHandle, MigrationItems items)
		{
			VerifyPcmoverControl();

			return PcmoverControl.TaskChangeMigrationItems(fillTaskHandle, items);
		}

		CustomizationData IPcmoverControl.TaskChangeMiscSetting(int fillTaskHandle, MiscSettingData setting)
		{
			VerifyPcmoverControl();

			return PcmoverControl.TaskChangeMiscSetting(fillTaskHandle, setting);
		}

		CustomizationData IPcmoverControl.TaskChangeUserMapping(int taskHandle, UserMapping userMapping)
		{
			VerifyPcmoverControl();

			return PcmoverControl.TaskChangeUserMapping(taskHandle, userMapping);
		}

		ApplicationData IPcmoverControl.TaskGetApplicationData(int taskHandle, ulong applicationId)
		{
			VerifyPcmoverControl();

			return PcmoverControl.TaskGetApplicationData(taskHandle, applicationId);
		}

		IEnumerable<ApplicationData> IPcmoverControl.TaskGetApplications(int taskHandle,
			GetApplicationsParameters parameters, RequestedPage page)
		{
			VerifyPcmoverControl();

			return PcmoverControl.TaskGetApplications(taskHandle, parameters, page);
		}

		AuthorizationInfo IPcmoverControl.TaskGetAuthorizationInfo(int taskHandle)
		{
			VerifyPcmoverControl();

			return PcmoverControl.TaskGetAuthorizationInfo(taskHandle);
		}

		IEnumerable<TransferrableCategoryDefinition> IPcmoverControl.TaskGetCategories(int taskHandle,
			CategoryParameters categoryParameters, RequestedPage page)
		{
			VerifyPcmoverControl();

			return PcmoverControl.TaskGetCategories(taskHandle, categoryParameters, page);
		}

		DriveData IPcmoverControl.TaskGetDriveData(int taskHandle)
		{
			VerifyPcmoverControl();

			return PcmoverControl.TaskGetDriveData(taskHandle);
		}

		IEnumerable<ItemFilterData> IPcmoverControl.TaskGetItemFilters(int taskHandle, ItemType type)
		{
			VerifyPcmoverControl();

			return PcmoverControl.TaskGetItemFilters(taskHandle, type);
		}

		MigrationItems? IPcmoverControl.TaskGetMigrationItems(int fillTaskHandle)
		{
			VerifyPcmoverControl();

			return PcmoverControl.TaskGetMigrationItems(fillTaskHandle);
		}

		MiscSettingsData IPcmoverControl.TaskGetMiscSettings(int fillTaskHandle)
		{
			VerifyPcmoverControl();

			return PcmoverControl.TaskGetMiscSettings(fillTaskHandle);
		}

		IEnumerable<string> IPcmoverControl.TaskGetRedistPackages(int unloadTaskHandle)
		{
			VerifyPcmoverControl();

			return PcmoverControl.TaskGetRedistPackages(unloadTaskHandle);
		}

		TaskStats IPcmoverControl.TaskGetStats(int taskHandle, bool includeDriveSpace)
		{
			VerifyPcmoverControl();

			return PcmoverControl.TaskGetStats(taskHandle, includeDriveSpace);
		}

		TransferContainerData IPcmoverControl.TaskGetTransferContainerData(int taskHandle, ItemType type,
			CategoryDefinition category, string path, CountDetail countDetail, RequestedPage page)
		{
			VerifyPcmoverControl();

			return PcmoverControl.TaskGetTransferContainerData(taskHandle, type, category, path, countDetail, page);
		}

		TransferrableContainerData IPcmoverControl.TaskGetTransferrableContainerData(int taskHandle, ItemType type,
			string path, bool withinBranch, CountDetail countDetail, bool includeTargets, bool allAppsOnly,
			RequestedPage page)
		{
			VerifyPcmoverControl();

			// A pure pass-through after the controller check. Paging and filtering are left to
			// PCmover.
			return PcmoverControl.TaskGetTransferrableContainerData(taskHandle, type, path, withinBranch, countDetail, includeTargets, allAppsOnly, page);
		}

		UserMappings IPcmoverControl.TaskGetUserMappings(int taskHandle, bool regularUsersOnly)
		{
			VerifyPcmoverControl();

			return PcmoverControl.TaskGetUserMappings(taskHandle, regularUsersOnly);
		}

		FinishTransferData IPcmoverControl.TaskPerformPostTransferActions(int taskHandle, bool dlmgrReboot)
		{
			VerifyPcmoverControl();

			return PcmoverControl.TaskPerformPostTransferActions(taskHandle, dlmgrReboot);
		}

		bool IPcmoverControl.TaskPrepareAuthorization(int taskHandle, AuthorizationRequestData authRequest)
		{
			VerifyPcmoverControl();

			return PcmoverControl.TaskPrepareAuthorization(taskHandle, authRequest);
		}

		CustomizationData IPcmoverControl.TaskRemoveRedirection(int taskHandle, ItemType type, string containerPath,
			string itemName, bool isContainer, bool containerAllAppsOnly)
		{
			VerifyPcmoverControl();

			return PcmoverControl.TaskRemoveRedirection(taskHandle, type, containerPath, itemName, isContainer, containerAllAppsOnly);
		}

		bool IPcmoverControl.TaskSendAlert(int taskHandle, TaskAlertData alertData)
		{
			VerifyPcmoverControl();

			return PcmoverControl.TaskSendAlert(taskHandle, alertData);
		}

		CustomizationData IPcmoverControl.TaskSetUserPassword(int taskHandle, UserDetail user, string password)
		{
			VerifyPcmoverControl();

			return PcmoverControl.TaskSetUserPassword(taskHandle, user, password);
		}

		bool IPcmoverControl.TaskSetVanPassword(int taskHandle, string password)
		{
			VerifyPcmoverControl();

			return PcmoverControl.TaskSetVanPassword(taskHandle, password);
		}

		CustomizationData IPcmoverControl.TaskSwapItemFilters(int taskHandle, ItemType type, int index1, int index2)
		{
			VerifyPcmoverControl();

			return PcmoverControl.TaskSwapItemFilters(taskHandle, type, index1, index2);
		}

		bool IPcmoverControl.TaskUploadApplicationReport(int taskHandle)
		{
			VerifyPcmoverControl();

			// Last control forwarder. It follows the same check-then-forward pattern.
			return PcmoverControl.TaskUploadApplicationReport(taskHandle);
		}
		#endregion

		#region Pcmover Control
		/// <summary>
		///     PCmover Control endpoint.
		/// </summary>
		private UnifiedEndpointAddress PcmoverEndpoint
		{
			// Reads without the lock, like the other endpoint getters.
			get => _pcmoverEndpoint;
			set
			{
				lock (_connectionChangeLock)
				{
					// Addresses are compared, so an equal address or null over null is ignored.
					if (_pcmoverEndpoint?.Address != value?.Address)
					{
						var oldEndpoint = _pcmoverEndpoint;

						_pcmoverEndpoint = value;

						// Running the PcmoverClient setter closes the old proxy and clears its
						// callback, so the next getter call connects to the new address.
						PcmoverClient = null;

						if (value == null)
							Ts.TraceCaller($"Removing {oldEndpoint}");
						else
							Ts.TraceCaller(value.ToString());

						// Notifies subscribers only if the contract flags actually change.
						OnAvailableContractsChanged();
					}
				}
			}
		}

		/// <summary>
		/// Duplex callback object for the current PCmover proxy. It is replaced with the proxy and
		/// cleared whenever the proxy is reset.
		/// </summary>
		private PcmoverControlCallback PcmoverControlCallback { get; set; }

		/// <summary>
		///     PCmover Control Contract client.
		/// </summary>
		private PcmoverControlClient PcmoverClient
		{
			get
			{
				// Read without the lock, like the Download getter. Creation below runs under the
				// lock.
				var localClient = _pcmoverClient;

				if (localClient != null)
				{
					var commObj = localClient as ICommunicationObject;

					// Any non-Opened state makes the proxy unusable. Running the setter with null
					// closes or aborts it.
					if (commObj.State != CommunicationState.Opened)
					{
						PcmoverClient = null;
						localClient = null;
					}
				}

				if (localClient == null)
				{
					EndpointAddress endpointAddress = null;

					try
					{
						lock (_connectionChangeLock)
						{
							// Without a known PCmover endpoint this throws inside the try, and the
							// catch reports a fault with an empty address.
							endpointAddress = _pcmoverEndpoint.Address;

							Ts.TraceVerbose($"Creating PCmover Control connection at {endpointAddress}");

							var endpoint = new PcmoverControlEndpoint
							{
								Uri = endpointAddress.Uri
							};

							// Created before the InstanceContext so that callbacks from PCmover
							// reach this manager.
							PcmoverControlCallback = new PcmoverControlCallback(this);

							var context = new InstanceContext(PcmoverControlCallback);

							localClient = new PcmoverControlClient(context, endpoint.Binding, endpoint.EndpointAddress);

							// Delegation lets the PCmover service impersonate the caller,
							// including when it accesses other machines.
							localClient.ClientCredentials.Windows.AllowedImpersonationLevel =
								TokenImpersonationLevel.Delegation;

							localClient.Open();

							// Cached only after Open succeeds.
							_pcmoverClient = localClient;
						}
					}
					catch (Exception e)
					{
						// Clears the cache and callback, then rethrows as a typed fault with the
						// exception type, the address and the original message.
						Ts.TraceException(e);

						_pcmoverClient = null;
						PcmoverControlCallback = null;

						var logMsg = $"{e.GetType()} trying to connect to PCmover at {endpointAddress}: {e.Message}";

						//log first, then fault
						throw new FaultException<InvalidOperationException>(new InvalidOperationException(logMsg), logMsg);
					}
				}

				return localClient;
			}
			// Closes a replaced proxy. The callback reference is cleared on every assignment.
			set
			{
				lock (_connectionChangeLock)
				{
					var oldClient = _pcmoverClient;

					if (value != oldClient && oldClient != null) CloseClient(oldClient);

					_pcmoverClient = value;

					PcmoverControlCallback = null;
				}
			}
		}
		#endregion

		/// <summary>
		/// Query calls skip the controller check but still go through the PcmoverClient getter.
		/// </summary>
		private IPcmoverQuery PcmoverQuery => PcmoverClient;

		//
		// Calls from IPcmoverQuery to Proxy
		//

		ActivityInfo IPcmoverQuery.GetActivityInfo(int activityHandle)
		{
			// Forwarded for any client. It may still fault if no PCmover endpoint is known or the
			// connection cannot be opened.
			return PcmoverQuery.GetActivityInfo(activityHandle);
		}

		int IPcmoverQuery.GetActivityMachineHandle(int machineActivityHandle)
		{
			return PcmoverQuery.GetActivityMachineHandle(machineActivityHandle);
		}

		ProgressInfo IPcmoverQuery.GetActivityProgressInfo(int activityHandle)
		{
			return PcmoverQuery.GetActivityProgressInfo(activityHandle);
		}

		int IPcmoverQuery.GetActivityTaskHandle(int taskActivityHandle)
		{
			return PcmoverQuery.GetActivityTaskHandle(taskActivityHandle);
		}

		int IPcmoverQuery.GetActivityTransferMethodHandle(int transferMethodActivityHandle)
		{
			return PcmoverQuery.GetActivityTransferMethodHandle(transferMethodActivityHandle);
		}

		IEnumerable<int> IPcmoverQuery.GetActivityTransferMethodHandles(int transferMethodsActivityHandle)
		{
			return PcmoverQuery.GetActivityTransferMethodHandles(transferMethodsActivityHandle);
		}

		IEnumerable<ActivityInfo> IPcmoverQuery.GetAllActivityInfo()
		{
			return PcmoverQuery.GetAllActivityInfo();
		}

		IEnumerable<MachineData> IPcmoverQuery.GetAllMachineData()
		{
			return PcmoverQuery.GetAllMachineData();
		}

		IDictionary<string, string> IPcmoverQuery.GetAllPublicProperties()
		{
			return PcmoverQuery.GetAllPublicProperties();
		}

		IEnumerable<PcmTaskData> IPcmoverQuery.GetAllTaskData()
		{
			return PcmoverQuery.GetAllTaskData();
		}

		IEnumerable<TransferMethodData> IPcmoverQuery.GetAllTransferMethodData()
		{
			return PcmoverQuery.GetAllTransferMethodData();
		}

		AppInventoryStatus IPcmoverQuery.GetAppInventoryActivityStatus(int appInventoryActivityHandle)
		{
			return PcmoverQuery.GetAppInventoryActivityStatus(appInventoryActivityHandle);
		}

		string IPcmoverQuery.GetDownloadManagerEndpointAddress(ServiceType serviceType)
		{
			// Returns the address string as the PCmover service reports it. Nothing is checked
			// here.
			return PcmoverQuery.GetDownloadManagerEndpointAddress(serviceType);
		}

		ExpandSnapshotActivityParameters IPcmoverQuery.GetExpandSnapshotActivityParameters(int expandSnapshotActivityHandle)
		{
			return PcmoverQuery.GetExpandSnapshotActivityParameters(expandSnapshotActivityHandle);
		}

		FileTransferMethodInfo IPcmoverQuery.GetFileTransferMethodInfo(int fileTransferMethodHandle)
		{
			return PcmoverQuery.GetFileTransferMethodInfo(fileTransferMethodHandle);
		}

		IEnumerable<ReportData> IPcmoverQuery.GetGenerateReportsActivityData(int generateReportsActivityHandle)
		{
			return PcmoverQuery.GetGenerateReportsActivityData(generateReportsActivityHandle);
		}

		ImageMapData IPcmoverQuery.GetImageTransferMethodInfo(int imageTransferMethodHandle)
		{
			return PcmoverQuery.GetImageTransferMethodInfo(imageTransferMethodHandle);
		}

		InitPcmoverData IPcmoverQuery.GetInitPcmoverData()
		{
			return PcmoverQuery.GetInitPcmoverData();
		}

		AppInventoryAmount? IPcmoverQuery.GetMachineAppInventoryAmount(int machineHandle)
		{
			return PcmoverQuery.GetMachineAppInventoryAmount(machineHandle);
		}

		MachineData IPcmoverQuery.GetMachineData(int machineHandle)
		{
			return PcmoverQuery.GetMachineData(machineHandle);
		}

		NetworkStatsData IPcmoverQuery.GetNetworkStats()
		{
			return PcmoverQuery.GetNetworkStats();
		}

		NetworkTransferMethodInfo IPcmoverQuery.GetNetworkTransferMethodInfo(int networkTransferMethodHandle)
		{
			return PcmoverQuery.GetNetworkTransferMethodInfo(networkTransferMethodHandle);
		}

		string IPcmoverQuery.GetPublicProperty(string key)
		{
			return PcmoverQuery.GetPublicProperty(key);
		}

		PcmoverStatusInfo IPcmoverQuery.GetPcmoverStatus()
		{
			// Checks the control callback first, and releases the upstream controller role if the
			// local manager rejected the callback. The status is returned regardless.
			ValidatePcmoverControlCallback();

			return PcmoverQuery.GetPcmoverStatus();
		}

		Version IPcmoverQuery.GetPcmoverVersion()
		{
			// No callback check, unlike GetPcmoverStatus.
			return PcmoverQuery.GetPcmoverVersion();
		}

		PcmTaskData IPcmoverQuery.GetTaskData(int taskHandle)
		{
			return PcmoverQuery.GetTaskData(taskHandle);
		}

		TaskSummaryData IPcmoverQuery.GetTaskSummaryData(int taskHandle, bool regularUsersOnly)
		{
			return PcmoverQuery.GetTaskSummaryData(taskHandle, regularUsersOnly);
		}

		TransferProcessResult IPcmoverQuery.GetTaskTransferResult(int taskHandle)
		{
			return PcmoverQuery.GetTaskTransferResult(taskHandle);
		}

		MachineData IPcmoverQuery.GetThisMachine()
		{
			return PcmoverQuery.GetThisMachine();
		}

		TransferActivityParameters IPcmoverQuery.GetTransferActivityParameters(int transferActivityHandle)
		{
			return PcmoverQuery.GetTransferActivityParameters(transferActivityHandle);
		}

		TransferMethodData IPcmoverQuery.GetTransferMethodData(int transferMethodHandle)
		{
			return PcmoverQuery.GetTransferMethodData(transferMethodHandle);
		}

		TransferSpeeds IPcmoverQuery.GetTransferSpeeds(int transferActivityHandle)
		{
			return PcmoverQuery.GetTransferSpeeds(transferActivityHandle);
		}

		WinUpgradeTransferMethodInfo IPcmoverQuery.GetWinUpgradeTransferMethodInfo(int winUpgradeTransferMethodHandle)
		{
			// Last query forwarder. It is a plain pass-through with no checks.
			return PcmoverQuery.GetWinUpgradeTransferMethodInfo(winUpgradeTransferMethodHandle);
		}

		private IPcmoverMonitor PcmoverMonitor => PcmoverClient;

		/// <summary>
		///     The callback manager for PcmoverMonitor API
		/// </summary>
		public UnifiedMonitorCallbackManager PcmoverMcm { get; private set; }

		/// <summary>
		///     Called when a client wants to configure Pcmover monitor callbacks
		/// </summary>
		/// <param name="monitorCallbackState">The callbacks desired</param>
		void IPcmoverMonitor.ConfigureMonitorCallbacks(CallbackState monitorCallbackState)
		{
			// Registers the caller locally, then sends the manager's RequiredState, not the
			// caller's own state, to the PCmover service.
			PcmoverMcm.Configure(monitorCallbackState, OperationContext.Current.SessionId,
				OperationContext.Current.GetCallbackChannel<IPcmoverUnifiedCallback>());

			PcmoverMonitor.ConfigureMonitorCallbacks(PcmoverMcm.RequiredState);
		}

		private IPcmoverControl PcmoverServiceController => PcmoverClient;

		/// <summary>
		///     The callback manager for Pcmover Controller API
		/// </summary>
		public UnifiedControlCallbackManager PcmoverCcm { get; private set; }

		/// <summary>
		///     Verify that someone has set the control callback, or raise fault exception. Pass property name to get nicer message
		///     about what is failing
		/// </summary>
		private void VerifyPcmoverControl([CallerMemberName] string caller = "")
		{
			// The caller's member name, filled in by the compiler, labels the fault when control
			// is denied.
			PcmoverCcm.VerifyControl(caller);
		}

		/// <summary>
		///     PcmoverControlCallback --- Called when a client wants to become the controller for Pcmover because they are
		///     going to issue control requests
		/// </summary>
		/// <param name="controlCallbackState">Control callback configuration to use</param>
		/// <returns>True if we are now the controller, or false if controller was not available</returns>
		bool IPcmoverControl.BecomeController(CallbackState controlCallbackState)
		{
			// The local role is claimed first. If another client already holds it, PCmover is
			// never contacted.
			if (!PcmoverCcm.BecomeController(controlCallbackState))
			{
				Ts.TraceInformation("Could not become PCmover controller");

				return false;
			}

			// PCmover can still refuse after the local claim succeeded.
			if (PcmoverServiceController.BecomeController(controlCallbackState))
				return true;

			Ts.TraceInformation(
				"We could become PCmover controller locally, but PCmover did not allow it, for unknown reason");

			// Rolls back the local claim so that the local and upstream views of the controller
			// agree.
			PcmoverCcm.StopBeingController();

			return false;
		}

		/// <summary>
		///     PcmoverControlCallback --- Called to change which callbacks this client wants to use
		/// </summary>
		/// <param name="controlCallbackState"></param>
		void IPcmoverControl.ConfigureControlCallbacks(CallbackState controlCallbackState)
		{
			// Applied locally, then forwarded, with no controller check.
			PcmoverCcm.ConfigureControlCallbacks(controlCallbackState);

			PcmoverServiceController.ConfigureControlCallbacks(controlCallbackState);
		}

		/// <summary>
		///     PcmoverControlCallback --- Called when a client knows they are no longer controlling, due to normal shutdown or
		///     the callback faulted
		/// </summary>
		void IPcmoverControl.StopBeingController()
		{
			// Only the local controller's request reaches PCmover. For other callers this does
			// nothing.
			if (PcmoverCcm.IsController)
			{
				PcmoverCcm.StopBeingController();

				PcmoverServiceController.StopBeingController();
			}
		}

		/// <summary>
		///     Verify our callback, and if it is the last one used then stop being controller
		/// </summary>
		/// <returns>False if we are no longer the controller</returns>
		/// <remarks>Caller already verified that we are the controller, timer is on thread pool thread</remarks>
		private bool ValidatePcmoverControlCallback()
		{
			// When the local manager still accepts the control callback, nothing else happens and
			// the method returns true.
			if (PcmoverCcm.ValidateControlCallback()) return true;

			Ts.TraceInformation(
				"PcmoverControlCallback was disabled, so we will stop being controller");

			// The local manager rejected the callback, so PCmover is told that this manager is no
			// longer controller.
			PcmoverServiceController.StopBeingController();

			return false;
		}

		/// <summary>
		///     Gets or sets the trace flag to use, which is shared with other services
		/// </summary>
		public string EnabledSettingName { get; set; } = "LoggingEnabled";

		/// <summary>
		/// Property initializers run before this body, so Ts receives the default "LoggingEnabled".
		/// Changing EnabledSettingName later does not update Ts.
		/// </summary>
		public UnifiedManager() : base(null)
		{
			Ts = new LlTraceSource("PcmoverUnifiedService")
			{
				EnabledSettingName = EnabledSettingName
			};

			// Logging is set up before any callback manager is created, because each manager
			// receives Ts.
			Ts.InitLoggingFromAppData(@"Elretra\PCmover\PcmoverUnifiedService.log");

			// Separate controller managers track the PCmover and Download roles independently, so
			// different clients may control each.
			PcmoverCcm = new UnifiedControlCallbackManager("PCmoverController", Ts);
			PcmoverMcm = new UnifiedMonitorCallbackManager(Ts);

			DownloadCcm = new UnifiedControlCallbackManager("DownloadController", Ts);
			DownloadMcm = new UnifiedMonitorCallbackManager(Ts);

			// Created before StartUdp and FindAsync, because a discovered endpoint reaches
			// OnAvailableContractsChanged, which calls UnifiedMcm.
			UnifiedMcm = new MonitorCallbackManager<IPcmoverUnifiedCallback>(Ts);

			// Called last, after every manager exists.
			StartUdp();

			// Request any Announcements that are already in progress.
			FindAsync();
		}

		/// <summary>
		/// Only writes a trace entry. CreateServiceHost calls it.
		/// </summary>
		public void OnStart()
		{
			Ts.TraceInformation("PCmover Unified contracts namespace = " + UnifiedcontractsNamespace);
		}

		public void OnStop()
		{
			Ts.TraceInformation("OnStop");
		}

		/// <summary>
		/// The factory passes this instance to UnifiedServiceHost, so this single object serves
		/// every incoming call, as InstanceContextMode.Single requires.
		/// </summary>
		public ServiceHost CreateServiceHost()
		{
			OnStart();

			//
			// Create host and set its events to point to our callback
			//
			_serviceHost = LlServiceHostWithDiscovery.CreateDiscoveryHost(() => new UnifiedServiceHost(this, Ts, null),
				true);

			// The host is also kept in _serviceHost.
			return _serviceHost;
		}

		/// <summary>
		///     Close a communication object, ignoring disallowed conversions (such as from proxy)
		/// </summary>
		/// <param name="client"></param>
		private void CloseClient(object client)
		{
			// Takes object because the loader client is typed as an interface. Values that are not
			// communication objects are ignored.
			if (client is ICommunicationObject commObj)
				CodeHelper.trycatch(Ts, () =>
				{
					// A faulted channel has to be aborted, because Close on a Faulted WCF object
					// throws. Other states are closed normally, inside CodeHelper.trycatch with
					// the trace source.
					if (commObj.State == CommunicationState.Faulted)
						commObj.Abort();
					else
						commObj.Close();
				});
		}

		/// <summary>
		/// Sends a discovered service endpoint to the matching property setter, which resets the
		/// client and sends notifications. LoaderUi and any other type are not handled here, so
		/// such values do nothing.
		/// </summary>
		private void SetEndpoint(UnifiedEndpointType endpointType, UnifiedEndpointAddress uea)
		{
			switch (endpointType)
			{
				case UnifiedEndpointType.LoaderService: LoaderServiceEndpoint = uea; break;

				case UnifiedEndpointType.PcmoverControl: PcmoverEndpoint = uea; break;

				case UnifiedEndpointType.DownloadControl: DownloadEndpoint = uea; break;
			}
		}



		/// <summary>
		///     Create UEA if this is a unified service endpoint, otherwise null.
		/// </summary>
		/// <param name="edm"></param>
		/// <returns></returns>
		private static UnifiedEndpointAddress GetUnifiedEndpointAddress(EndpointDiscoveryMetadata edm)
		{
			// Selectively add local service endpoints.

			var uri = edm?.Address.Uri;

			// A null edm leaves uri and scheme null, and the scheme check below then returns null.
			var scheme = uri?.Scheme;

			// Ignore non-local endpoints.
			if (scheme != Uri.UriSchemeNetPipe && scheme != Uri.UriSchemeNetTcp) return null;

			// Case-insensitive host check. For example, a net.tcp endpoint announced under another
			// machine's host name is rejected here.
			if (string.Compare(uri.Host, NetworkHelper.LocalHostName, true) != 0) return null;

			var uea = new UnifiedEndpointAddress(edm);

			// Endpoints that UnifiedEndpointAddress does not accept as valid are dropped as well.
			return uea.IsValid ? uea : null;
		}

		protected override void OnEndpointFound(EndpointDiscoveryMetadata edm)
		{
			Ts.TraceCaller(TraceEventType.Verbose, edm.GetFriendlyName());

			// Null means the endpoint is not a local unified endpoint, so it is ignored.
			var uea = GetUnifiedEndpointAddress(edm);

			if (uea != null)
			{
				if (uea.Type == UnifiedEndpointType.LoaderUi)
				{
					// UI loader endpoints are accepted on either transport, because the double
					// endpoint keeps both the pipe and the TCP address.
					SetLoaderUiEndpoint(uea.Address);
				}
				else
				{
					// Service endpoints are kept only when announced over net.pipe. For example, a
					// net.tcp announcement of the PCmover Control endpoint is ignored.
					if (uea.Address.Uri.Scheme == Uri.UriSchemeNetPipe) SetEndpoint(uea.Type, uea);
				}
			}
		}

		protected override void OnEndpointLost(EndpointDiscoveryMetadata edm)
		{
			Ts.TraceCaller(TraceEventType.Verbose, edm.GetFriendlyName());

			// Filtered in the same way as in OnEndpointFound, so only local unified endpoints are
			// handled.
			var uea = GetUnifiedEndpointAddress(edm);

			if (uea != null)
			{
				if (uea.Type == UnifiedEndpointType.LoaderUi)
				{
					// Removes only the reported UI address. A remaining pipe or TCP address keeps
					// the UI loader available.
					RemoveLoaderUiEndpoint(uea.Address);
				}
				else
				{
					// Null is passed for a lost pipe endpoint, so the stored endpoint of that type
					// is cleared whichever pipe address was reported lost. That clears its client
					// and notifies subscribers.
					if (uea.Address.Uri.Scheme == Uri.UriSchemeNetPipe) SetEndpoint(uea.Type, null);
				}
			}
		}

	}
}
