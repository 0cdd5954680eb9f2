using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;

namespace Elretra.Tools.Helpers.Wcf
{
    /// <summary>
    /// A host over one singleton service object that, when created through
    /// <see cref="CreateHost{T}"/>, adds one endpoint for each of its endpoints and each binding
    /// type those endpoints have a factory for. Derived hosts fill Endpoints, BindingTypes and
    /// ContractNamespace in their constructors; nothing is built before CreateHost.
    /// </summary>
    public class LlServiceHost : ServiceHost
    {
        public LlServiceHost(object singletonInstance, LlTraceSource ts) : base(singletonInstance)
        {
            Ts = ts;
        }

        public LlTraceSource Ts { get; }

        public List<LlEndpoint> Endpoints { get; } = new List<LlEndpoint>();

        /// <summary> The binding types endpoints are opened for: net.tcp and net.pipe unless settings say otherwise. </summary>
        public ICollection<Type> BindingTypes { get; } = new List<Type> { typeof(NetTcpBinding), typeof(NetNamedPipeBinding) };

        /// <summary> The namespace of the service's description. </summary>
        public string ContractNamespace { get; set; }

        /// <summary> The appSettings key that, set to false, leaves out the named pipe endpoints (which Mono lacks). </summary>
        public string CreatePipeBindingsSetting { get; set; } = "createPipeBindings";

        /// <summary> Reads the settings that choose the binding types. </summary>
        protected virtual void ReadSettings()
        {
            if (!ConfigHelper.GetBoolSetting(CreatePipeBindingsSetting, true))
            {
                BindingTypes.Remove(typeof(NetNamedPipeBinding));
            }
        }

        /// <summary> Called for each service endpoint added, before the host opens. </summary>
        public virtual void ConfigureEndpoint(ServiceEndpoint endpoint)
        {
            Ts?.TraceInformation("Endpoint " + endpoint.Address.Uri);
        }

        /// <summary> Adds the service endpoints; runs before the host opens. </summary>
        protected virtual void AddEndpoints()
        {
            if (ContractNamespace != null)
            {
                Description.Namespace = ContractNamespace;
            }

            var bindings = new Dictionary<string, Binding>();
            foreach (var endpoint in Endpoints)
            {
                foreach (var bindingType in BindingTypes)
                {
                    endpoint.Binding = endpoint.CreateBindingFromType(bindingType);
                    // An address that cannot be formed (a relay without credentials, say) is skipped.
                    var address = endpoint.EndpointAddress;
                    if (address != null)
                    {
                        // Mono opens one listener per binding object, on its first port: the endpoints on
                        // one port share one binding.
                        var authority = address.Uri.GetLeftPart(UriPartial.Authority);
                        endpoint.Binding = bindings.TryGetValue(authority, out var shared) ? shared : (bindings[authority] = endpoint.Binding);
                        ConfigureEndpoint(AddServiceEndpoint(endpoint.Contract.ContractType, endpoint.Binding, address.Uri));
                    }
                }
            }
        }

        /// <summary>
        /// Creates the host, adds its endpoints and opens it. On failure the error is logged and the
        /// host aborted; then null is returned, or with <paramref name="throwOnError"/> the
        /// exception is thrown on.
        /// </summary>
        public static T CreateHost<T>(Func<T> factory, bool throwOnError) where T : LlServiceHost
        {
            T host = null;
            try
            {
                host = factory();
                host.ReadSettings();
                host.AddEndpoints();
                host.Open();
                return host;
            }
            catch (Exception e)
            {
                host?.Ts?.TraceException(e);
                host?.Abort();
                if (throwOnError)
                {
                    throw;
                }

                return null;
            }
        }
    }
}
