/*
 * Routes named events to tagged callbacks, either at once through Dispatch or later through a
 * locked queue that DispatchDeferred drains. Adding, removing or clearing listeners queues a
 * listener-count notice on the shared instance. Observers see that notice only when the shared
 * instance next drains its queue. Shared instances form a stack that PushSharedInstance and
 * PopSharedInstance walk.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OpenTK.Audio;

namespace Millipede.Core
{
	public class EventDispatch : IDisposable
	{
		public class Listener {
			public object tag;
			public virtual void Fire(object eventObject)
			{}
		}
		public class TypedListener<T>  : Listener
		{
			public Action<T> doThis;
			/// <summary>
			/// A null event reaches the callback as default(T). Otherwise the runtime type must
			/// equal T exactly, so objects of a derived type are skipped without error.
			/// </summary>
			public override void Fire(object eventObject)
			{
				if(eventObject == null) {
					doThis(default(T));
				}
				else if(typeof(T) == eventObject.GetType()) {
					doThis((T)eventObject);
				} 
			}
		}
		public class DeferredEvent {
			public string eventName;
			public object eventObject;
		}

		private static EventDispatch instance = null;

		private EventDispatch upper_level;
		private Dictionary<string, List<Listener>> events;
		private List<DeferredEvent> deferred;

		public EventDispatch()
		{
			events = new Dictionary<string, List<Listener>>();
			deferred = new List<DeferredEvent>();
		}

		#region Public API 

		public void AddListener<T>(object tag, string eventName, Action<T> doThis)
		{
			var actions = events.ContainsKey(eventName) ? events[eventName] : null;
			if (actions == null) {
				actions = new List<Listener>();
				events[eventName] = actions;
			}
			var a = new TypedListener<T>() { tag = tag, doThis = doThis };
			actions.Add(a);
			// The notice goes to the shared instance, not to this one, and carries the listener
			// count after the add.
			SharedInstance().Defer(EventDispatchCore.EventNameListenersChanged, new ListenerEventData { eventName = eventName, listenerCount = actions.Count});
		}
			
		public void RemoveListener(object tag, string eventName = null)
		{
			if (eventName == null) {
				foreach (string key in events.Keys) {
					RemoveListener(tag, key);
				}
			}
			else if (events.ContainsKey(eventName)) {
				// Tags are compared by reference, so only callbacks added with this same object
				// are removed.
				events[eventName].RemoveAll(l => l.tag == tag);
				SharedInstance().Defer(EventDispatchCore.EventNameListenersChanged, new ListenerEventData { eventName = eventName, listenerCount = events[eventName].Count});
			}
		}

		public bool HasListener(string eventName = null)
		{
			// A null name asks whether any event has a listener.
			if (eventName == null) {
				return events.Values.Any(l => l.Count > 0);
			}
			if (events.ContainsKey(eventName) && events[eventName].Count > 0) {
				return true;
			}
			return false;
		}

		public void Clear()
		{
			// Names are copied before the dictionary is cleared, so a zero-count notice can still
			// be queued for each one.
			string[] keys = new string[events.Keys.Count];
			events.Keys.CopyTo(keys, 0);
			events.Clear();
			foreach(var eventName in keys) {
				SharedInstance().Defer(EventDispatchCore.EventNameListenersChanged, new ListenerEventData { eventName = eventName, listenerCount = 0});
			}
		}

		public void Dispatch(string eventName, object eventObject)
		{
			if (events.ContainsKey(eventName)) {
				var actions = events[eventName];
				// Firing from a copy lets a callback add or remove listeners without disturbing
				// this loop; such changes apply from the next dispatch.
				foreach (var action in actions.ToArray()) {
					action.Fire(eventObject);
				}
			}
		}

		public void Defer(string eventName, object eventObject)
		{
			lock(deferred){
				deferred.Add(new DeferredEvent{ eventName = eventName, eventObject = eventObject});
			}
		}

		public void DeferOnce(string eventName, object eventObject)
		{
			lock(deferred){
				deferred.Add(new DeferredEvent{ eventName = eventName, eventObject = eventObject});
			}
		}

		public DeferredEvent LastDeferred()
		{
			lock(deferred){
				if(deferred.Count > 0) {
					return deferred[deferred.Count - 1];
				}
			}
			return null;
		}

		public void DispatchDeferred()
		{
			DeferredEvent[] deferredCopy = null;
			// The queue is swapped out under the lock and dispatched outside it, so callbacks that
			// defer new events add them to the next drain, not this one.
			lock(deferred) {
				deferredCopy = deferred.ToArray();
				deferred.Clear();
			}
			foreach(var def in deferredCopy) {
				Dispatch(def.eventName, def.eventObject);
			}
		}

		public void Dispose()
		{
			Clear();
		}

		#endregion


		#region Shared instance management


		public static EventDispatch SharedInstance()
		{
			if (instance == null)
				instance = new EventDispatch ();
			return instance;
		}

		public static void PushSharedInstance()
		{
			// The previous instance is kept as the upper level. Popping the bottom one leaves
			// null, and SharedInstance then builds a fresh dispatcher.
			instance = new EventDispatch () { upper_level = instance };
		}

		public static void PopSharedInstance()
		{
			if (instance != null) {
				instance = instance.upper_level;
			}
		}

		#endregion

	}
}
