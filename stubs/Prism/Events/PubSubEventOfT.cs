// Stand-in for Prism (Prism.Events.PubSubEvent<TPayload>), written for the POS program.
using System;

namespace Prism.Events
{
    /// <summary>
    /// An event carrying a payload. Publish calls every live subscriber with it, synchronously on
    /// the publisher's thread.
    /// </summary>
    public class PubSubEvent<TPayload> : EventBase
    {
        public void Subscribe(Action<TPayload> action) => AddSubscription(action);

        public void Publish(TPayload payload)
        {
            foreach (var subscriber in GetLiveSubscribers())
                ((Action<TPayload>)subscriber)(payload);
        }
    }
}
