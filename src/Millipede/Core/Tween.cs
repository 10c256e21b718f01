/*
 * Steps an animation one frame per Update call. It reads the eased value for the current Time from
 * the Easing table and hands it to every TweenMapping in Properties. A delay counts down first.
 * Then Time advances by TickValue and, at either end, reverses, restarts or completes according to
 * RepeatMode. The fluent methods configure the tween and return the same instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Millipede.Core
{
	public class Tween
	{
		protected bool Paused;

		public Tween ()
		{
			this.OnBegin = () => {};
			this.OnUpdate = () => {};
			this.OnCompletion = () => {};
		}

		public int Time { get; set; }
		public int Delay { get; set; }
		public int Duration { get; set; }
		public bool Completed { get; private set; }
		public RepeatMode RepeatMode { get; set; }

		public int TickValue = 1;

		public Action OnBegin { private get; set; }
		public Action OnUpdate { private get; set; }
		public Action OnCompletion { private get; set; }

		public float[] Easing { get; set; }
		public List<TweenMapping> Properties { get; set; }

		/// <summary>
		/// Returns false once the tween finishes or the target is null, and true otherwise. Delay
		/// is consumed before the pause check, so a paused tween still counts down its delay.
		/// OnBegin fires whenever Time is 0, which includes each Loop restart.
		/// </summary>
		public bool Update (object target)
		{
			if (target == null) return false;

			if (Delay > 0) {
				Delay--;
				return true;
			}

			if (Paused) return true;

			if (Time == 0) {
				OnBegin ();
			}

			// Time indexes the easing table directly, so it must stay in 0..Duration-1 and
			// Duration must not exceed Easing.Length. A tween without a table moves nothing.
			if (Easing != null && Easing.Length > 0) {
				float t = Easing [Time];
				Properties.ForEach (p => p.Update (target, t));
			}

			OnUpdate ();

			Time += TickValue;

			// Time below 0 is reached only when running backwards. In PingPong, flipping and
			// stepping back replays the end frame. With Duration 4, Time goes 0,1,2,3,3,2,1,0,0,1.
			if (Time >= Duration || Time < 0) {
				if (RepeatMode == RepeatMode.PingPong) {
					TickValue = -TickValue;
					Time += TickValue;
				} else if (RepeatMode == RepeatMode.Loop) {
					Time = 0;
				} else if (RepeatMode == RepeatMode.None) {
					Complete ();
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Optionally snaps every property to the table's final value. It then clears OnCompletion
		/// before invoking it, so the callback runs at most once even if Complete is called again.
		/// </summary>
		public void Complete (object target = null)
		{
			if (target != null && Easing != null && Easing.Length > 0) {
				Properties.ForEach (p => p.Update(target, Easing.Last()));
			}

			Completed = true;

			if (OnCompletion != null) {
				var onCompletion = OnCompletion;
				OnCompletion = null;
				onCompletion ();
			}
		}

		public void Pause ()
		{
			this.Paused = true;
		}

		public void Resume ()
		{
			this.Paused = false;
		}

		/// <summary>
		/// Keeps Duration equal to the table length, which Update relies on when indexing.
		/// </summary>
		public Tween WithEasing (float[] easing)
		{
			Easing = easing;
			Duration = easing.Length;
			return this;
		}

		public Tween WithDuration (int duration)
		{
			Easing = EasingFuncs.Linear (duration);
			Duration = duration;
			return this;
		}

		public Tween After (int delay)
		{
			Delay = delay;
			return this;
		}

		public Tween Repeat (RepeatMode mode = RepeatMode.Loop)
		{
			RepeatMode = mode;
			return this;
		}
	}
}
