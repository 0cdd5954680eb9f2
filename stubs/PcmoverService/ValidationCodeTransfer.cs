// Stand-in for ValidationCodeTransfer of PcmoverService.dll, which is not rebuilt: the engine's
// licensing, which turns a registration answer into the validation code of one transfer. Only the
// members the policy editor's registration tab calls; it makes no code and refuses with an exception,
// so the licence check stays in force.
using System;

namespace Elretra.Pcmover.Service
{
    /// <summary>
    /// The validation code of a transfer from one machine to another. This stand-in keeps nothing and
    /// refuses to make a code.
    /// </summary>
    public class ValidationCodeTransfer
    {
        public ValidationCodeTransfer(string edition, string srcNetworkName, uint srcMachineId, string dstNetworkName, uint dstMachineId)
        {
        }

        /// <summary> The transfer id the registration server gave. </summary>
        public uint TransferId { set { } }

        /// <summary> Always throws: validation codes are the engine's licensing and are refused here. </summary>
        public string ValidationCode => throw new NotSupportedException("ValidationCode: validation codes are refused");
    }
}
