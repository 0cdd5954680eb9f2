/*
 * Implemented by activities that act on, or produce, one service machine.
 */
using Elretra.Pcmover.Contracts;

namespace TransferManager.MockServices
{
    public interface IMachineActivity
    {
        MachineData ActivityServiceMachine { get; }
    }
}
