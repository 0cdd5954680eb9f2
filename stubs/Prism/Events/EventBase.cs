// Stand-in for Prism 6 (Prism.Core), which no registry serves: only the members the tree calls.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Prism.Events
{
    /// <summary> The thread a subscriber is called on. </summary>
    public enum ThreadOption
    {
        /// <summary> The publisher's thread, before Publish returns. </summary>
        PublisherThread,
        /// <summary> The UI thread, posted through the aggregator's synchronization context (the publisher's thread when it has none). </summary>
        UIThread,
        /// <summary> A thread-pool thread. </summary>
        BackgroundThread
    }

    /// <summary> Names one subscription, so it can be removed. </summary>
    public class SubscriptionToken
    {
    }

    /// <summary>
    /// The subscriber list of one event. A subscriber is held weakly unless it asked to be kept alive: the
    /// subscription ends by itself once the subscriber's target is collected.
    /// </summary>
    public abstract class EventBase
    {
        private readonly List<Subscription> _subscriptions = new List<Subscription>();

        /// <summary> Where <see cref="ThreadOption.UIThread"/> subscribers run; set by the aggregator. </summary>
        public SynchronizationContext SynchronizationContext { get; set; }

        /// <summary> Ends the subscription the token names. </summary>
        public virtual void Unsubscribe(SubscriptionToken token)
        {
            lock (_subscriptions)
            {
                _subscriptions.RemoveAll(s => s.Token == token);
            }
        }

        protected SubscriptionToken InternalSubscribe(Delegate subscriber, ThreadOption threadOption, bool keepSubscriberReferenceAlive)
        {
            if (subscriber == null) throw new ArgumentNullException(nameof(subscriber));
            var subscription = new Subscription(subscriber, threadOption, keepSubscriberReferenceAlive);
            lock (_subscriptions)
            {
                _subscriptions.Add(subscription);
            }
            return subscription.Token;
        }

        protected void InternalUnsubscribe(Delegate subscriber)
        {
            lock (_subscriptions)
            {
                _subscriptions.RemoveAll(s => s.Matches(subscriber));
            }
        }

        /// <summary> Calls every live subscriber through <paramref name="invoke"/>, each on its chosen thread. </summary>
        protected void InternalPublish(Action<Delegate> invoke)
        {
            var targets = new List<KeyValuePair<Delegate, ThreadOption>>();
            lock (_subscriptions)
            {
                // Subscriptions whose target was collected are dropped here.
                _subscriptions.RemoveAll(s =>
                {
                    Delegate target = s.GetDelegate();
                    if (target == null) return true;
                    targets.Add(new KeyValuePair<Delegate, ThreadOption>(target, s.ThreadOption));
                    return false;
                });
            }

            foreach (var target in targets)
            {
                Delegate subscriber = target.Key;
                switch (target.Value)
                {
                    case ThreadOption.BackgroundThread:
                        Task.Run(() => invoke(subscriber));
                        break;
                    case ThreadOption.UIThread when SynchronizationContext != null:
                        SynchronizationContext.Post(_ => invoke(subscriber), null);
                        break;
                    default:
                        invoke(subscriber);
                        break;
                }
            }
        }

        /// <summary> One subscriber: the delegate itself, or its method and a weak reference to its target. </summary>
        private class Subscription
        {
            private readonly Delegate _strong;
            private readonly WeakReference _target;
            private readonly MethodInfo _method;
            private readonly Type _delegateType;

            public Subscription(Delegate subscriber, ThreadOption threadOption, bool keepAlive)
            {
                ThreadOption = threadOption;
                // A static method has no target to hold weakly.
                if (keepAlive || subscriber.Target == null)
                {
                    _strong = subscriber;
                }
                else
                {
                    _target = new WeakReference(subscriber.Target);
                    _method = subscriber.Method;
                    _delegateType = subscriber.GetType();
                }
            }

            public SubscriptionToken Token { get; } = new SubscriptionToken();

            public ThreadOption ThreadOption { get; }

            /// <summary> The subscriber, or null once its target was collected. </summary>
            public Delegate GetDelegate()
            {
                if (_strong != null) return _strong;
                object target = _target.Target;
                return target == null ? null : Delegate.CreateDelegate(_delegateType, target, _method);
            }

            public bool Matches(Delegate subscriber)
            {
                if (_strong != null) return _strong.Equals(subscriber);
                return _method.Equals(subscriber.Method) && ReferenceEquals(_target.Target, subscriber.Target);
            }
        }
    }
}
