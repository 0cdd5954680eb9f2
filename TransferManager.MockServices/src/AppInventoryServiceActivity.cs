/*
 * Simulates an application inventory on one machine by stepping through phases until it reaches
 * the depth asked for in AmountToDo. Each phase publishes a phase number, runs a progress step
 * scaled by tmpComputerSpeed, and then raises AmountCompleted. For a source machine each rise is
 * copied to the manager, and ListenServiceActivity.StartProcessingTakeSnapshot reads that copy to
 * decide whether a snapshot may start.
 */
using Elretra.Pcmover.Contracts;
using System;

namespace TransferManager.MockServices
{
    public class AppInventoryServiceActivity : ServiceActivity, IMachineActivity
    {
        private AppInventoryAmount _amountCompleted = AppInventoryAmount.NoInventory;


        public MachineData ActivityServiceMachine { get; }
        public AppInventoryAmount AmountCompleted
        {
            get => _amountCompleted;
            // The setter copies the value to Manager.AmountCompleted only for a source machine, so
            // other machine types never change the manager's value.
            private set
            {
                _amountCompleted = value;
                
                if (ActivityServiceMachine.Type == MachineType.Source)
                    Manager.AmountCompleted = value;
            }
        }
        public AppInventoryAmount AmountToDo = AppInventoryAmount.FullInventory;



        public AppInventoryServiceActivity(MockPcmoverService manager, MachineData serviceMachine, AppInventoryAmount amount): base(ActivityType.AppInventory, manager)
        {
            ActivityServiceMachine = serviceMachine;
            AmountToDo = amount;
            // Going through the setter resets the manager's value to NoInventory for a source
            // machine, so each new run starts from none.
            AmountCompleted = AppInventoryAmount.NoInventory;
        }



        private void UpdatePhase(AppInventoryActivityPhase newPhase)
        {
            Info.Phase = (int)newPhase;
            NotifyActivityInfoChanged();
        }


        protected override void Run()
        {
            // Success is set before any work, so stopping early, at the requested depth or when
            // RunProgress returns false, still leaves _bSuccess true.
            _bSuccess = true;

            if (AmountToDo == AppInventoryAmount.NoInventory)
                return;

            UpdatePhase(AppInventoryActivityPhase.InventoryUsers);
            if (!RunProgress(tmpComputerSpeed * 100))
                return;
            AmountCompleted = AppInventoryAmount.InventoryUsers;

            if (AmountToDo == AppInventoryAmount.InventoryUsers)
                return;
            
            UpdatePhase(AppInventoryActivityPhase.InventoryAppData);
            if (!RunProgress(tmpComputerSpeed * 300))
                return;
            
            // No level is recorded between the app data and add-application phases;
            // ApplicationInventory is reached only after both. Example: AmountToDo =
            // ApplicationInventory runs steps of 100, 300 and 30 times tmpComputerSpeed, then
            // stops.
            UpdatePhase(AppInventoryActivityPhase.AddApplication);
            if (!RunProgress(tmpComputerSpeed * 30))
                return;

            AmountCompleted = AppInventoryAmount.ApplicationInventory;

            if (AmountToDo == AppInventoryAmount.ApplicationInventory)
                return;

            UpdatePhase(AppInventoryActivityPhase.InventorySystemSettings);
            if (!RunProgress(tmpComputerSpeed * 100))
                return;
            AmountCompleted = AppInventoryAmount.FullInventory;
        }
    }
}
