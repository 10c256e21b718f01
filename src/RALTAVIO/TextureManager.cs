/*
 * Creates textures by loading PNG files through a platform loader, generating them from raw bytes
 * or a solid colour, or building framebuffer-backed render textures. Loads by name first look
 * through every ResourcePool, and each newly made texture is registered in the current pool. The
 * constructor builds a 1x1 fallback texture before publishing the static Instance. Because that
 * fallback is registered too, a pool must already be pushed, since CurrentPool peeks the stack.
 */
using System.IO;
using System.Drawing;


using OpenTK.Graphics;
using OpenTK.Graphics.ES20;

using Millipede.Core;

namespace RALTAVIO
{
	public class TextureManager
	{
		public static TextureManager Instance;

		/// <summary>
		/// Returned for every failed load. Nothing is registered under the failed name, so a later
		/// load of that name asks the platform loader again.
		/// </summary>
		readonly Texture missingTexture;
		readonly ITK421ResourceLoader platformLoader;

		public TextureManager (ITK421ResourceLoader textureLoader)
		{
			platformLoader = textureLoader;
			missingTexture = CreateTexture (1, 1, Color.HotPink);
			Instance = this;
		}			

		public Texture LoadFromResource (string resource, string basePath, bool mipmaps)
		{
			// GetResource searches all pools by Identifier and adds a handle on a hit, so the
			// caller shares the cached texture.
			Texture texture = ResourcePool.GetResource <Texture> (resource);
			if (texture != null) {
				return texture;
			}

			// For example, resource "hero" with basePath "Images" gives "Images" + separator +
			// "hero.png".
			string filename = Path.Combine (basePath, resource + ".png");

			Texture newTexture = platformLoader.CreateTexture (filename, mipmaps);

			if (newTexture == null) {
				Logger.Warn ("RALTAVIO", string.Format ("Failed to load texture: {0}", filename));
				return missingTexture;
			}

			// The bare resource name, not the file path, becomes the Identifier, which is what the
			// GetResource lookup above matches.
			newTexture.Identifier = resource;
			ResourcePool.AddResource (newTexture);

			return newTexture;
		}

		/// <summary>
		/// Creates a texture from data.
		/// </summary>
		/// <param name="data">A luminance buffer (each byte is one pixel).</param>
		/// <param name="width">Width of image data.</param>
		/// <param name="height">Height of image data.</param>
		/// <param name="pixelFormat">OpenGL pixel format.</param>
		/// <param name="pixelType">OpenGL pixel type.</param>
		/// <param name="description">Text description to use in the logs, (not really used for anything).</param>
		public Texture CreateTextureFromData (byte[] data, int width, int height, OpenTK.Graphics.ES20.PixelFormat pixelFormat = OpenTK.Graphics.ES20.PixelFormat.Rgba, OpenTK.Graphics.ES20.PixelType pixelType = OpenTK.Graphics.ES20.PixelType.UnsignedByte, string description = null)
		{
			int internalRef = GL.GenTexture ();
			GL.BindTexture (TextureTarget.Texture2D, internalRef);
			GL.TexParameter (TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)All.Linear);
			GL.TexParameter (TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)All.Linear);
			GL.TexParameter (TextureTarget.Texture2D, TextureParameterName.TextureWrapS, (int)All.ClampToEdge);
			GL.TexParameter (TextureTarget.Texture2D, TextureParameterName.TextureWrapT, (int)All.ClampToEdge);
	
			// The internal format is cast from pixelFormat because OpenGL ES 2.0 requires the two
			// to match.
			GL.TexImage2D (TextureTarget.Texture2D, 0, (PixelInternalFormat)pixelFormat, width, height, 0,
				pixelFormat, pixelType, data);

			Texture texture = new Texture (internalRef) {
				Description = string.Format ("Texture: Generated {0}x{1}, {2}", width, height, description != null ? description : "From Data"),
				Size = data.Length,
				Identifier = "Generated",
				Dimensions = new SizeF (width, height)
			};

			ResourcePool.AddResource (texture);

