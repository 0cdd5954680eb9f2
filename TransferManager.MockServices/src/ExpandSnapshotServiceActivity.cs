/*
 * Simulates snapshot expansion for one machine. The constructor keeps only the machine, and Run
 * reports success and publishes the RunningExpansion phase at once, with no delay.
 */
using Elretra.Pcmover.Contracts;

namespace TransferManager.MockServices
{
    public class ExpandSnapshotServiceActivity : ServiceActivity, IMachineActivity
    {
        public MachineData ActivityServiceMachine { get; }


        public ExpandSnapshotServiceActivity(MockPcmoverService manager, ItemType itemType, bool regularUsersOnly, bool expandGlobalCategories, MachineData serviceMachine):
            base(ActivityType.ExpandSnapshot, manager)
        {
            ActivityServiceMachine = serviceMachine;
        }





        private void UpdatePhase(ExpandSnapshotActivityPhase newPhase, string message = null)
        {
            // Phase and message are written under one lock on Info, so readers that also lock Info
            // see them change together.
            lock(Info)
            {
                Info.Phase = (int)newPhase;
                Info.Message = message;
            }

            NotifyActivityInfoChanged();
        }


        protected override void Run()
        {
            _bSuccess = true;
            UpdatePhase(ExpandSnapshotActivityPhase.RunningExpansion);
        }
    }
}
