using Elretra.Pcmover.Contracts;

namespace PCmover.Infrastructure.Events
{
    /// <summary>
    /// The payload of <see cref="RequestReverseConnection"/>: the machine the old computer is to
    /// connect back to, whether it sets the direction of the transfer (else it adds the machine as
    /// a remote one), and whether the connection uses SSL.
    /// </summary>
    public class ReverseConnectionArgs
    {
        public ConnectableMachine machine { get; set; }

        public bool SetDirection { get; set; }

        public bool UseSSL { get; set; }
    }
}
