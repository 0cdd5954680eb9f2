using Elretra.Pcmover.Contracts;

namespace TransferManager.MockServices
{
    /// <summary>
    /// The BuildChangeLists activity has the service build change lists for all the tasks included in that parameter. Change lists are built only once. Once built, later calls do nothing.
    /// </summary>
    public class BuildChangeListsServiceActivity : ServiceActivity, ITaskActivity
    {
        public ServiceTask ActivityServiceTask { get; }


        public BuildChangeListsServiceActivity(MockPcmoverService service, ServiceTask serviceTask): base(ActivityType.BuildChangeLists, service) 
        {
            ActivityServiceTask = serviceTask;
        }



        private void UpdatePhase(BuildChangeListsActivityPhase newPhase)
        {
            Info.Phase = (int)newPhase;
            NotifyActivityInfoChanged();
        }


        protected override void Run()
        {
            // Change lists are built once per task, and a repeat run succeeds at once.
            if (ActivityServiceTask.HasBuiltChangeLists)
            {
                _bSuccess = true;
                return;
            }

            // Stays false if a delay or the progress run is cancelled before processing finishes.
            _bSuccess = false;

            UpdatePhase(BuildChangeListsActivityPhase.BuildingChangeLists);
            if (!SimulateDelay(tmpComputerSpeed * 10))
                return;


            UpdatePhase(BuildChangeListsActivityPhase.ProcessingItems);
            if (!RunProgress(tmpComputerSpeed * 1000))
                return;

            // Success is set before the final delay, so cancelling that delay still counts as
            // success.
            _bSuccess = true;

            SimulateDelay(tmpComputerSpeed * 200);
            
            // The flag is set only after the whole run, so a cancelled run builds again next time.
            ActivityServiceTask.HasBuiltChangeLists = true;
        }
    }
}
