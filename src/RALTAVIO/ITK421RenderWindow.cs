using System;
using OpenTK;
using Millipede.Core;

namespace RALTAVIO
{
	/// <summary>
	/// Describes a destination image for drawing
	/// </summary>
	public interface ITK421RenderWindow
	{
		/// <summary>
		/// Runs renderAction against this window. Present then shows what was drawn.
		/// </summary>
		void Render(Action renderAction);

		void Present();

		ITK421Context GetContext();
	}
}
