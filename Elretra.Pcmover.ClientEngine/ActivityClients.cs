/*
 * Holds the activity clients of one engine and passes the service's progress and state changes to
 * the client whose handle matches the activity. Every access to the list locks it.
 */
using Elretra.Pcmover.Contracts;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Elretra.Pcmover.ClientEngine
{
    /// <summary>
    /// The activity clients of one engine, found by their type or by their activity's handle.
    /// </summary>
    public class ActivityClients
    {
        private readonly List<ActivityClient> _clients = new List<ActivityClient>();

        public T FindByType<T>() where T : ActivityClient
        {
            lock (_clients)
            {
                // Returns the first client of that type or of a type derived from it, or null when
                // there is none.
                return _clients.OfType<T>().FirstOrDefault();
            }
        }

        internal void Add(ActivityClient client)
        {
            lock (_clients)
            {
                _clients.Add(client);
            }
        }

        internal void Remove(ActivityClient client)
        {
            lock (_clients)
            {
                _clients.Remove(client);
            }
        }

        /// <summary>
        /// Passes the progress to the client of its activity; false when there is none.
        /// </summary>
        public bool OnProgress(ActivityInfo activityInfo, ProgressInfo progressInfo)
        {
            var client = Find(activityInfo.Handle);
            if (client == null)
            {
                return false;
            }
            client.OnProgress(activityInfo, progressInfo);
            return true;
        }

        public Task OnActivityInfoChanged(ActivityInfo activityInfo)
        {
            var client = Find(activityInfo.Handle);
            // An activity with no client, such as one this engine neither started nor took over,
            // gets a completed task.
            return client == null ? Task.CompletedTask : client.OnActivityInfoChanged(activityInfo);
        }

        private ActivityClient Find(int handle)
        {
            lock (_clients)
            {
                // If two clients share a handle, only the one added first is found.
                return _clients.FirstOrDefault(c => c.Handle == handle);
            }
        }
    }
}
