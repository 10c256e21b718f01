/*
 * Holds a named event's listener-count payload and an internal queued action with its repeat count
 * and tag.
 */
using System;
using OpenTK;

namespace Millipede.Core
{
	public struct ListenerEventData
	{
		public const string ListenersChanged = "LISTENERS_CHANGED";
		public string eventName;
		public int listenerCount;
	};

	internal struct DispatchEntry
	{
		public Action doThis;
		public int repeats;
		public object tag;
	};
}
