// Stand-in for Prism (Prism.Events.EventAggregator), written for the POS program.
using System;
using System.Collections.Generic;

namespace Prism.Events
{
    /// <summary>
    /// Creates each event type on first request and returns that same instance afterwards. The
    /// application registers one EventAggregator as a singleton.
    /// </summary>
    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> events = new Dictionary<Type, EventBase>();

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (events)
            {
                if (!events.TryGetValue(typeof(TEventType), out var existing))
                {
                    existing = new TEventType();
                    events.Add(typeof(TEventType), existing);
                }
                return (TEventType)existing;
            }
        }
    }
}
