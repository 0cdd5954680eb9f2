using System.ServiceModel;

namespace Elretra.Pcmover.Contracts
{
    /// <summary>
    /// IPcmoverControlCallback extends this, so its implementers must also handle these
    /// calls. Each is a one-way event; ActivityProgress is the frequent one.
    /// </summary>
    public interface IPcmoverMonitorCallback
    {
        [OperationContract(IsOneWay = true)]
        void PcmoverStatusChanged(PcmoverStatusInfo statusInfo);

        [OperationContract(IsOneWay = true)]
        void ActivityProgress(ActivityInfo activityInfo, ProgressInfo progressInfo);

        [OperationContract(IsOneWay = true)]
        void ActivityChanged(ActivityInfo activityInfo, MonitorChangeType change);

        [OperationContract(IsOneWay = true)]
        void MachineChanged(MachineData machineData, MonitorChangeType change);

        [OperationContract(IsOneWay = true)]
        void TaskChanged(PcmTaskData taskData, MonitorChangeType change);

        [OperationContract(IsOneWay = true)]
        void TransferMethodChanged(TransferMethodData transferMethodData, MonitorChangeType change);

        [OperationContract(IsOneWay = true)]
        void PublicPropertyChanged(string key, string value);
    }
}
