using System;
using System.ServiceModel;
using System.ServiceModel.Description;

using Elretra.Tools.Helpers.Wcf;
using Elretra.Service.Contracts;
using TransferManager.Infrastructure;
using TransferManager.PcmMonitors.Properties;
using System.Windows;
using System.Net.NetworkInformation;
using Prism.Mvvm;

namespace TransferManager.PcmMonitors.Computers
{
    /// <summary>
    /// This class supports EndpointAddress creation for either sb endpoints or net.tcp endpoints.
    /// </summary>
    public class SbAndTcpEndpoint : DoubleSchemeEndpoint
    {
        /// <summary>
        /// This is static, so changing it affects every endpoint created afterwards, not ones
        /// already built.
        /// </summary>
        public static bool ServiceBusFirst { get; set; } = true;

        public SbAndTcpEndpoint() : base(LlEndpoint.UriSchemeServiceBus, Uri.UriSchemeNetTcp, ServiceBusFirst)
        {
        }
    }
}
