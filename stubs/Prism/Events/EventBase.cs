// Stand-in for Prism (Prism.Events.EventBase), written for the POS program.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Prism.Events
{
    /// <summary>
    /// Keeps the subscribers of one event. A subscriber's object is held only weakly, so a view
    /// model that subscribed with one of its methods can still be collected once nothing else uses
    /// it; its subscription then ends by itself. Static methods are held strongly. A lambda that
    /// captures local variables belongs to a hidden object only the subscription refers to, so it
    /// ends at the next collection: subscribe with methods of objects that stay alive.
    /// </summary>
    public abstract class EventBase
    {
        private readonly List<Subscription> subscriptions = new List<Subscription>();

        protected void AddSubscription(Delegate action)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action));

            lock (subscriptions)
            {
                foreach (var single in action.GetInvocationList())
                    subscriptions.Add(new Subscription(single));
            }
        }

        /// <summary>
        /// Returns the delegates of the live subscribers, in subscription order, and forgets those
        /// whose objects have been collected. Publishing then calls them outside the lock, on the
        /// publisher's thread.
        /// </summary>
        protected List<Delegate> GetLiveSubscribers()
        {
            var live = new List<Delegate>();
            lock (subscriptions)
            {
                for (var i = subscriptions.Count - 1; i >= 0; i--)
                {
                    var action = subscriptions[i].GetAction();
                    if (action == null)
                        subscriptions.RemoveAt(i);
                    else
                        live.Insert(0, action);
                }
            }
            return live;
        }

        private sealed class Subscription
        {
            private readonly Delegate staticAction;
            private readonly WeakReference target;
            private readonly MethodInfo method;
            private readonly Type delegateType;

            public Subscription(Delegate action)
            {
                if (action.Target == null)
                {
                    staticAction = action;
                    return;
                }
                target = new WeakReference(action.Target);
                method = action.Method;
                delegateType = action.GetType();
            }

            public Delegate GetAction()
            {
                if (staticAction != null)
                    return staticAction;

                var alive = target.Target;
                return alive == null ? null : Delegate.CreateDelegate(delegateType, alive, method);
            }
        }
    }
}
