using System;
using System.Collections.Generic;
using Elretra.Pcmover.Contracts;
using Elretra.Tools.Helpers;

namespace Elretra.Pcmover.ClientEngine
{
    /// <summary>
    /// Drives the PCmover service of one host through its control interface, which a derived
    /// class connects; it keeps the clients of the activities it started and the service's data.
    /// </summary>
    public class PcmoverClientEngine
    {
        public PcmoverClientEngine(LlTraceSource ts)
        {
            Ts = ts;
        }

        public LlTraceSource Ts { get; }

        public string HostName { get; set; }

        /// <summary> The service's control interface; null while not connected. </summary>
        public IPcmoverControl ControlInterface { get; protected set; }

        public bool HasControlInterface => ControlInterface != null;

        /// <summary> The service's data when it was last read, with its analysis. </summary>
        public IPcmoverServiceData ServiceData { get; set; }

        /// <summary> True when the service was already initialized, so its activities are taken over rather than started. </summary>
        public bool IsResuming { get; set; }

        /// <summary> The machine the service runs on. </summary>
        public MachineData ThisMachine { get; protected set; }

        /// <summary> The clients of the activities this engine started or took over. </summary>
        public ActivityClients ActivityClients { get; } = new ActivityClients();

        /// <summary>
        /// Reads the service's data and analyses it; the result is a <see cref="PcmoverServiceAnalysis"/>.
        /// Null when the service could not be asked.
        /// </summary>
        public IPcmoverServiceData GetPcmoverServiceData()
        {
            try
            {
                var analysis = new PcmoverServiceAnalysis(new PcmoverServiceData(ControlInterface), Ts);
                analysis.Analyze();
                return analysis;
            }
            catch (Exception e)
            {
                Ts?.TraceException(e);
                return null;
            }
        }

        /// <summary> Sends the policy text to the service in one page; true when the service took it. </summary>
        public bool SetPolicy(string policy) => ControlInterface.SetPolicy(policy, policy.Length, true, true);

        /// <summary>
        /// Creates the transfer methods, in order, and gives the network ones the password when
        /// there is one. It stops at the first the service does not create, so the handles returned
        /// may be fewer than the methods asked for.
        /// </summary>
        public IEnumerable<int> CreateTransferMethods(IEnumerable<TransferMethodEnum> transferMethods, string networkPassword = null)
        {
            var handles = new List<int>();
            foreach (var tm in transferMethods)
            {
                var handle = ControlInterface.CreateTransferMethod(tm);
                if (handle == 0)
                {
                    Ts?.TraceCaller($"Cannot create transfer method {tm}");
                    break;
                }
                if (networkPassword != null && (tm == TransferMethodEnum.Network || tm == TransferMethodEnum.SSL))
                {
                    ControlInterface.SetNetworkTransferMethodInfo(handle, new NetworkTransferMethodInfo { Password = networkPassword });
                }
                handles.Add(handle);
            }
            return handles;
        }

        public string GetDefaultCertificateName() => ControlInterface.GetDefaultCertificateName();

        /// <summary> Has the service create its certificate; the result is the service's code. </summary>
        public uint CreateCertificate(string serialNumber, string email, string caServer) =>
            ControlInterface.CreateCertificate(serialNumber, email, caServer);
    }
}
