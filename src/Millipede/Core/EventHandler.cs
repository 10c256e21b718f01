/*
 * Wraps one dispatcher, the shared one by default, and registers itself as the tag of every
 * callback it adds so Unlisten and Dispose can drop them together. It also keeps its own unlocked
 * list of deferred events, which DispatchDeferred sends in order.
 */
using System;
using System.Collections.Generic;

namespace Millipede.Core
{
	public class EventHandler: IDisposable
	{
		struct DeferredEvent
		{
			public string eventName;
			public object data;
		}

		private bool didListen;
		private List<DeferredEvent> deferred;

		public EventHandler(EventDispatch eventDispatch = null)
		{
			EventDispatch = eventDispatch != null ? eventDispatch : EventDispatch.SharedInstance();
		}

		public EventDispatch EventDispatch { get; private set; }

		public void Listen<T>(string eventName, Action<T> doThis)
		{
			didListen = true;
			EventDispatch.AddListener(this, eventName, doThis);
		}

		public void Unlisten(string eventName = null)
		{
			if (didListen) {
				EventDispatch.RemoveListener(this, eventName);
				// Removing one name keeps the flag set, since callbacks under other names may
				// remain.
				if (eventName == null) {
					didListen = false;
				}
			}
		}

		public void Dispatch(string eventName, object data)
		{
			EventDispatch.Dispatch(eventName, data);
		}

		public void Defer(string eventName, object data)
		{
			if (deferred == null) {
				deferred = new List<DeferredEvent>();
			}
			deferred.Add(new DeferredEvent() { eventName = eventName, data = data });
		}

		public void DispatchDeferred(EventDispatch dispatcher)
		{
			if (dispatcher == null) {
				dispatcher = EventDispatch;
			}
			if (deferred != null) {
				// The list is detached first, so events deferred by callbacks during this loop
				// wait for the next call.
				var copyDeferred = deferred;
				deferred = null;
				foreach (var def in copyDeferred) {
					dispatcher.Dispatch(def.eventName, def.data);
				}
			}
		}

		public void ClearDeferred()
		{
			deferred = null;
		}

		public void Dispose()
		{
			if (didListen) {
				Unlisten(null);
			}
			ClearDeferred();
		}
	}

}
