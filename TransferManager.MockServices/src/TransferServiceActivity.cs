/*
 * Sender side of a simulated transfer. Run performs DoTransfer, which connects to the target's
 * listen activity and then sends the journal, driving the listener's accept-journal start and
 * finish. It then creates a fill task and runs the fill stages, driving the listener's fill start,
 * finish and end. Each step publishes a phase change. Failures store a reason and return false,
 * and the base Start maps that result to the final state.
 */
using System;
using System.Runtime.CompilerServices;
using Elretra.Pcmover.Contracts;

namespace TransferManager.MockServices
{
    public class TransferServiceActivity : TransferMethodServiceActivityBase, ITaskActivity, ITransferParametersActivity
    {
        /// <summary>
        /// Phase is written without lock(Info), and every call notifies monitors, so repeated or
        /// back-to-back phases each produce an update.
        /// </summary>
        private void UpdatePhase(TransferActivityPhase newPhase)
        {
            Info.Phase = (int)newPhase;
            NotifyActivityInfoChanged();
        }

        public ServiceTask ActivityServiceTask { get; private set; }

        public ServiceTask ActivityFillServiceTask { get; }

        public bool ActivityAllowUndo { get; }

        public TransferServiceActivity(MockPcmoverService service, ServiceTransferMethodData stm, ServiceTask fillServiceTask, bool allowUndo)
            : base(ActivityType.TransferActivity, service, stm)
        {
            ActivityAllowUndo = allowUndo;
            ActivityFillServiceTask = fillServiceTask;
        }

        /// <summary>
        /// Only records the reason. The base finally block turns a Working activity with a non-zero
        /// reason into Failed.
        /// </summary>
        private void SetFailure(TransferActivityFailureReason reason)
        {
            Info.FailureReason = (int)reason;
        }

        protected override void Run()
        {
            _bSuccess = DoTransfer();
        }

        private bool DoTransfer()
        {
            UpdatePhase(TransferActivityPhase.ConnectTo);
            if (!Connect()) // wait for ListenService with other side
            {
                // A cancelled connect stores no reason, so the base finally block reports it as
                // Cancelled.
                if (!_bCancel)
                {
                    SetFailure(TransferActivityFailureReason.ServiceNotFound);
                }
                return false;
            }
            UpdatePhase(TransferActivityPhase.ServicesConnected);
            UpdatePhase(TransferActivityPhase.JournalSend);

            if (!SendJournal())
            {
                return false;
            }
            UpdatePhase(TransferActivityPhase.ConnectTo);
            
            UpdatePhase(TransferActivityPhase.VanReceive);
            // The listener is prepared for fill feedback before ReceiveVan. On failure it is told
            // the fill did not succeed. On success ReceiveVan finishes the fill itself.
            _listenActivity.StartProcessingFill(); // setup to get feedback from fill on that side

            if (!ReceiveVan())
            {
                _listenActivity.FinishProcessingFill(false);
                return false;
            }
            return true;
        }

        private bool SendJournal()
        {
            UpdatePhase(TransferActivityPhase.JournalWait);

            _listenActivity.StartProcessingAcceptJournal(); // setup to create accept journal
            // Forty simulated seconds, 400 ms per step before SimulatorSpeed divides them.
            if (!RunProgressWithListenActivity(40000))
            {
                // False here means cancellation, since RunProgress only stops on cancel. The
                // listener then gets null instead of the fill task, and no failure reason is
                // stored.
                _listenActivity.FinishProcessingAcceptJournal(null);
                return false;
            }
            _listenActivity.FinishProcessingAcceptJournal(ActivityFillServiceTask);
            return true;
        }

        private bool ReceiveVan()
        {
            UpdatePhase(TransferActivityPhase.VanReceive);
            _listenActivity.StartProcessingFill(); // allows check for cancels and failures
            UpdatePhase(TransferActivityPhase.FillCreate);

            // add new (fill) task
            ServiceTask newTask = ActivityFillServiceTask.Clone();
            newTask.TaskType = PcmTaskType.Fill;
            Manager.AddServiceTask(newTask);
            ActivityServiceTask = newTask;

            UpdatePhase(TransferActivityPhase.FillCreateSent);

            // These progress runs only fail on cancel. Although a reason is stored, the state is
            // then Cancelling, and the base finally block overwrites the reason with Cancel.
            if (!RunProgressWithListenActivity(30000))
            {
                SetFailure(TransferActivityFailureReason.ServerErrorCreateFill);
                return false;
            }

            UpdatePhase(TransferActivityPhase.FillCreateDone);
            if (!RunProgressWithListenActivity(1000))
            {
                SetFailure(TransferActivityFailureReason.NotReceivedFinalFillChecksum);
                return false;
            }
            UpdatePhase(TransferActivityPhase.FillWaitCreateDone); 
            if (!RunProgressWithListenActivity(200000))
            {
                SetFailure(TransferActivityFailureReason.ExpectedFinalFillStatus);
                return false;
            }
            // The supplied fill task gets the same end time as its clone, so both records agree.
            ActivityServiceTask.EndTime = DateTime.UtcNow;
            ActivityFillServiceTask.EndTime = ActivityServiceTask.EndTime;
            _listenActivity.FinishProcessingFill(true);
            UpdatePhase(TransferActivityPhase.TransferStatusWait);
            // Twenty simulated seconds that a cancel cannot shorten. This runs after the fill is
            // already reported finished.
            SimulateDelayNoCancel(20000); // get volume images
            _listenActivity.ProcessEnd();
            UpdatePhase(TransferActivityPhase.TransferStatusDone);
            return true;
        }
    }
}
