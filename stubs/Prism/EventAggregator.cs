// Stand-in for Prism's event aggregator (Microsoft.Practices.Prism.Events): one event object per type, Publish calls the subscribers.
using System;
using System.Collections.Generic;

namespace Microsoft.Practices.Prism.Events
{
    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> events = new Dictionary<Type, EventBase>();

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (events)
            {
                if (!events.TryGetValue(typeof(TEventType), out var e))
                {
                    events[typeof(TEventType)] = e = new TEventType();
                }
                return (TEventType)e;
            }
        }
    }

    public abstract class EventBase
    {
    }

    public class CompositePresentationEvent<TPayload> : EventBase
    {
        private readonly List<Action<TPayload>> subscribers = new List<Action<TPayload>>();

        /// <summary>
        /// Keeps a strong reference and returns nothing, unlike Prism, which by default holds a
        /// weak reference and returns a SubscriptionToken.
        /// </summary>
        public void Subscribe(Action<TPayload> action)
        {
            lock (subscribers) subscribers.Add(action);
        }

        public void Publish(TPayload payload)
        {
            Action<TPayload>[] current;
            lock (subscribers) current = subscribers.ToArray();
            foreach (var action in current) action(payload);
        }
    }
}
