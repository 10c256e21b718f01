/*
 * Plain holder for logical size, physical size and offset, and projection.
 */
using OpenTK;
using System.Drawing;

namespace RALTAVIO
{
	public class View
	{
		public Size ScreenDimensions { get; set; }
		public Size PhysicalSize { get; set; }
		public Point PhysicalOffset { get; set; }
		
		public Matrix4 ProjectionMatrix;
	}
}
