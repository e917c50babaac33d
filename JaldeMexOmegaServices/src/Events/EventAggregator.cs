using System;
using System.Collections.Generic;
using System.Linq;

namespace JaldeMex.Omega.Services.Events
{
    /// <summary>
    /// A subscription to messages of type T; give it back to UnSubscribe to stop receiving them.
    /// </summary>
    public class Subscription<T>
    {
        public Action<T> Action { get; }

        public Subscription(Action<T> action)
        {
            Action = action;
        }
    }

    /// <summary>
    /// Passes messages between the parts: every subscriber to a message's type receives it, in
    /// the order they subscribed, on the publisher's thread.
    /// </summary>
    public class EventAggregator
    {
        private readonly Dictionary<Type, List<object>> subscriptions = new Dictionary<Type, List<object>>();
        private readonly object sync = new object();

        public static EventAggregator Instance { get; } = new EventAggregator();

        public void Publish<T>(T message)
        {
            List<Subscription<T>> receivers;
            lock (sync)
            {
                if (!subscriptions.TryGetValue(typeof(T), out List<object> list))
                {
                    return;
                }
                receivers = list.Cast<Subscription<T>>().ToList();
            }
            foreach (Subscription<T> subscription in receivers)
            {
                subscription.Action(message);
            }
        }

        public Subscription<T> Subscribe<T>(Action<T> action)
        {
            var subscription = new Subscription<T>(action);
            lock (sync)
            {
                if (!subscriptions.TryGetValue(typeof(T), out List<object> list))
                {
                    subscriptions[typeof(T)] = list = new List<object>();
                }
                list.Add(subscription);
            }
            return subscription;
        }

        public void UnSubscribe<T>(Subscription<T> subscription)
        {
            lock (sync)
            {
                if (subscriptions.TryGetValue(typeof(T), out List<object> list))
                {
                    list.Remove(subscription);
                }
            }
        }
    }
}
