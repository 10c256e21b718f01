using System.Drawing;
using OpenTK;

namespace RALTAVIO
{
	public class PostProcessingRenderTarget : BufferedRenderTarget
	{
		readonly DisplayObject fullscreenQuad;
		readonly RenderTexture renderTexture;

		public bool ToTexture = true;

		public PostProcessingRenderTarget (Rectangle bounds, View view) : base()
		{
			renderTexture = TextureManager.Instance.CreateRenderTexture (bounds.Width, bounds.Height);

			// An identity projection makes the quad from -1 to 1 below fill the viewport in clip
			// space.
			View = new View {
				PhysicalSize = bounds.Size,
				ScreenDimensions = view.ScreenDimensions,
				ProjectionMatrix = Matrix4.Identity
			};

			// The quad buffer and InitialiseState keep the base target's sprite shader, so the quad
			// names its own.
			fullscreenQuad = new ImageDisplayObject (renderTexture, -Vector2.One, Vector2.One * 2) { CustomShader = ShaderManager.Instance.LoadEffect ("Shader.vsh", "FSQ.fsh", false) };
		}

		public override void BeginRender (bool clear = true)
		{
			// This only redirects drawing into renderTexture, with no clear, viewport or quad
			// reset.
			renderTexture.BeginRender ();
		}

		public override void EndRender ()
		{
			// Quads queued during the pass are drawn while the texture is still bound.
			FlushBuffers ();
			renderTexture.EndRender ();
			// ToTexture is false only while the fullscreen quad is drawn to the restored
			// framebuffer.
			ToTexture = false;

			base.BeginRender ();
			fullscreenQuad.Render (this, false);
			base.EndRender ();

			ToTexture = true;
		}
	}
}
