/*
 * Carries a task's summary as a WCF data contract with no logic. Every property is a DataMember,
 * so all of them cross the wire. Unset ones arrive as their defaults: null for Version, the
 * machines and the users, DateTime.MinValue for the two times, and 0 for each count.
 */
using System;
using System.Runtime.Serialization;

namespace Elretra.Pcmover.Contracts
{
    /// <summary>
    /// A summary of a task: when it ran, between which machines and users, its result and its
    /// counts.
    /// </summary>
    [DataContract]
    public class TaskSummaryData
    {
        [DataMember]
        public Version Version { get; set; }

        [DataMember]
        public DateTime StartTime { get; set; }

        [DataMember]
        public DateTime FinishTime { get; set; }

        [DataMember]
        public TransferProcessResult Status { get; set; }

        [DataMember]
        public MachineData SrcMachine { get; set; }

        [DataMember]
        public string SrcUser { get; set; }

        [DataMember]
        public MachineData DestMachine { get; set; }

        [DataMember]
        public string DestUser { get; set; }

        /// <summary>
        /// Left unset, Action reads as Transfer, the enum's 0 member.
        /// </summary>
        [DataMember]
        public TaskAction Action { get; set; }

        [DataMember]
        public TransferMethodEnum TransferMethodType { get; set; }

        [DataMember]
        public int UsersTransferred { get; set; }

        [DataMember]
        public int UsersCreated { get; set; }

        [DataMember]
        public int GroupsTransferred { get; set; }

        [DataMember]
        public int GroupsCreated { get; set; }

        [DataMember]
        public int Applications { get; set; }
    }
}
