using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Discovery;
using System.Threading.Tasks;
using Elretra.Tools.Helpers;

namespace Elretra.Discovery.Infrastructure
{
    /// <summary>
    /// Finds services: it listens for their announcements, runs find passes on request, and
    /// reports what it sees through the virtual Found and Lost methods. UDP (WS-Discovery
    /// multicast) is used unless <see cref="DiscoveryConstants.UseUdpDiscoverySetting"/> is false;
    /// <see cref="StartDirect"/> adds directly addressed services, and <see cref="FindActions"/>
    /// other sources that each pass runs.
    /// </summary>
    public class AnnouncementCustomer
    {
        private readonly List<ServiceHost> _announcementHosts = new List<ServiceHost>();
        private DiscoveryServiceConfig _directDiscovery = new DiscoveryServiceConfig();

        public AnnouncementCustomer(LlTraceSource ts)
        {
            Ts = ts;
        }

        /// <summary> True unless the setting turns UDP discovery off. </summary>
        public static bool UseUdp => ConfigHelper.GetBoolSetting(DiscoveryConstants.UseUdpDiscoverySetting, true);

        protected LlTraceSource Ts { get; set; }

        /// <summary> Actions that each find pass runs after asking the discovery services. </summary>
        protected List<Action> FindActions { get; } = new List<Action>();

        /// <summary> Starts listening for UDP announcements. </summary>
        public void StartUdp()
        {
            if (!UseUdp)
            {
                Ts?.TraceInformation("UDP discovery is off");
                return;
            }

            StartAnnouncementService(new UdpAnnouncementEndpoint());
        }

        /// <summary>
        /// Asks the <paramref name="client"/> discovery service on each find pass, and listens for
        /// announcements sent to the <paramref name="announce"/> address; either may be unconfigured.
        /// </summary>
        public void StartDirect(DiscoveryServiceConfig client, DiscoveryServiceConfig announce)
        {
            _directDiscovery = client;
            if (announce.IsConfigured)
            {
                StartAnnouncementService(new AnnouncementEndpoint(announce.Binding ?? new NetTcpBinding(), new EndpointAddress(announce.Uri)));
            }
        }

        private void StartAnnouncementService(AnnouncementEndpoint endpoint)
        {
            try
            {
                var service = new AnnouncementService();
                service.OnlineAnnouncementReceived += (s, e) => OnEndpointFound(e.EndpointDiscoveryMetadata);
                service.OfflineAnnouncementReceived += (s, e) => OnEndpointLost(e.EndpointDiscoveryMetadata);
                var host = new ServiceHost(service);
                host.AddServiceEndpoint(endpoint);
                host.Open();
                _announcementHosts.Add(host);
            }
            catch (Exception e)
            {
                Ts?.TraceException(e);
            }
        }

        /// <summary> Runs one find pass, between OnDiscoveryBegin and OnDiscoveryEnd. </summary>
        public async Task FindAsync()
        {
            OnDiscoveryBegin();
            try
            {
                if (UseUdp)
                {
                    await Find(new UdpDiscoveryEndpoint());
                }

                if (_directDiscovery.IsConfigured)
                {
                    await Find(new DiscoveryEndpoint(_directDiscovery.Binding ?? new NetTcpBinding(), new EndpointAddress(_directDiscovery.Uri)));
                }

                foreach (var action in FindActions)
                {
                    action();
                }
            }
            catch (Exception e)
            {
                Ts?.TraceException(e);
            }
            finally
            {
                OnDiscoveryEnd();
            }
        }

        private Task Find(DiscoveryEndpoint endpoint)
        {
            var done = new TaskCompletionSource<bool>();
            var client = new DiscoveryClient(endpoint);
            client.FindProgressChanged += (s, e) => OnEndpointFound(e.EndpointDiscoveryMetadata);
            client.FindCompleted += (s, e) =>
            {
                client.Close();
                if (e.Error != null)
                {
                    Ts?.TraceException(e.Error);
                }

                done.TrySetResult(true);
            };
            client.FindAsync(new FindCriteria { Duration = TimeSpan.FromSeconds(5) });
            return done.Task;
        }

        protected virtual void OnDiscoveryBegin()
        {
        }

        protected virtual void OnDiscoveryEnd()
        {
        }

        protected virtual void OnEndpointFound(EndpointDiscoveryMetadata metadata)
        {
        }

        protected virtual void OnEndpointLost(EndpointDiscoveryMetadata metadata)
        {
        }

        protected virtual void OnEndpointFound(EndpointAddress address)
        {
        }

        protected virtual void OnEndpointLost(EndpointAddress address)
        {
        }
    }
}
