/*
 * Carries one activity's details across the service contract. Only members marked DataMember are
 * serialized, so a new property needs the attribute to reach the client.
 */
using System;
using System.Runtime.Serialization;

namespace Elretra.Pcmover.Contracts
{
    /// <summary>
    /// A snapshot of one engine activity, known by its handle: its type, state, phase, failure and
    /// times.
    /// </summary>
    [DataContract]
    public class ActivityInfo
    {
        /// <summary>
        /// This is the int that StartActivity, StopActivity and DeleteActivity take as
        /// activityHandle, and each Create...Activity call answers with an ActivityInfo that
        /// carries one.
        /// </summary>
        [DataMember]
        public int Handle { get; set; }

        [DataMember]
        public ActivityType Type { get; set; }

        [DataMember]
        public ActivityState State { get; set; }

        [DataMember]
        public int Phase { get; set; }

        [DataMember]
        public string PhaseString { get; set; }

        [DataMember]
        public int FailureReason { get; set; }

        [DataMember]
        public string FailureReasonString { get; set; }

        [DataMember]
        public string Message { get; set; }

        [DataMember]
        public DateTime StartTimeUtc { get; set; }

        [DataMember]
        public DateTime EndTimeUtc { get; set; }

        [DataMember]
        public bool IsDone { get; set; }
    }
}
