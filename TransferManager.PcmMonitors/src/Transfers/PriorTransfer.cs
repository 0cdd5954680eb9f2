/*
 * Holds one entry of the transfer history. PriorTransferProperties carries the fields every record
 * shares, PriorTransferModel is the older record shape that stores each machine as a single name,
 * and PriorTransfer adds full machine names plus display helpers. A PriorTransfer is filled from a
 * live TransferModel through Attach when a transfer starts, and updated through Detach when it
 * ends. OnLoaded fixes it up after the history is read back from disk. StateText and StateColor
 * turn the result into the text and color name shown for the entry.
 */
using Elretra.Pcmover.ClientEngine;
using System;
using System.Linq;
using TransferManager.PcmMonitors.Computers;

namespace TransferManager.PcmMonitors.Transfers
{
    public class PriorTransferProperties
    {
        public DateTime StartTime { get;  set; }
        public DateTime EndTime { get;  set; }
        public TransferResultEnum State { get;  set; }
        public string TransferId { get;  set; }
        public string ReportFolder { get;  set; }
        public PcmoverTransferState.TransferTypeEnum TransferType { get;  set; }
    }
    /// <summary>
    /// Used only to read the older history file; PriorTransferCollection converts each one into a
    /// PriorTransfer.
    /// </summary>
    public class PriorTransferModel : PriorTransferProperties { 
        public string OldMachineName { get;  set; }
        public string NewMachineName { get;  set; }
    }

    /// <summary>
    /// An instance of this class persists in the PriorTransferCollection. 
    /// When a transfer ends, PriorTransferCollection calls Detach() to update the matching PriorTransfer
    /// from the live TransferModel.
    /// </summary>
    public class PriorTransfer : PriorTransferProperties
    {
        /// <summary>
        /// Creates empty name objects so OldMachine and NewMachine are not null on a fresh entry.
        /// </summary>
        public PriorTransfer()
        {
            OldMachine = new ComputerNames();
            NewMachine = new ComputerNames();
        }
        public PriorTransfer(TransferModel liveTransferModel)
        {
            Attach(liveTransferModel);
        }
        /// <summary>
        /// Converts an old record: the single stored name becomes both HostName and MachineName,
        /// and ReportFolder and TransferType keep their default values.
        /// </summary>
        public PriorTransfer(PriorTransferModel oldPtm)
        {
            EndTime = oldPtm.EndTime;
            OldMachine = new ComputerNames() {  HostName=oldPtm.OldMachineName, MachineName = oldPtm.OldMachineName };
            NewMachine = new ComputerNames() { HostName = oldPtm.NewMachineName, MachineName = oldPtm.NewMachineName };
            StartTime = oldPtm.StartTime;
            TransferId = oldPtm.TransferId;
            State = oldPtm.State;
        }

        public ComputerNames OldMachine { get; set; }
        public ComputerNames NewMachine { get; set; }

        /// <summary>
        /// True when the transfer either succeeded or failed.
        /// </summary>
        public bool IsComplete
        {
            get
            {
                // Canceled, Lost and InProgress all count as not complete.
                return State == TransferResultEnum.Succeeded || State == TransferResultEnum.Failed;
            }
        }

        public DateTime LatestDate
        {
            get
            {
                // Gives the later of the two times; for example, a start of 10:00 and an end of
                // 10:45 gives 10:45. An EndTime that was never set holds its default minimum value
                // and loses to StartTime.
                return (StartTime > EndTime ? StartTime : EndTime);
            }
        }
        public string StateText
        {
            get
            {
                if (State == TransferResultEnum.InProgress)
                    return Properties.Resources.InProgress;
                else if (State == TransferResultEnum.Lost)
                    return Properties.Resources.Lost;
                else if (State == TransferResultEnum.Canceled)
                    return Properties.Resources.Cancelled;
                else if (State == TransferResultEnum.Succeeded)
                    return Properties.Resources.Succeeded;
                else if (State == TransferResultEnum.Failed)
                    return Properties.Resources.Failed;
                else
                    return string.Empty;
            }
        }
        public string StateColor
        {
            get
            {
                // Canceled shares orange with InProgress, and Lost shares red with Failed; an
                // unlisted state gives an empty string.
                if (State == TransferResultEnum.InProgress)
                    return "Orange";
                else if (State == TransferResultEnum.Lost)
                    return "Red";
                else if (State == TransferResultEnum.Canceled)
                    return "Orange";
                else if (State == TransferResultEnum.Succeeded)
                    return "Green";
                else if (State == TransferResultEnum.Failed)
                    return "Red";
                else
                    return string.Empty;
            }
        }



        /// <summary>
        /// Add a live TransferModel
        /// </summary>
        /// <param name="liveTransferModel"></param>
        public void Attach(TransferModel liveTransferModel)
        {
            // EndTime is stamped with the local time when the entry is attached, so it shows a
            // recent time until Detach stamps it again.
            EndTime = DateTime.Now;

            // With no live model, the entry is recorded as a failed transfer with empty names, an
            // empty id and a start time of now.
            if (liveTransferModel == null)
            {
                OldMachine = new ComputerNames();
                NewMachine = new ComputerNames();
                StartTime = DateTime.Now;
                TransferId = string.Empty;
                State = TransferResultEnum.Failed;
            }
            else
            {
                // Copies the machine names into new objects rather than sharing the live model's.
                // State takes the live TransferResult, which OnDriveTransferEnded later relies on
                // to find this entry while it reads InProgress.
                OldMachine = new ComputerNames(liveTransferModel.OldMachine);
                NewMachine = new ComputerNames(liveTransferModel.NewMachine);
                StartTime = liveTransferModel.CreatedTime;
                TransferId = liveTransferModel.TransferId;
                State = liveTransferModel.TransferResult;
            }
        }
        /// <summary>
        /// Remove the live TransferModel
        /// </summary>
        public void Detach(TransferModel liveTransferModel)
        {
            // The end time is stamped even when no live model is given, though nothing else
            // changes in that case.
            EndTime = DateTime.Now;

            if (liveTransferModel == null)
            {
                return;
            }
            // Updates the existing name objects in place instead of replacing them, and picks up
            // the report folder and transfer type, which Attach does not record.
            OldMachine.SetNames(liveTransferModel.OldMachine);
            NewMachine.SetNames(liveTransferModel.NewMachine);
            ReportFolder = liveTransferModel.ReportFolder;
            TransferType = liveTransferModel.TransferType;
            State = liveTransferModel.TransferResult;
        }


        /// <summary>
        /// A transfer that is still marked as in progress when the history is loaded is reported as lost.
        /// </summary>
        public void OnLoaded()
        {
            if (State == TransferResultEnum.InProgress)
                State = TransferResultEnum.Lost;
        }

        public override string ToString()
        {
            // Falls back to one machine's name when the other has no HostName; with both set, the
            // text reads like 'Old -> New Succeeded'.
            string name = OldMachine.HostName == null ? NewMachine.DisplayName :
                NewMachine.HostName == null ? OldMachine.DisplayName :
                OldMachine.DisplayName + " -> " + NewMachine.DisplayName;
            return name + " " + StateText;
        }
    }
}
