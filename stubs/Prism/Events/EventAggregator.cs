// Stand-in for Prism 6 (Prism.Core), which no registry serves: only the members the tree calls.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Prism.Events
{
    /// <summary> Hands out one instance of each event type, shared by publishers and subscribers. </summary>
    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    /// <summary>
    /// The event hub. The synchronization context of the thread that creates it (the UI thread in a WPF
    /// program) is the one <see cref="ThreadOption.UIThread"/> subscribers are called on.
    /// </summary>
    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> _events = new Dictionary<Type, EventBase>();
        private readonly SynchronizationContext _syncContext = SynchronizationContext.Current;

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (_events)
            {
                if (!_events.TryGetValue(typeof(TEventType), out EventBase found))
                {
                    found = new TEventType { SynchronizationContext = _syncContext };
                    _events[typeof(TEventType)] = found;
                }
                return (TEventType)found;
            }
        }
    }
}
