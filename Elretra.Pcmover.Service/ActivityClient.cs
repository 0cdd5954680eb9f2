namespace Elretra.Pcmover.Service
{
    /// <summary>
    /// The client of one activity of the in-process engine: the client engine's ActivityClient,
    /// whose activity this PcmoverEngine's manager starts and stops, in the engine's ActivityClients.
    /// </summary>
    public abstract class ActivityClient : ClientEngine.ActivityClient
    {
        protected readonly PcmoverEngine _engine;

        protected ActivityClient(PcmoverEngine engine, ActivityClientType type)
            : base(engine.ActivityClients, h => engine.Service.StartActivity(h), h => engine.Service.StopActivity(h))
        {
            _engine = engine;
            Type = type;
        }

        public ActivityClientType Type { get; }

        protected PcmoverManager Service { get { return _engine.Service; } }
    }
}
