using System;
using System.ServiceModel.Discovery;
using Elretra.Tools.Helpers;
using Elretra.Tools.Helpers.Wcf;

namespace Elretra.Discovery.Infrastructure
{
    /// <summary>
    /// A host whose endpoints announce themselves and answer finds over UDP, unless the
    /// <see cref="DiscoveryConstants.UseUdpDiscoverySetting"/> setting turns UDP discovery off.
    /// </summary>
    public class LlServiceHostWithDiscovery : LlServiceHost
    {
        public LlServiceHostWithDiscovery(object singletonInstance, LlTraceSource ts) : base(singletonInstance, ts)
        {
        }

        protected override void AddEndpoints()
        {
            base.AddEndpoints();
            if (AnnouncementCustomer.UseUdp)
            {
                var discovery = new ServiceDiscoveryBehavior();
                discovery.AnnouncementEndpoints.Add(new UdpAnnouncementEndpoint());
                Description.Behaviors.Add(discovery);
                AddServiceEndpoint(new UdpDiscoveryEndpoint());
            }
        }

        /// <summary> <see cref="LlServiceHost.CreateHost{T}"/> for a discoverable host. </summary>
        public static T CreateDiscoveryHost<T>(Func<T> factory, bool throwOnError) where T : LlServiceHostWithDiscovery =>
            CreateHost(factory, throwOnError);
    }
}
