/*
 * RenderTarget sets the viewport, clears colour and stencil, and issues indexed triangle draws.
 * RenderTexture sends drawing into its own framebuffer between BeginRender and EndRender, then
 * restores whatever framebuffer was bound before. BufferedRenderTarget adds a quad batch:
 * BeginRender empties it, RenderBufferedQuad queues into it, and EndRender and every blend or
 * stencil change flush it first. That way, queued quads draw under the state they were queued
 * with. The static CurrentClearColour is shared by all targets to skip redundant clear-colour
 * calls.
 */
using System;
using System.Drawing;
using OpenTK.Graphics.ES20;

namespace RALTAVIO
{
	public class RenderTarget
	{
		public View View { get; set; }

		public Color ClearColour { get; set; }

		public static Color CurrentClearColour { get; set; }

		public Color ClearAlpha = Color.FromArgb(0, 0, 0, 0);

		public RenderTarget ()
		{

		}

		public virtual void InitialiseState ()
		{
			// The two colours differ on purpose, so the first clearing BeginRender sees a mismatch
			// and issues GL.ClearColor.
			CurrentClearColour = Color.White;
			ClearColour = Color.Black;

			GL.ClearDepth (0);
			GL.ClearStencil (0);
			GL.Enable (EnableCap.Blend);
			GL.BlendEquation (BlendEquationMode.FuncAdd);
			// Same blend as BlendMode.Default in SetBlendMode.
			GL.BlendFunc (BlendingFactorSrc.One, BlendingFactorDest.OneMinusSrcAlpha);
		}

		public virtual void Create ()
		{
		}

		public virtual void Destroy ()
		{
		}

		public virtual void Resize ()
		{
		}

		public void SetClearAlpha ()
		{
			SetClearColour (ClearAlpha);
		}

		public virtual void SetClearColour (Color colour)
		{
			ClearColour = colour;
		}

		public virtual void BeginRender (bool clear = true)
		{
			// The viewport is inset by PhysicalOffset on every side: an 800x600 view with offset
			// (40, 0) gives x = 40, width 720, height 600.
			GL.Viewport (
				View.PhysicalOffset.X, View.PhysicalOffset.Y, 
				View.PhysicalSize.Width - View.PhysicalOffset.X * 2, 
				View.PhysicalSize.Height - View.PhysicalOffset.Y * 2);

			if (clear) {
				if (CurrentClearColour != ClearColour) {
					GL.ClearColor (CurrentClearColour = ClearColour);
				}
				// Only stencil and colour are cleared; depth is left as is.
				GL.Clear (ClearBufferMask.StencilBufferBit | ClearBufferMask.ColorBufferBit);
			}
		}

		public virtual void EndRender ()
		{
		}

		public virtual void Render (ArrayBuffer vertices, ArrayBuffer indices, Shader shader)
		{
			// BufferSize is passed to DrawElements as the index count, so 6 draws two triangles
			// and 0 would draw nothing.
			if (indices.BufferSize == 0)
				return;

			TK421Helper.Verify (() => ArrayBuffer.Bind (vertices));
			TK421Helper.Verify (() => ArrayBuffer.Bind (indices));
			TK421Helper.Verify (() => Shader.Bind (shader));
			TK421Helper.Verify (() => Shader.BindVertexAttributes (shader, vertices));
			TK421Helper.Verify (() => GL.DrawElements (BeginMode.Triangles, indices.BufferSize, DrawElementsType.UnsignedShort, IntPtr.Zero));
		}
	}

	public class RenderTexture : Texture
	{
		int frameBuffer;
		int stencilBuffer;

		/// <summary>
		/// Stays -1 until BeginRender records the framebuffer bound at that moment.
		/// </summary>
		int previousFrameBuffer = -1;

		public RenderTexture (int textureRef, int frameBuffer, int stencilBuffer) : base(textureRef)
		{
			this.frameBuffer = frameBuffer;
			this.stencilBuffer = stencilBuffer;
		}

		public override void Release ()
		{
			base.Release ();

			// Release ends by setting both names to -1, so a second Release skips the GL deletes.
			if (stencilBuffer != -1) {
				GL.DeleteRenderbuffers (1, ref stencilBuffer);
			}

			if (frameBuffer != -1) {
				GL.DeleteFramebuffers (1, ref frameBuffer);
			}

			frameBuffer = stencilBuffer = -1;
		}
			
		public void BeginRender ()
		{
			// Saving the current binding lets EndRender return to the target that was active
			// before, rather than to the default framebuffer.
			TK421Helper.Verify (() => GL.GetInteger (GetPName.FramebufferBinding, out previousFrameBuffer));
			TK421Helper.Verify (() => GL.BindFramebuffer (FramebufferTarget.Framebuffer, frameBuffer));
		}

