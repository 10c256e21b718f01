using System;

namespace Millipede.Core
{
	/// <summary>
	/// Allows users to queue some code while outside of the rendering thread
	/// in order to be executed on the rendering thread.
	/// </summary>
	public interface IRenderingThreadActionQueue
	{
		/// <summary>
		/// Queues the action to run later on the rendering thread, not right away.
		/// </summary>
		void OnTheRenderingThread(Action doThis);
	}
}
