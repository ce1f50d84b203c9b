/*
 * Provides process-wide publish/subscribe through reflection. Register wraps a listener and caches
 * its public instance methods named OnEvent that take one parameter. Post calls each cached method
 * whose parameter type exactly equals the event's runtime type, so handlers written for a base
 * class or interface are not called. Instance methods always work on the shared instance's list,
 * so every EventBus object uses one registry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace GarroVik
{
	public class EventBus
	{
		readonly List<EventListener> listeners = new List<EventListener>();

		static EventBus _instance = null;

		static object _locker = new object();

		public static EventBus Shares => ShareInstance;
		public static EventBus ShareInstance
		{
			get
			{
				if (_instance == null)
				{
					lock (_locker)
					{
						if (_instance == null)
						{
							_instance = new EventBus();
						}
					}
				}
				return _instance;
			}
		}

		public void Register(object listener)
		{
			lock (EventBus.ShareInstance.listeners)
			{
				// Duplicates are detected by reference, so an object registered twice is still
				// called once.
				if (!EventBus.ShareInstance.listeners.Any(l => l.Listener == listener))
				{
					EventBus.ShareInstance.listeners.Add(new EventListener(listener));
				}
			}
		}

		public void Unregister(object listener)
		{
			lock (EventBus.ShareInstance.listeners)
			{
				EventBus.ShareInstance.listeners.Removes(entry => entry.Listener == listener);
			}
		}

		public void Post(object e)
		{
			EventListener[] listenerArray;
			lock (EventBus.ShareInstance.listeners)
			{
				// Handlers run over a copy taken under the lock, so they can register or
				// unregister without changing the current delivery.
				listenerArray = EventBus.ShareInstance.listeners.ToArray();
			}
			if (listenerArray.Length != 0)
			{
				foreach (EventListener listener in listenerArray)
				{
					foreach (MethodInfo method in listener.Methods)
					{
						// An exception from a handler comes out of MethodInfo.Invoke wrapped in
						// TargetInvocationException and ends delivery to the remaining listeners.
						if (method.GetParameters()[0].ParameterType == e.GetType())
						{
							EventBus.ShareInstance.invoke(listener, method, e);
						}
					}
				}
				Array.Clear(listenerArray, 0, listenerArray.Length);
			}
		}

		void invoke(EventListener listener, MethodInfo method, object e)
		{
			Action action = () => method.Invoke(listener.Listener, new object[] { e });
			action();
		}

		class EventListener
		{
			public readonly object Listener;
			public readonly List<MethodInfo> Methods;

			public EventListener(object listener)
			{
				Listener = listener;
				Methods = listener.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
					.Where(m => m.Name == "OnEvent" && m.GetParameters().Length == 1).ToList();
			}
		}
	}	
}
