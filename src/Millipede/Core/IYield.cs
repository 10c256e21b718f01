namespace Millipede.Core
{
	// Implement IYield in the update methods or start method of any objects under the control of
	// an entity manager
	public interface IYield
	{
		/// <summary>
		/// Steps the routine and checks to see if all the actions have been completed, or that the timeout has expired.
		/// Then returns true if all actions are complete.
		/// </summary>
		/// <returns><c>true</c>, if and check completion was stepped, <c>false</c> otherwise.</returns>
		bool StepAndCheckCompletion();
	}
}
