namespace RALTAVIO
{
	/// <summary>
	/// Represents the OpenGL ES Vertex attribute indexes for vertex arrays.
	/// </summary>
	public enum VertexAttribute
	{
		/// <summary>
		/// These values are the attribute indexes that buffers bind; shaders must use the same
		/// slots.
		/// </summary>
		POSITION = 0,
		UV = 1,
		NORMAL = 2
	}
}
