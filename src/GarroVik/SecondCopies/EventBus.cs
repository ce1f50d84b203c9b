/*
 * Delivers posted event objects to registered listeners by reflection. When a listener is
 * registered, its type is scanned for public instance methods named onEvent that take one
 * parameter. Post copies the listener list under a lock, then invokes each handler whose parameter
 * type equals the event's runtime type. Every instance method uses the list of the Shares
 * singleton, so all instances share one registry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace GarroVik
{
    public class EventBus
    {
        private static EventBus instance;

        private static object syncRoot;

        private readonly List<Subscriber> subscribers;

        /// <summary>
        /// The second null test under the lock stops two racing threads from each creating an
        /// instance.
        /// </summary>
        public static EventBus Shares
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                        {
                            instance = new EventBus();
                        }
                    }
                }
                return instance;
            }
        }

        public EventBus()
        {
            subscribers = new List<Subscriber>();
        }

        /// <summary>
        /// A listener already in the list, compared by reference, is skipped, so its handlers run
        /// once per post.
        /// </summary>
        public void Register(object listener)
        {
            lock (EventBus.Shares.subscribers)
            {
                if (!EventBus.Shares.subscribers.Any(l => l.Listener == listener))
                {
                    EventBus.Shares.subscribers.Add(new Subscriber(listener));
                }
            }
        }

        public void Unregister(object listener)
        {
            lock (EventBus.Shares.subscribers)
            {
                EventBus.Shares.subscribers.RemoveAll(entry => entry.Listener == listener);
            }
        }

        public void Post(object e)
        {
            Subscriber[] snapshot;
            // Because handlers run on a copy, they can register or unregister during dispatch, and
            // those changes apply from the next Post.
            lock (EventBus.Shares.subscribers)
            {
                snapshot = EventBus.Shares.subscribers.ToArray();
            }
            if (snapshot.Length != 0)
            {
                for (int i = 0; i < snapshot.Length; i++)
                {
                    var subscriber = snapshot[i];
                    foreach (var handler in subscriber.Handlers)
                    {
                        // The match is exact: a handler taking a base type or interface of the
                        // event is not called, and a null event throws here.
                        if (handler.GetParameters()[0].ParameterType == e.GetType())
                        {
                            EventBus.Shares.Dispatch(subscriber, handler, e);
                        }
                    }
                }
                Array.Clear(snapshot, 0, snapshot.Length);
            }
        }

        private void Dispatch(Subscriber subscriber, MethodInfo method, object e)
        {
            // An exception from a handler comes out wrapped and stops delivery to the remaining
            // handlers.
            method.Invoke(subscriber.Listener, new object[] { e });
        }

        /// <summary>
        /// This runs before Shares is first read, so syncRoot is set before anything locks on it.
        /// </summary>
        static EventBus()
        {
            instance = null;
            syncRoot = new object();
        }

        private class Subscriber
        {
            public readonly object Listener;

            public readonly List<MethodInfo> Handlers;

            public Subscriber(object listener)
            {
                this.Listener = listener;
                this.Handlers = (from m in listener.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
                                 where m.Name == "onEvent" && m.GetParameters().Length == 1
                                 select m).ToList<MethodInfo>();
            }
        }
    }
}