			return texture;
		}

		/// <summary>
		/// Convenience method to create a texture of a single color.
		/// </summary>
		/// <param name="width">Width.</param>
		/// <param name="height">Height.</param>
		/// <param name="colour">The Colour.</param>
		public Texture CreateTexture (int width, int height, Color colour)
		{
			// Four bytes per pixel in R, G, B, A order; for example, 2x3 pixels needs 24 bytes and
			// the loop runs six times.
			byte[] buffer = new byte[width*height*4];
			for (int i = 0; i < width * height * 4; i+= 4) {
				buffer [i] = colour.R;
				buffer [i + 1] = colour.G;
				buffer [i + 2] = colour.B;
				buffer [i + 3] = colour.A;
			}

			// A colour taken from a named colour, such as HotPink, puts that name in the
			// description.
			return CreateTextureFromData (buffer, width, height, OpenTK.Graphics.ES20.PixelFormat.Rgba, OpenTK.Graphics.ES20.PixelType.UnsignedByte, colour.ToKnownColor ().ToString ());
		}

		/// <summary>
		/// Creates an unmapped (no context restore) render target.
		/// </summary>
		public RenderTexture CreateRenderTexture (int width, int height)
		{
			int resultingTexture;
			int stencilBuffer;

			int frameBuffer = 0;
			int previousFrameBuffer = 0;

			GL.GenFramebuffers (1, out frameBuffer);
			GL.GenRenderbuffers (1, out stencilBuffer);

			// The current binding is saved so that creating a render texture mid-pass does not
			// disturb it; it is restored after setup.
			TK421Helper.Verify (() => GL.GetInteger (GetPName.FramebufferBinding, out previousFrameBuffer));
			GL.BindFramebuffer (FramebufferTarget.Framebuffer, frameBuffer);

			int Texture = GL.GenTexture ();
			GL.BindTexture (TextureTarget.Texture2D, Texture);
			GL.TexParameter (TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)All.Linear);
			GL.TexParameter (TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)All.Linear);
			GL.TexParameter (TextureTarget.Texture2D, TextureParameterName.TextureWrapS, (int)All.ClampToEdge);
			GL.TexParameter (TextureTarget.Texture2D, TextureParameterName.TextureWrapT, (int)All.ClampToEdge);

			// Only need to set this once, as renderTexture is always going to consume the same buffer.
			byte[] emptyTexture = null;
			// Null data allocates storage without uploading pixels, so the contents are undefined
			// until drawn or cleared.
			GL.TexImage2D (TextureTarget.Texture2D, 0, (PixelInternalFormat)PixelFormat.Rgba, width, height, 0,
				OpenTK.Graphics.ES20.PixelFormat.Rgba, OpenTK.Graphics.ES20.PixelType.UnsignedByte, emptyTexture);
			GL.FramebufferTexture2D (FramebufferTarget.Framebuffer, FramebufferSlot.ColorAttachment0, TextureTarget.Texture2D, Texture, 0);

			GL.BindRenderbuffer (RenderbufferTarget.Renderbuffer, stencilBuffer);
			// Stencil-only attachment at 8 bits per pixel; the framebuffer gets no depth
			// attachment.
			GL.RenderbufferStorage (RenderbufferTarget.Renderbuffer, RenderbufferInternalFormat.StencilIndex8, width, height);
			GL.FramebufferRenderbuffer (FramebufferTarget.Framebuffer, FramebufferSlot.StencilAttachment, RenderbufferTarget.Renderbuffer, stencilBuffer);

			FramebufferErrorCode error;
			// An incomplete framebuffer is only logged; the render texture is still created and
			// returned.
			if ((error = GL.CheckFramebufferStatus (FramebufferTarget.Framebuffer)) != FramebufferErrorCode.FramebufferComplete) {
				Logger.Error ("RALTAVIO", "Error creating render texture, " + error);
			}

			GL.BindFramebuffer (FramebufferTarget.Framebuffer, 0);
			GL.BindTexture (TextureTarget.Texture2D, 0);
			resultingTexture = Texture;

			TK421Helper.Verify (() => GL.BindFramebuffer (FramebufferTarget.Framebuffer, previousFrameBuffer));

			// Size estimates 4 bytes of RGBA plus 1 byte of stencil per pixel, so 256x256 counts
			// 327,680 bytes.
			RenderTexture renderTexture = new RenderTexture (resultingTexture, frameBuffer, stencilBuffer) {
				Description = string.Format("Render Texture: {0}x{1}", width, height),
				Size = width*height*5,
				Identifier = "RALTAVIO.Internal"
			};

			ResourcePool.AddResource (renderTexture);

			return renderTexture;
		}
	}
}
