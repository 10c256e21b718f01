/*
 * IYield that checks the wrapped Tween on each step and is complete once its Completed flag is
 * set. A null tween is rejected.
 */
using System;

namespace Millipede.Core
{
	public class YieldTween : IYield
	{
		Tween tween;

		public YieldTween(Tween tween)
		{
			this.tween = tween;

			if (tween == null)
			{
				throw new ArgumentNullException("YieldTween - was sent a null Tween object!");
			}
		}

		public bool StepAndCheckCompletion()
		{
			if (tween.Completed)
			{
				return true;
			}

			return false;
		}
	}
}