		public void EndRender ()
		{
			TK421Helper.Verify (() => GL.BindFramebuffer (FramebufferTarget.Framebuffer, previousFrameBuffer));
			Texture.Bind (null, 0);
		}
	}

	public class BufferedRenderTarget : RenderTarget, IDisposable
	{
		public Shader shader;
		private QuadBuffer quadBuffer;
		BlendMode currentBlendMode;

		public BufferedRenderTarget () : base()
		{
			shader = ShaderManager.Instance.LoadEffect ("Shader.vsh", "Shader.fsh", true);
			quadBuffer = new QuadBuffer (this, shader, 512);
		}

		public void Dispose ()
		{
			ResourcePool.ReleaseResource (shader);

			quadBuffer.Dispose ();
		}

		public override void InitialiseState ()
		{
			base.InitialiseState ();
			// View must be assigned before InitialiseState, because the projection uniform is read
			// from it here.
			shader.SetUniform ("proj", View.ProjectionMatrix);
		}

		public override void BeginRender (bool clear = true)
		{
			base.BeginRender (clear);

			// Drops any quads left over from before this pass.
			quadBuffer.Clear ();
		}

		public override void EndRender ()
		{
			FlushBuffers ();

			base.EndRender ();
		}

		public virtual void RenderBufferedQuad (Texture texture, float[] vertices, BlendMode mode = BlendMode.Default, Shader customShader = null)
		{
			// A custom shader is not set up by InitialiseState, so its projection is pushed on
			// every call.
			if (customShader != null) {
				customShader.SetUniform ("proj", View.ProjectionMatrix);
			}

			if (mode != currentBlendMode) {
				SetBlendMode (mode);
			}

			quadBuffer.RenderBufferedQuad (texture, vertices, customShader);
		}

		public void FlushBuffers ()
		{
			quadBuffer.Flush ();
		}

		public void SetBlendMode (BlendMode mode)
		{
			if (mode != currentBlendMode) {
				// Flushing before the switch draws the queued quads with the mode they were queued
				// under.
				quadBuffer.Flush ();
			}

			currentBlendMode = mode;

			switch (currentBlendMode) {
			case BlendMode.Default:
				GL.BlendEquation (BlendEquationMode.FuncAdd);
				GL.BlendFunc (BlendingFactorSrc.One, BlendingFactorDest.OneMinusSrcAlpha);
				break;
			case BlendMode.Additive:
				GL.BlendEquation (BlendEquationMode.FuncAdd);
				// Additive: result = src × srcAlpha + dst.
				GL.BlendFunc (BlendingFactorSrc.SrcAlpha, BlendingFactorDest.One);
				break;
			case BlendMode.Subtractive:
				// Reverse subtract with a Zero source factor gives result = dst × (1 − srcAlpha),
				// which darkens or erases where the quad is opaque.
				GL.BlendEquation (BlendEquationMode.FuncReverseSubtract);
				GL.BlendFunc (BlendingFactorSrc.Zero, BlendingFactorDest.OneMinusSrcAlpha);
				break;
			}
		}

		/// <summary>
		/// Intended order is EnableStencilWrite, draw the mask, EnableStencilTest, draw the
		/// content, then DisableStencil. Here colour writes are off, so drawn quads only stamp
		/// writeVal into the stencil.
		/// </summary>
		public void EnableStencilWrite (int writeVal)
		{
			FlushBuffers ();

			GL.Enable (EnableCap.StencilTest);
			GL.StencilFunc (StencilFunction.Always, writeVal, 0xFF);
			GL.StencilOp (StencilOp.Keep, StencilOp.Keep, StencilOp.Replace);
			GL.StencilMask (0xFF);
			GL.ColorMask (false, false, false, false);
		}

		/// <summary>
		/// Does not enable the stencil test itself and relies on EnableStencilWrite having done so;
		/// mask 0x00 stops further stencil writes.
		/// </summary>
		public void EnableStencilTest (int testVal)
		{
			FlushBuffers ();

			GL.StencilFunc (StencilFunction.Equal, testVal, 0xFF);
			GL.StencilMask (0x00);
			GL.StencilOp (StencilOp.Keep, StencilOp.Keep, StencilOp.Replace);
			GL.ColorMask (true, true, true, true);
		}

		public void	DisableStencil ()
		{
			FlushBuffers ();

			// The write mask is restored before disabling, because glClear obeys the stencil mask
			// and a 0x00 mask would stop later stencil clears.
			GL.StencilMask (0xFF);
			GL.Disable (EnableCap.StencilTest);
		}
	}
}
