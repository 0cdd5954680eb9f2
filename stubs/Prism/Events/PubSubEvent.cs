// Stand-in for Prism 6 (Prism.Core), which no registry serves: only the members the tree calls.
using System;

namespace Prism.Events
{
    /// <summary> An event without payload. </summary>
    public class PubSubEvent : EventBase
    {
        /// <summary> Subscribes on the publisher's thread, holding the subscriber weakly. </summary>
        public SubscriptionToken Subscribe(Action action) => Subscribe(action, ThreadOption.PublisherThread);

        /// <summary> Subscribes on the given thread, holding the subscriber weakly. </summary>
        public SubscriptionToken Subscribe(Action action, ThreadOption threadOption) => Subscribe(action, threadOption, false);

        public virtual SubscriptionToken Subscribe(Action action, ThreadOption threadOption, bool keepSubscriberReferenceAlive) =>
            InternalSubscribe(action, threadOption, keepSubscriberReferenceAlive);

        public virtual void Publish() => InternalPublish(subscriber => ((Action)subscriber)());

        /// <summary> Ends every subscription of this subscriber. </summary>
        public virtual void Unsubscribe(Action subscriber) => InternalUnsubscribe(subscriber);
    }

    /// <summary> An event that carries a payload of type <typeparamref name="TPayload"/>. </summary>
    public class PubSubEvent<TPayload> : EventBase
    {
        /// <summary> Subscribes on the publisher's thread, holding the subscriber weakly. </summary>
        public SubscriptionToken Subscribe(Action<TPayload> action) => Subscribe(action, ThreadOption.PublisherThread);

        /// <summary> Subscribes on the given thread, holding the subscriber weakly. </summary>
        public SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption) => Subscribe(action, threadOption, false);

        public virtual SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption, bool keepSubscriberReferenceAlive) =>
            InternalSubscribe(action, threadOption, keepSubscriberReferenceAlive);

        public virtual void Publish(TPayload payload) => InternalPublish(subscriber => ((Action<TPayload>)subscriber)(payload));

        /// <summary> Ends every subscription of this subscriber. </summary>
        public virtual void Unsubscribe(Action<TPayload> subscriber) => InternalUnsubscribe(subscriber);
    }
}
