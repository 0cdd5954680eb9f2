using Elretra.Pcmover.Contracts;
using System.Threading.Tasks;

namespace Elretra.Pcmover.Service
{
    /// <summary>
    /// The client of one engine activity: starts it, stops it and follows its changes and progress.
    /// It is in its engine's ActivityClients from Start until its activity is done.
    /// </summary>
    public abstract class ActivityClient
    {
        protected readonly PcmoverEngine _engine;

        protected ActivityClient(PcmoverEngine engine, ActivityClientType type)
        {
            _engine = engine;
            Type = type;
        }

        public ActivityClientType Type { get; }

        /// <summary>
        /// The engine's handle of the activity; 0 until Start.
        /// </summary>
        public int Handle { get; private set; }

        /// <summary>
        /// Whether the activity is to be stopped when its client is cleaned up; discovery clears it.
        /// </summary>
        public bool StopInCleanup { get; set; } = true;

        /// <summary>
        /// True from Stop until the activity is done.
        /// </summary>
        public bool IsStopping { get; private set; }

        protected PcmoverManager Service { get { return _engine.Service; } }

        /// <summary>
        /// Takes the activity the engine created, joins the engine's clients and starts it.
        /// </summary>
        protected void Start(ActivityInfo info)
        {
            Handle = info.Handle;
            _engine.ActivityClients.Add(this);
            Service.StartActivity(Handle);
        }

        /// <summary>
        /// Asks the engine to stop the activity. Every caller passes null for
        /// <paramref name="unused"/>, whose meaning the code does not show.
        /// </summary>
        public void Stop(object unused)
        {
            IsStopping = true;
            Service.StopActivity(Handle);
        }

        public bool ActivityDone(ActivityInfo info)
        {
            return info.IsDone;
        }

        public abstract void OnProgress(ActivityInfo activityInfo, ProgressInfo progressInfo);

        /// <summary>
        /// Once the activity is done the client leaves the engine's clients, before a subclass
        /// reacts, so that a new client of its type can start.
        /// </summary>
        public virtual Task OnActivityInfoChanged(ActivityInfo info)
        {
            if (ActivityDone(info))
            {
                _engine.ActivityClients.Remove(this);
            }
            return Task.CompletedTask;
        }
    }
}
