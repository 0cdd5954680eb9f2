/*
 * Implemented by activities that work across a set of transfer methods.
 */
using System.Collections.Generic;
using Elretra.Pcmover.Contracts;

namespace TransferManager.MockServices
{
    public interface ITransferMethodsActivity
    {
        IEnumerable<ServiceTransferMethodData> ActivityServiceTransferMethods { get; }
    }
}
