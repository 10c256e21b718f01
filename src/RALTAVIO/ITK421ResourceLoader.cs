using OpenTK;
using OpenTK.Graphics.ES20;
using Millipede.Core;

namespace RALTAVIO
{
	/// <summary>
	/// Describes the embedded resource loader. This is a seriously-low-level class for platform-specific embedded resource
	/// loading and resource selection. Decides whether high resolution textures are being used based on the size
	/// and type of the device or whether its the small Android of OpenTKView dimensions of 480x360. This interface is implemented
	/// by the IApplication which describes the dynamics of the game port android and iPhone versions which are majority the same.
	/// </summary>
	public interface ITK421ResourceLoader
	{
		/// <summary>
		/// Names of the audio resources available to the audio engine.
		/// </summary>
		string[] AudioResourceNames { get; }

		/// <summary>
		/// mipmaps asks for a mip chain to be built for the texture.
		/// </summary>
		Texture CreateTexture(string imageResource, bool mipmaps);

		CameraTexture CreateCameraTexture(CameraTextureSource source = CameraTextureSource.RearCamera);

		bool ResourceExists(string path);

		/// <summary>
		/// Lists the files with the given extension inside a resource folder.
		/// </summary>
		string[] GetFileNamesInResourceFolder(string extension, string folder);

		string LoadStringResource(string resource);

		byte[] LoadBinaryResource(string resource);

		/// <summary>
		/// Records each loaded resource by name and type; ClearResourceLog resets the record.
		/// </summary>
		void LogResource(string name, string type);

		void ClearResourceLog();

		ITK421Context Context { get; set; }
	}
}
