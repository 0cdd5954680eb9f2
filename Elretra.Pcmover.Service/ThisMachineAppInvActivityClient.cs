using Elretra.Pcmover.Contracts;
using System.Threading.Tasks;

namespace Elretra.Pcmover.Service
{
    /// <summary>
    /// This class is for doing the App Inventory Activity of this machine.
    /// </summary>
    public class ThisMachineAppInvActivityClient : ActivityClient
    {
        public ThisMachineAppInvActivityClient(PcmoverEngine engine)
            :base(engine, ActivityClientType.ThisMachineAppInventory)
        {
        }

        public void Start(int machineHandle, AppInventoryAmount amount)
        {
            Start(this.Service.CreateAppInventoryActivity(machineHandle, amount));
        }

        public override void OnProgress(ActivityInfo activityInfo, ProgressInfo progressInfo)
        {
            _engine.AppInventoryProgress(progressInfo);
        }

        /// <summary>
        /// When the activity ends, the amount the engine completed is recorded on the engine.
        /// </summary>
        public override async Task OnActivityInfoChanged(ActivityInfo info)
        {
            await base.OnActivityInfoChanged(info);
            if (ActivityDone(info))
            {
                _engine._thisAppInvAmountComplete = Service.GetAppInventoryActivityStatus(Handle).Completed;
            }
        }
    }
}
