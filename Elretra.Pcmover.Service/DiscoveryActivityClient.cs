using Elretra.Pcmover.Contracts;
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

        /// <summary>
        /// The id the discovery was started with, kept for its restart.
        /// </summary>
        public string DiscoveryId { get; private set; }

        public void Start(int timeout, string discoveryId)
        {
            DiscoveryId = discoveryId;
            // The discovery transfer methods are created once and kept on the engine, so every
            // later Start reuses the same handles.
            if (this._engine._discoveryTransferMethodHandles == null)
            {                
                this._engine._discoveryTransferMethodHandles = this.Service.CreateDiscoveryTransferMethods();
            }

            // The caller's discovery id is passed, the same one its listen activity gets, so that
            // the two join.
            Start(this.Service.CreateDiscoveryActivity(_engine._discoveryTransferMethodHandles, timeout, discoveryId));
        }

        public override void OnProgress(ActivityInfo activityInfo, ProgressInfo progressInfo)
        {
        }

        public override async Task OnActivityInfoChanged(ActivityInfo info)
        {
            await base.OnActivityInfoChanged(info);
            if (ActivityDone(info) && RestartAfterStop)
            {
                _engine.StartDiscovery(DiscoveryId);
                // RestartAfterStop is cleared only after the new discovery has been started, so it
                // triggers one restart per request and must be set again for another.
                RestartAfterStop = false;
            }
        }
    }
}
