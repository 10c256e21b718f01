/*
 * Subclasses DisplayObject, adding nothing beyond a public parameterless constructor.
 */
namespace RALTAVIO
{
	public class RootDisplayObject : RALTAVIO.DisplayObject
	{
		public RootDisplayObject()
		{
		}
	}
}
