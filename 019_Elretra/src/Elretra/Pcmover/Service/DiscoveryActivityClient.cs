using Elretra.Pcmover.Contracts;
using Microsoft.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Elretra.Pcmover.Service
{
    /// <summary>
    /// This class is for doing a Discovery Activity.
    /// </summary>
    public class DiscoveryActivityClient : ActivityClient
    {
        public bool RestartAfterStop { get; set; }

        public DiscoveryActivityClient(PcmoverEngine engine)
            :base(engine, ActivityClientType.Discovery)
        {
            StopInCleanup = false;
        }

        public void Start(int timeout)
        {
            // The discovery transfer methods are created once and kept on the engine, so every
            // later Start reuses the same handles.
            if (this._engine._discoveryTransferMethodHandles == null)
            {                
                this._engine._discoveryTransferMethodHandles = this.Service.CreateDiscoveryTransferMethods();
            }

            // The machine label passed here is fixed, so the peer always sees this machine under
            // that same name.
            Start(this.Service.CreateDiscoveryActivity(_engine._discoveryTransferMethodHandles, timeout, "XP MACHINE"));
        }

        public override void OnProgress(ActivityInfo activityInfo, ProgressInfo progressInfo)
        {
        }

        public override async Task OnActivityInfoChanged(ActivityInfo info)
        {
            await base.OnActivityInfoChanged(info);
            if (ActivityDone(info) && RestartAfterStop)
            {
                _engine.StartDiscovery();
                // RestartAfterStop is cleared only after the new discovery has been started, so it
                // triggers one restart per request and must be set again for another.
                RestartAfterStop = false;
            }
        }
    }
}
