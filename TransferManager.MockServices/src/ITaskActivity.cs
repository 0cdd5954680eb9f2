/*
 * Implemented by activities that are tied to one service task.
 */
using Elretra.Pcmover.Contracts;

namespace TransferManager.MockServices
{
    public interface ITaskActivity
    {
        ServiceTask ActivityServiceTask { get; }

    }
}
