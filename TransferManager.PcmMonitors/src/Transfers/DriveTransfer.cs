using Elretra.Tools.Helpers;
using Unity;
using Prism.Events;
using System;
using System.ComponentModel;
using System.Linq;
using TransferManager.Infrastructure;

namespace TransferManager.PcmMonitors.Transfers
{
    public enum DriveTransferState
    {
        /// <summary>
        /// Starting value before Start is called.
        /// </summary>
        Inactive,
        Initializing,
        Initialized,
        /// <summary>
        /// Initialization ended without reaching Initialized.
        /// </summary>
        InitializationFailure,
        Exited,

        // The same states under the names the driver (ControlTransfer) and the transfer list use.
        InitializationFailed = InitializationFailure,
        ActiveTransfer = Initialized,
        Transferring = Initialized,
        Completed = Exited
    };

    public enum TransferResultEnum
    {
        /// <summary>
        /// Value while the transfer has no final result yet; the other values are final outcomes.
        /// </summary>
        InProgress,
        Lost,
        Canceled,
        Succeeded,
        Failed,

        // The same results under the names the driver (ControlTransfer) and the history list use.
        None = InProgress,
        Cancelled = Canceled,
        Success = Succeeded,
        Successful = Succeeded,
        Error = Failed,
        Errors = Failed
    }

    /// <summary>
    /// DriveTransfer objects either represent an active transfer and the endpoints and IsTransferComplete from that transfer
    /// or an inactive transfer, where the endpoints are configured but not supplied.
    /// </summary>
    public interface IDriveTransfer: INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Settable, unlike the other members, so the owner can switch between an active transfer
        /// and an inactive configured one.
        /// </summary>
        bool IsActive { get; set; }
        DriveTransferState State { get; }
        String StatusMessage { get; }
        String TransferId { get; }
        String ReportFolder { get; }

        TransferResultEnum TransferResult { get; }

        void Start(LaunchTransferRequestInfo launchInfo);

        void Close();
    }
}
