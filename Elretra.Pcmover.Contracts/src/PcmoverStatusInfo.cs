using System.Runtime.Serialization;

namespace Elretra.Pcmover.Contracts
{
    /// <summary>
    /// The state of the PCmover service, whether a controller is attached, and how many callbacks
    /// wait for an answer.
    /// </summary>
    [DataContract]
    public class PcmoverStatusInfo
    {
        public PcmoverStatusInfo()
        {
        }

        public PcmoverStatusInfo(PcmoverState state, bool hasController, int numCallbacksPending)
        {
            State = state;
            HasController = hasController;
            NumCallbacksPending = numCallbacksPending;
        }

        [DataMember]
        public PcmoverState State { get; set; }

        [DataMember]
        public bool HasController { get; set; }

        [DataMember]
        public int NumCallbacksPending { get; set; }
    }
}
