using System;
using System.Threading.Tasks;
using Elretra.Pcmover.Contracts;

namespace Elretra.Pcmover.ClientEngine
{
    /// <summary>
    /// The client of one activity of an engine: starts it, or takes over one that already runs,
    /// stops it and follows its changes and progress. It is in its engine's ActivityClients from
    /// Start or Resume until its activity is done.
    /// </summary>
    public class ActivityClient
    {
        private readonly ActivityClients _clients;
        private readonly Func<int, ActivityInfo> _startActivity;
        private readonly Func<int, ActivityInfo> _stopActivity;

        /// <summary> The client of an activity of <paramref name="engine"/>'s service. </summary>
        public ActivityClient(PcmoverClientEngine engine)
            : this(engine.ActivityClients, h => engine.ControlInterface.StartActivity(h), h => engine.ControlInterface.StopActivity(h))
        {
        }

        /// <summary> The client of an activity in <paramref name="clients"/>, started and stopped through the two calls. </summary>
        protected ActivityClient(ActivityClients clients, Func<int, ActivityInfo> startActivity, Func<int, ActivityInfo> stopActivity)
        {
            _clients = clients;
            _startActivity = startActivity;
            _stopActivity = stopActivity;
        }

        /// <summary>
        /// The engine's handle of the activity; 0 until Start or Resume, and after a Start with an
        /// activity the engine could not create.
        /// </summary>
        public int Handle { get; private set; }

        public ActivityType ActivityType { get; private set; }

        /// <summary>
        /// Whether the activity is to be stopped when its client is cleaned up; discovery clears it.
        /// </summary>
        public bool StopInCleanup { get; set; } = true;

        /// <summary>
        /// True from Stop until the activity is done.
        /// </summary>
        public bool IsStopping { get; private set; }

        /// <summary> Called with the last state of the activity once the client has left its engine's clients. </summary>
        public event Action<ActivityInfo> AfterDeletedCallback;

        /// <summary>
        /// Takes the activity the engine created, joins the engine's clients and starts it; an
        /// activity that was not created (handle 0) is neither joined nor started.
        /// </summary>
        public void Start(ActivityInfo info)
        {
            Handle = info.Handle;
            ActivityType = info.Type;
            if (Handle == 0)
            {
                return;
            }
            _clients.Add(this);
            _startActivity(Handle);
        }

        /// <summary> Takes over an activity that already runs: joins the engine's clients without starting it. </summary>
        public void Resume(ActivityType type, ActivityInfo info)
        {
            Handle = info.Handle;
            ActivityType = type;
            _clients.Add(this);
        }

        /// <summary>
        /// Asks the engine to stop the activity. Every caller passes null for
        /// <paramref name="unused"/>, whose meaning the code does not show.
        /// </summary>
        public void Stop(object unused)
        {
            IsStopping = true;
            _stopActivity(Handle);
        }

        public bool ActivityDone(ActivityInfo info)
        {
            return info.IsDone;
        }

        public virtual void OnProgress(ActivityInfo activityInfo, ProgressInfo progressInfo)
        {
        }

        /// <summary>
        /// Once the activity is done the client leaves the engine's clients, before a subclass
        /// reacts, so that a new client of its type can start.
        /// </summary>
        public virtual Task OnActivityInfoChanged(ActivityInfo info)
        {
            if (ActivityDone(info))
            {
                _clients.Remove(this);
                AfterDeletedCallback?.Invoke(info);
            }
            return Task.CompletedTask;
        }
    }
}
