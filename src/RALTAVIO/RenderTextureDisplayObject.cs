using System;
using System.Drawing;
using OpenTK;
using OpenTK.Graphics.ES20;

using Millipede.Core;

namespace RALTAVIO
{
	/// <summary>
	/// A Display Object to draw to. You can render other display objects, draw textures and it has 
	/// erase capabilities.
	/// </summary>
	/// <remarks>This will allways draw the texture at Vector2.Zero.</remarks>
	public class RenderTextureDisplayObject : ImageDisplayObject, IDisposable
	{
		/// <summary>
		/// Spans the whole texture, from 0 to 1 on both axes.
		/// </summary>
		static readonly float[] uvs = new float[] { 0.0f, 0.0f, 1.0f, 1.0f };
		private Vector2 renderOrigin;

		public RenderTexture RenderTexture;
		public BufferedRenderTarget RenderTarget;

		public RenderTextureDisplayObject (Rectangle bounds, float ContentScale = 1f) : base()
		{
			// Local quad from (0,0) to the bounds size. X and Y place it.
			float[] vertices = new float[] { 0.0f, 0.0f, bounds.Width, bounds.Height };

			X = bounds.X;
			Y = bounds.Y;
			RenderTarget = new BufferedRenderTarget ();
			// We construct a (potentially) retina layer
			ScreenFit fit = ScreenFit.Size (bounds.Width, bounds.Height, ContentScale);

			// Scale calcs have to happen before this bit:
			RenderTexture = TextureManager.Instance.CreateRenderTexture (fit.PhysicalSize.Width, fit.PhysicalSize.Height);

			// The View must exist before InitialiseState, which uploads its projection.
			RenderTarget.View = fit.CreateView ();

			RenderTarget.InitialiseState ();

			// Minus half the size. For example, bounds of 200x100 give (-100, -50).
			renderOrigin = new Vector2 (bounds.Width * -0.5f, bounds.Height * -0.5f);

			Initialise (RenderTexture, vertices, uvs);
		}

		public RenderTextureDisplayObject (Vector2 origin, Vector2 size, float ContentScale = 1f) : base ()
		{
			// In this constructor the unit square is the UV range and textureVertices is the quad.
			float[] vertices = new float[] { 0.0f, 0.0f, 1.0f, 1.0f };

			// This one however:
			float[] textureVertices = new float[] { origin.X, origin.Y, origin.X + size.X, origin.Y + size.Y };

			X = 0;
			Y = 0;
			RenderTarget = new BufferedRenderTarget ();

			// We construct a potentially retina layer
			ScreenFit fit = ScreenFit.Size ((int)size.X, (int)size.Y, ContentScale);

			// Scale calcs have to happen before this bit:
			RenderTexture = TextureManager.Instance.CreateRenderTexture (fit.PhysicalSize.Width, fit.PhysicalSize.Height);

			RenderTarget.View = fit.CreateView ();

			RenderTarget.InitialiseState ();

			// Sizes are truncated as in ScreenFit.Size. For example, size 200x100 at origin (10,
			// 20) gives (-110, -70).
			renderOrigin = new Vector2 (((int)size.X) * -0.5f - origin.X, ((int)size.Y) * -0.5f - origin.Y);

			Initialise (RenderTexture, textureVertices, vertices);
		}

		public void Clear ()
		{
			RenderTexture.BeginRender ();
			// Clears straight through GL, bypassing the RenderTarget clear colour cache.
			GL.ClearColor (0, 0, 0, 0);
			GL.Clear (ClearBufferMask.StencilBufferBit | ClearBufferMask.ColorBufferBit);
			RenderTexture.EndRender ();
		}

		public void RenderObjectToTexture (DisplayObject obj, bool clearTarget = true)
		{	
			// This is some massive hacks. Would prefer a "always draw at 0,0" mode.
			RenderTexture.BeginRender ();
			// The texture framebuffer must already be bound so the viewport and clear go into it.
			RenderTarget.BeginRender (clearTarget);

			// obj is shifted by this object's world position minus renderOrigin so it lands in
			// texture space, then shifted back after rendering.
			float x = WorldTransform.M41;
			float y = WorldTransform.M42;

			float ox = x - renderOrigin.X;
			float oy = y - renderOrigin.Y;

			obj.X -= ox;
			obj.Y -= oy;
			obj.Render (RenderTarget, true);

			obj.X += ox;
			obj.Y += oy;

			// Parent will be the scene which will not render anything. Would be good if we could look
			// for a render to texture ancestor object and call its begin/end render calls instead of the
			// following four lines
			RenderTarget.EndRender ();
			// The target flushes its quads first, while the texture framebuffer is still bound.
			RenderTexture.EndRender ();
		}

		public void EraseObjectFromTexture (DisplayObject obj, bool clearTarget = true)
		{
			// While we're rendering, we want to eliminate the texture data where the obj is rendered
			GL.BlendEquation (BlendEquationMode.FuncReverseSubtract);
			// Result = dst - src * srcAlpha. For example, an opaque source over an opaque texel
			// leaves 0, which is erased.
			GL.BlendFunc (BlendingFactorSrc.SrcAlpha, BlendingFactorDest.One);

			RenderObjectToTexture (obj, clearTarget);

			// Restores the blend mode set in InitialiseState.
			GL.BlendEquation (BlendEquationMode.FuncAdd);
			GL.BlendFunc (BlendingFactorSrc.One, BlendingFactorDest.OneMinusSrcAlpha);
		}

		public void Dispose ()
		{
			ResourcePool.ReleaseResource (RenderTexture);

			RenderTarget.Dispose ();
		}
			
		public RenderTexture CloneTexture ()
		{
			// Adds one handle, and the caller must release that handle separately.
			ResourcePool.CloneResource (RenderTexture);
			return RenderTexture;
		}
	}
}
