// Stand-in for Prism 4 (Microsoft.Practices.Prism.Events: event aggregator and events), written from this program's callers.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Windows.Threading;

namespace Microsoft.Practices.Prism.Events
{
    public enum ThreadOption
    {
        PublisherThread,
        UIThread,
        BackgroundThread
    }

    public sealed class SubscriptionToken
    {
        /// <summary>
        /// The token cannot be created outside this assembly here, unlike Prism, whose
        /// SubscriptionToken has a public constructor; here tokens are matched by reference.
        /// </summary>
        internal SubscriptionToken() { }
    }

    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    /// <summary>Hands out one event instance per event type.</summary>
    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> events = new Dictionary<Type, EventBase>();
        private readonly Dispatcher uiDispatcher;

        public EventAggregator()
        {
            uiDispatcher = UiDispatcher.Capture();
        }

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (events)
            {
                EventBase existing;
                if (!events.TryGetValue(typeof(TEventType), out existing))
                {
                    existing = new TEventType();
                    existing.UIDispatcher = uiDispatcher;
                    events.Add(typeof(TEventType), existing);
                }
                return (TEventType)existing;
            }
        }
    }

    /// <summary>Keeps the subscriptions of one event; the typed part lives in CompositePresentationEvent.</summary>
    public abstract class EventBase
    {
        internal interface ISubscription
        {
            SubscriptionToken Token { get; }
            /// <summary>Returns the call to run for this publish; dead is set when the subscriber was collected.</summary>
            Action GetDelivery(object payload, out bool dead);
        }

        private readonly List<ISubscription> subscriptions = new List<ISubscription>();

        /// <summary>The dispatcher that ThreadOption.UIThread subscribers are called through (set by the aggregator).</summary>
        internal Dispatcher UIDispatcher { get; set; }

        internal SubscriptionToken AddSubscription(ISubscription subscription)
        {
            lock (subscriptions) subscriptions.Add(subscription);
            return subscription.Token;
        }

        /// <summary>Removes the first subscription that matches.</summary>
        internal void RemoveSubscription(Predicate<ISubscription> match)
        {
            lock (subscriptions)
            {
                int index = subscriptions.FindIndex(match);
                if (index >= 0) subscriptions.RemoveAt(index);
            }
        }

        internal void Deliver(object payload)
        {
            var deliveries = new List<Action>();
            lock (subscriptions)
            {
                var gone = new List<ISubscription>();
                foreach (ISubscription subscription in subscriptions)
                {
                    bool dead;
                    Action delivery = subscription.GetDelivery(payload, out dead);
                    if (dead) gone.Add(subscription);
                    else if (delivery != null) deliveries.Add(delivery);
                }
                subscriptions.RemoveAll(gone.Contains);
            }
            // Handlers run outside the lock, so they may subscribe or unsubscribe.
            foreach (Action delivery in deliveries) delivery();
        }

        public virtual void Unsubscribe(SubscriptionToken token)
        {
            RemoveSubscription(s => s.Token == token);
        }
    }

    public class CompositePresentationEvent<TPayload> : EventBase
    {
        /// <summary>Holds a delegate strongly, or only weakly through its target.</summary>
        private sealed class DelegateReference<TDelegate> where TDelegate : class
        {
            private readonly TDelegate strong;
            private readonly WeakReference weakTarget;
            private readonly MethodInfo method;
            private readonly bool isStatic;

            public DelegateReference(TDelegate target, bool keepAlive)
            {
                var d = (Delegate)(object)target;
                method = d.Method;
                if (keepAlive) strong = target;
                else if (d.Target == null) isStatic = true;
                else weakTarget = new WeakReference(d.Target);
            }

            public TDelegate Get()
            {
                if (strong != null) return strong;
                if (isStatic) return (TDelegate)(object)Delegate.CreateDelegate(typeof(TDelegate), method);
                object target = weakTarget.Target;
                return target == null ? null : (TDelegate)(object)Delegate.CreateDelegate(typeof(TDelegate), target, method);
            }

            public bool Refers(Delegate d)
            {
                if (strong != null) return ((Delegate)(object)strong).Equals(d);
                if (!Equals(method, d.Method)) return false;
                return isStatic ? d.Target == null : ReferenceEquals(weakTarget.Target, d.Target);
            }
        }

        private sealed class Subscription : ISubscription
        {
            private readonly CompositePresentationEvent<TPayload> owner;
            private readonly DelegateReference<Action<TPayload>> action;
            private readonly DelegateReference<Predicate<TPayload>> filter;
            private readonly ThreadOption threadOption;

            public Subscription(CompositePresentationEvent<TPayload> owner, Action<TPayload> action, ThreadOption threadOption,
                                bool keepAlive, Predicate<TPayload> filter)
            {
                this.owner = owner;
                this.action = new DelegateReference<Action<TPayload>>(action, keepAlive);
                this.filter = filter == null ? null : new DelegateReference<Predicate<TPayload>>(filter, keepAlive);
                this.threadOption = threadOption;
                Token = new SubscriptionToken();
            }

            public SubscriptionToken Token { get; private set; }

            public bool Refers(Action<TPayload> subscriber) { return action.Refers(subscriber); }

            public Action GetDelivery(object payload, out bool dead)
            {
                Action<TPayload> handler = action.Get();
                Predicate<TPayload> accept = filter == null ? null : filter.Get();
                dead = handler == null || (filter != null && accept == null);
                if (dead) return null;
                var value = (TPayload)payload;
                return () =>
                {
                    // The filter runs on the publisher's thread, the handler where the subscriber asked.
                    if (accept != null && !accept(value)) return;
                    switch (threadOption)
                    {
                        case ThreadOption.UIThread:
                            // UIDispatcher is set only by EventAggregator.GetEvent, so an event
                            // created directly with new has a null dispatcher here and a UIThread
                            // subscriber makes this line throw NullReferenceException; Prism's
                            // event finds the application's dispatcher itself.
                            owner.UIDispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() => handler(value)));
                            break;
                        case ThreadOption.BackgroundThread:
                            ThreadPool.QueueUserWorkItem(_ => handler(value));
                            break;
                        default:
                            handler(value);
                            break;
                    }
                };
            }
        }

        public SubscriptionToken Subscribe(Action<TPayload> action, bool keepSubscriberReferenceAlive)
        {
            return Subscribe(action, ThreadOption.PublisherThread, keepSubscriberReferenceAlive, null);
        }

        public SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption, bool keepSubscriberReferenceAlive)
        {
            return Subscribe(action, threadOption, keepSubscriberReferenceAlive, null);
        }

        public virtual SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption,
                                                   bool keepSubscriberReferenceAlive, Predicate<TPayload> filter)
        {
            if (action == null) throw new ArgumentNullException("action");
            return AddSubscription(new Subscription(this, action, threadOption, keepSubscriberReferenceAlive, filter));
        }

        public virtual void Publish(TPayload payload)
        {
            Deliver(payload);
        }

        public virtual void Unsubscribe(Action<TPayload> subscriber)
        {
            if (subscriber == null) return;
            RemoveSubscription(s => s is Subscription && ((Subscription)s).Refers(subscriber));
        }
    }
}
