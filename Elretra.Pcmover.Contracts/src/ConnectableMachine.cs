/*
 * Describes one machine as GetConnectableMachines returns it for a discovery activity, and is
 * passed back whole to AddRemoteMachine or SetDirection. As a data contract, only its DataMember
 * properties cross the wire, so every property here, Status included, travels.
 */
using System;
using System.Runtime.Serialization;

namespace Elretra.Pcmover.Contracts
{
    /// <summary>
    /// A machine found by discovery that this one can connect to, with the transfer method that
    /// reaches it.
    /// </summary>
    [DataContract]
    public class ConnectableMachine
    {
        [DataMember]
        public string NetName { get; set; }

        [DataMember]
        public string FriendlyName { get; set; }

        [DataMember]
        public DateTime CreationTime { get; set; }

        [DataMember]
        public string SerialNumber { get; set; }

        [DataMember]
        public bool IsOld { get; set; }

        [DataMember]
        public bool IsSource { get; set; }

        [DataMember]
        public TransferMethodEnum Method { get; set; }

        /// <summary>
        /// Method is only a TransferMethodEnum kind, while this is an int handle of the sort
        /// CreateTransferMethod returns and the Set...TransferMethodInfo calls take.
        /// </summary>
        [DataMember]
        public int TransferMethodHandle { get; set; }

        [DataMember]
        public string ConnectionName { get; set; }

        [DataMember]
        public long LinkSpeed { get; set; }

        [DataMember]
        public string OperatingSystem { get; set; }

        [DataMember]
        public int OSmajor { get; set; }

        [DataMember]
        public int OSminor { get; set; }

        [DataMember]
        public int OSbuild { get; set; }

        [DataMember]
        public string Cpu { get; set; }

        [DataMember]
        public bool HasValidSerialNumber { get; set; }

        [DataMember]
        public bool XPVersion { get; set; }

        [DataMember]
        public DiscoveredMachineStatus Status { get; set; }
    }
}
