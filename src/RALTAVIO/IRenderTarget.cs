using Millipede.Core;

namespace RALTAVIO
{
	/// <summary>
	/// Defines what the target is to render from some type of view or view list.
	/// </summary>
	public interface IRenderTarget
	{
		// Called by the rendering thread before the target width and height are known
		// but once the context is current in the rendering thread
		void InitialiseState();

		// Called by the rendering thread to clear the window or screen
		void Clear();

		// Finalises all pending GPU commands
		void EndRender();

		/// <summary>
		/// Draws an indexed mesh with the given shader and texture; it is called once the target
		/// has been initialised.
		/// </summary>
		void Render(ArrayBuffer vertices, ArrayBuffer indices, Shader shader, Texture texture);
	}
}
