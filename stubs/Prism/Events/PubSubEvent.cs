// Stand-in for Prism (Prism.Events.PubSubEvent), written for the POS program.
using System;

namespace Prism.Events
{
    /// <summary>
    /// An event without a payload. Publish calls every live subscriber synchronously on the
    /// publisher's thread.
    /// </summary>
    public class PubSubEvent : EventBase
    {
        public void Subscribe(Action action) => AddSubscription(action);

        public void Publish()
        {
            foreach (var subscriber in GetLiveSubscribers())
                ((Action)subscriber)();
        }
    }
}
