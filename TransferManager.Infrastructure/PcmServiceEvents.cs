using System.Collections.Generic;
using Elretra.Download.Contracts;
using Elretra.Pcmover.Contracts;
using Prism.Events;

namespace TransferManager.Infrastructure
{
    /// <summary>
    /// The events of one computer's services, as their monitor callbacks report them.
    /// </summary>
    public class PcmServiceEvents
    {
        /// <summary> An object of the service was added, changed or deleted. </summary>
        public class DataChangeInfo<T>
        {
            public DataChangeInfo(T data, MonitorChangeType change)
            {
                Data = data;
                Change = change;
            }

            public T Data { get; }

            public MonitorChangeType Change { get; }
        }

        /// <summary> The progress of an activity. </summary>
        public class ActivityProgressInfo
        {
            public ActivityProgressInfo(ActivityInfo activityInfo, ProgressInfo progressInfo)
            {
                ActivityInfo = activityInfo;
                ProgressInfo = progressInfo;
            }

            public ActivityInfo ActivityInfo { get; }

            public ProgressInfo ProgressInfo { get; }
        }

        public class PcmoverMonitorUpdateStatusInfo : PubSubEvent<PcmoverStatusInfo>
        {
        }

        public class MonitorActivityChanged : PubSubEvent<DataChangeInfo<ActivityInfo>>
        {
        }

        public class MonitorProgress : PubSubEvent<ActivityProgressInfo>
        {
        }

        public class MonitorMachineChanged : PubSubEvent<DataChangeInfo<MachineData>>
        {
        }

        public class MonitorTaskChanged : PubSubEvent<DataChangeInfo<PcmTaskData>>
        {
        }

        public class MonitorTransferMethodChanged : PubSubEvent<DataChangeInfo<TransferMethodData>>
        {
        }

        /// <summary> A public property was set; a null value means it was removed. </summary>
        public class MonitorPublicPropertyChanged : PubSubEvent<KeyValuePair<string, string>>
        {
        }

        public class DownloadMonitorUpdateStatusInfo : PubSubEvent<DownloadStatusInfo>
        {
        }
    }
}
