/*
 * Schedules actions on future calls to Update. Each Update runs and removes the list for the
 * current frame number, then advances that number by one. Entries can repeat on consecutive
 * frames, and each carries a tag for removal.
 */
using System;
using System.Collections.Generic;

namespace Millipede.Core
{
	public class FrameDispatch : IDisposable
	{
		private Dictionary<int, List<DispatchEntry>> frames;
		private int currentFrame;

		public FrameDispatch()
		{
			frames = new Dictionary<int, List<DispatchEntry>>();
		}

		public void InFrames(int frames, Action doThis, object tag = null)
		{
			// Example: with currentFrame 5, InFrames(3) targets frame 7, which runs on the third
			// Update; values below 1 act as 1.
			if (frames < 1) { frames = 1; }
			AddToFrame(currentFrame + frames - 1, 0, doThis, tag);
		}

		public void Repeat(int count, Action doThis, object tag = null)
		{
			AddToFrame(currentFrame, count, doThis, tag);
		}

		public void Remove(object tag)
		{
			foreach (var actionList in frames.Values) {
				actionList.RemoveAll(d => d.tag == tag);
			}
		}

		public void ClearExcluding(object tag)
		{
			foreach (var actionList in frames.Values) {
				actionList.RemoveAll(d => d.tag != tag);
			}
		}

		public void Clear()
		{
			frames.Clear();
		}

		public void Dispose()
		{
			Clear();
		}

		public void Update()
		{
			var actions = frames.ContainsKey(currentFrame) ? frames[currentFrame] : null;
			if (actions != null) {
				// Removing and advancing before the loop means repeats, and actions scheduled by
				// callbacks, go into a fresh list for a later frame rather than the one being
				// iterated.
				frames.Remove(currentFrame);
				currentFrame += 1;
				foreach (var action in actions) {
					if (action.repeats > 1) {
						AddToFrame(currentFrame, action.repeats - 1, action.doThis, action.tag);
					}
					if (action.doThis != null) {
						action.doThis();
					}	
				}
			}
			else {
				currentFrame += 1;
			}
		}

		private void AddToFrame(int frameNo, int repeats, Action doThis, object tag)
		{
			if(frameNo < currentFrame) { return; }
			var actions = frames.ContainsKey(frameNo) ? frames[frameNo] : null;
			if (actions == null) {
				actions = new List<DispatchEntry>();
				frames[frameNo] = actions;
			}
			var a = new DispatchEntry { doThis = doThis, repeats = repeats, tag = tag };
			actions.Add(a);
		}
	}
}
