/*
 * Simulates the listening side of a transfer. Run publishes Listening and blocks until the
 * activity is cancelled or ProcessEnd is called. Meanwhile a remote activity drives it through
 * Start/Finish pairs for taking a snapshot, accepting a journal and filling, and each call
 * publishes a phase. Between an accepted journal and its fill, _fillTask holds the task created
 * for it, and any later journal deletes that task first.
 */
using Elretra.Pcmover.Contracts;
using System;
using System.Collections.Generic;
using System.Threading;

namespace TransferManager.MockServices
{
    public class ListenServiceActivity : ServiceActivity, ITaskActivity, ITransferMethodsActivity
    {
        public ServiceTask ActivityServiceTask { get; private set; }

        public IEnumerable<ServiceTransferMethodData> ActivityServiceTransferMethods { get; private set; }



        /// <summary>
        /// Set by FinishProcessingAcceptJournal and read by FinishProcessingFill, which needs it to
        /// be non-null on success.
        /// </summary>
        private ServiceTask _fillTask = null;
        private ManualResetEvent _endEvent = new ManualResetEvent(false);

        public ListenServiceActivity(MockPcmoverService manager, List<ServiceTransferMethodData> stms) : base(ActivityType.Listen, manager)
        {
            ActivityServiceTransferMethods = stms;
        }



        private void UpdatePhase(ListenActivityPhase newPhase, string message = null)
        {
            lock (Info) {
                Info.Phase = (int)newPhase;
                Info.Message = message;
            }
            NotifyActivityInfoChanged();
        }

        protected override void Run()
        {
            // Starts false; only FinishProcessingFill(true) sets it to true.
            _bSuccess = false;
            UpdatePhase(ListenActivityPhase.Listening);

            var events = new ManualResetEvent[] { _cancelEvent, _endEvent };
            // Returns when either event is set, by cancellation or by ProcessEnd.
            WaitHandle.WaitAny(events);
        }

        internal bool StartProcessingTakeSnapshot()
        {
            // The phase is published before the readiness check, so every polling attempt shows
            // ProcessingTakeSnapshot even when it returns false.
            UpdatePhase(ListenActivityPhase.ProcessingTakeSnapshot, "TakeSnapshot");
            if (Manager.AmountCompleted != AppInventoryAmount.FullInventory)
                return false; // We're not ready

            UpdatePhase(ListenActivityPhase.ProcessingTakeSnapshotStartObservation);
            return true;
        }

        internal void FinishProcessingTakeSnapshot(bool success)
        {
            if (success)
                UpdatePhase(ListenActivityPhase.ProcessingTakeSnapshotFinishObservation);
            else
                UpdatePhase(ListenActivityPhase.Listening);
        }

        internal void StartProcessingAcceptJournal()
        {
            UpdatePhase(ListenActivityPhase.ProcessingAcceptJournal);
            // Deletes a fill task left by an earlier journal, so at most one exists at a time.
            if (_fillTask != null)
            {
                Manager.DoDeleteTask(_fillTask.Handle);
                _fillTask = null;
            }
        }

        internal void FinishProcessingAcceptJournal(ServiceTask fillTask)
        {
            if (fillTask != null)
            {
                // Looks up the destination by NetName, ignoring case. A Snapshot-typed machine is
                // added only when none matches, so repeated journals for the same destination
                // reuse one machine.
                MachineData machine = Manager.ServiceMachines.Find(m => String.Compare(m.NetName, fillTask.DstServiceMachine.NetName, ignoreCase: true) == 0);
                if (machine == null)
                {
                    machine = fillTask.DstServiceMachine.Clone();
                    machine.Type = MachineType.Snapshot;
                    Manager.AddMachine(machine);
                }

                // The new task uses this service's own machine as source and the local entry as
                // destination, not the machines on the incoming task.
                _fillTask = new ServiceTask()
                {
                    TaskType = fillTask.TaskType,
                    TransferMethod = fillTask.TransferMethod,
                    SrcServiceMachine = Manager.ThisMachine,
                    DstServiceMachine = machine
                };
                
                Manager.AddServiceTask(_fillTask);

                UpdatePhase(ListenActivityPhase.ProcessingTakeSnapshotFinishObservation);
            }
            else
                UpdatePhase(ListenActivityPhase.Listening);
        }

        internal void StartProcessingFill()
        {
            UpdatePhase(ListenActivityPhase.ProcessingFill);
        }

        internal void FinishProcessingFill(bool success)
        {
            if (success)
            {
                // Precondition: FinishProcessingAcceptJournal must have set a fill task, since its
                // EndTime is written here.
                _fillTask.EndTime = DateTime.UtcNow;
                UpdatePhase(ListenActivityPhase.ProcessingFillFinish);
                _bSuccess = true;
            }
            else
                UpdatePhase(ListenActivityPhase.Failure);
        }

        internal void ProcessEnd()
        {
            // Releases the wait in Run; a manual-reset event stays set, so the release is
            // permanent.
            _endEvent.Set();
        }
    }
}
