/*
 * Read-only views of the data an activity carries: its transfer method or methods, fill task and
 * undo flag, current task, or machine. ITransferParametersActivity repeats
 * ActivityServiceTransferMethod, so one property can serve a class implementing both interfaces.
 */
using System.Collections.Generic;
using Elretra.Pcmover.Contracts;

namespace TransferManager.MockServices
{
    public interface ITransferMethodActivity
    {
        ServiceTransferMethodData ActivityServiceTransferMethod { get; }
    }

    public interface ITransferMethodsActivity
    {
        IEnumerable<ServiceTransferMethodData> ActivityServiceTransferMethods { get; }
    }

    public interface ITransferParametersActivity
    {
        ServiceTransferMethodData ActivityServiceTransferMethod { get; }
        ServiceTask ActivityFillServiceTask { get; }
        bool ActivityAllowUndo { get; }
    }

    public interface ITaskActivity
    {
        ServiceTask ActivityServiceTask { get; }
    }

    public interface IMachineActivity
    {
        MachineData ActivityServiceMachine { get; }
    }
}
