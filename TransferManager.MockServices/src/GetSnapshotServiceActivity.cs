/*
 * Simulates taking a snapshot of a target machine through a transfer method. It connects, waits
 * until the listening side's inventory is complete, and runs a progress step. On success it
 * registers a Snapshot-typed copy of the listened machine with this manager. It relies on Connect,
 * _listenActivity and RunProgressWithListenActivity from TransferMethodServiceActivityBase.
 */
using Elretra.Pcmover.Contracts;
using System;
using System.Threading;

namespace TransferManager.MockServices
{
    public class GetSnapshotServiceActivity : TransferMethodServiceActivityBase, IMachineActivity
    {
        public MachineData ActivityServiceMachine { get; private set; }


        public GetSnapshotServiceActivity(MockPcmoverService manager, ServiceTransferMethodData stm) : base(ActivityType.GetSnapshot, manager, stm)
        {
        }



        private void UpdatePhase(GetSnapshotActivityPhase newPhase)
        {
            // A change is notified only when the phase differs, because the waiting loop sets
            // WaitingForInventoryFinish again every five seconds.
            if (Info.Phase != (int)newPhase)
            {
                Info.Phase = (int)newPhase;
                NotifyActivityInfoChanged();
            }
        }


        private void SetFailure(GetSnapshotActivityFailureReason reason)
        {
            Info.FailureReason = (int)reason;
        }


        private bool GetSnapshot()
        {
            UpdatePhase(GetSnapshotActivityPhase.ConnectingToTargetMachine);
            if (!Connect())
            {
                // No failure reason is recorded when the failed connect follows a cancellation, so
                // a cancel is not reported as a connection failure.
                if (!_bCancel)
                    SetFailure(GetSnapshotActivityFailureReason.ConnectionFailure);
                return false;
            }

            if (_bCancel) return false;

            UpdatePhase(GetSnapshotActivityPhase.CreatingObservationPoints);

            if (_bCancel) return false;


            UpdatePhase(GetSnapshotActivityPhase.StartingObservations);
            // StartProcessingTakeSnapshot returns false until the listener's manager reports
            // FullInventory. This loop polls every 5 seconds with no time limit and leaves only
            // when the listener is ready or the activity is cancelled.
            while (!_listenActivity.StartProcessingTakeSnapshot())
            {
                if (_bCancel) return false; // We may have been waiting for inventory and have been cancelled

                UpdatePhase(GetSnapshotActivityPhase.WaitingForInventoryFinish);

                Thread.Sleep(5000); // Just wait 5 seconds

                if (_bCancel) return false; // We may have been waiting for inventory and have been cancelled
            }

            if (_bCancel) return false;

            UpdatePhase(GetSnapshotActivityPhase.ReceivingSnapshot);

            bool success = RunProgressWithListenActivity(10000);

            // The listener is told the outcome either way; on failure it goes back to Listening.
            _listenActivity.FinishProcessingTakeSnapshot(success);
            if (success)
            {
                // The listener's machine is retyped as Snapshot and added to this activity's
                // manager, where ActivityServiceMachine exposes it.
                ActivityServiceMachine = _listenActivity.Manager.ThisMachine.Clone();
                ActivityServiceMachine.Type = MachineType.Snapshot;
                Manager.AddMachine(ActivityServiceMachine);
            }

            return success;
        }

        protected override void Run()
        {
            _bSuccess = GetSnapshot();
        }
    }
}
