/*
 * Pairs a sheet's texture with one image's frame data; LibraryManager keeps one per sprite name.
 */
using OpenTK;

namespace RALTAVIO
{
	public class TextureImage
	{
		public TextureImage (Texture texture, TextureFrame imageData)
		{
			ImageData = imageData;
			this.Texture = texture;
		}

		#region Properties
		public TextureFrame ImageData { get; set; }

		public Texture Texture { get; set; }
		#endregion
	}
}
