/*
 * IYield whose step check never reports completion.
 */
namespace Millipede.Core
{
	public class YieldCancel : IYield
	{
		public YieldCancel ()
		{}

		public bool StepAndCheckCompletion ()
		{
			return false;
		}
	}
}
