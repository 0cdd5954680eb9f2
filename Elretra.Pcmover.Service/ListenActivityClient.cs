/*
 * Starts a listen activity by creating a fresh transfer method handle for each requested method,
 * storing them on the engine and passing them with the discovery id to the service. SSL and
 * network methods get the password first.
 */
using Elretra.Pcmover.Contracts;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Elretra.Pcmover.Service
{
    /// <summary>
    /// This class is for doing a Listen Activity.
    /// </summary>
    public class ListenActivityClient : ActivityClient
    {
        public ListenActivityClient(PcmoverEngine engine)
            :base(engine, ActivityClientType.Listen)
        {

        }

        public void Start(List<TransferMethodEnum> tms, string discoveryId, string password)
        {
            // The engine's old handles are deleted before the list is replaced.
            _engine.DeleteListenTransferMethodHandles();
            _engine._listenTransferMethodHandles = new List<int>();

            foreach (var tm in tms)
            {
                int h = this.Service.CreateTransferMethod(tm);
                // A zero handle ends Start at once. Handles made so far stay on the engine and no
                // activity starts.
                if (h == 0)
                {
                    return;
                }
                if (tm == TransferMethodEnum.SSL || tm == TransferMethodEnum.Network)
                {
                    // A null password leaves the method's network info unset.
                    if (password != null)
                    {
                        NetworkTransferMethodInfo info = new NetworkTransferMethodInfo();
                        info.Password = password;
                        Service.SetNetworkTransferMethodInfo(h, info);
                    }
                }
                this._engine._listenTransferMethodHandles.Add(h);
            }

            Start(this.Service.CreateListenActivity(_engine._listenTransferMethodHandles, discoveryId));
        }

        public override void OnProgress(ActivityInfo activityInfo, ProgressInfo progressInfo)
        {
        }

        public override async Task OnActivityInfoChanged(ActivityInfo info)
        {
            await base.OnActivityInfoChanged(info);
        }
    }
}
