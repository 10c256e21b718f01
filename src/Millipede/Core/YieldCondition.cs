/*
 * IYield that polls the caller's delegate on each step check and is complete once it returns true.
 * A null delegate is rejected with ArgumentNullException.
 */
using System;

namespace Millipede.Core
{
	public class YieldCondition : IYield
	{
		YieldCondition.YieldComplete complete;

		public YieldCondition(YieldCondition.YieldComplete complete)
		{
			this.complete = complete;

			if (complete == null)
			{
				throw new ArgumentNullException("YieldCondition - was sent a null YieldComplete delegate!");
			}
		}

		public bool StepAndCheckCompletion()
		{
			return complete();
		}

		public delegate Boolean YieldComplete();
	}
}
