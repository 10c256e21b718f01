/*
 * IYield that reports completion on its first step check.
 */
namespace Millipede.Core
{
	public class YieldOneFrame : IYield
	{
		public YieldOneFrame ()
		{}

		public bool StepAndCheckCompletion ()
		{
			return true;
		}
	}
}
