/*
 * Draws one textured quad in a display tree. It holds four corners and texture coordinates and
 * packs them, moved into world space, into a 24-float buffer for a BufferedRenderTarget. The
 * buffer is filled either by the matrix pass in InternalForwardMatrix or lazily in Render, when
 * the dirty flag or the parent reports changed transforms. Bounds are computed from the same
 * corners projected into a caller's space.
 */
using System.Collections.Generic;
using System.Drawing;
using OpenTK;

namespace RALTAVIO
{
	public class ImageDisplayObject : DisplayObject
	{
		private float[] transformedVertices;

		protected ImageDisplayObject ()
		{
			this.BlendMode = BlendMode.Default;
		}

		public ImageDisplayObject (TextureImage sprite)
		{
			Initialise (sprite.Texture, sprite.ImageData.XY, sprite.ImageData.UV);
		}

		public ImageDisplayObject (Texture texture, Vector2 position, Vector2 size)
		{
			var uv = new [] { 0.0f, 0.0f, 1.0f, 1.0f };
			var verts = new [] { position.X, position.Y, position.X + size.X, position.Y + size.Y };
			Initialise (texture, verts, uv);
		}

		public ImageDisplayObject(Texture texture, float [] uvs, Vector2 position, Vector2 size)
		{
			var verts = new [] { position.X, position.Y, position.X + size.X, position.Y + size.Y };
			Initialise (texture, verts, uvs);
		}

		public List<Vector4> Vertices { get; private set; }

		public List<Vector2> UVs { get; private set; } 

		public Texture Texture { get; private set; }

		public Shader CustomShader { get; set; }

		/// <summary>
		/// rawVerts and rawUVs are read as x0, y0, x1, y1. Corners are stored as (x0,y0), (x1,y0),
		/// (x0,y1), (x1,y1), V is stored as 1 - v, and the buffer holds six floats per corner. The
		/// protected constructor leaves these unset, so Initialise must run before rendering.
		/// </summary>
		public void Initialise (Texture texture, float[] rawVerts, float[] rawUVs)
		{
			this.Vertices = new List<Vector4> {
				new Vector4(rawVerts[0], rawVerts[1], 0.0f, 1.0f),
				new Vector4(rawVerts[2], rawVerts[1], 0.0f, 1.0f),
				new Vector4(rawVerts[0], rawVerts[3], 0.0f, 1.0f),
				new Vector4(rawVerts[2], rawVerts[3], 0.0f, 1.0f),
			};
			this.UVs = new List<Vector2> {
				new Vector2(rawUVs[0], 1.0f - rawUVs[1]),
				new Vector2(rawUVs[2], 1.0f - rawUVs[1]),
				new Vector2(rawUVs[0], 1.0f - rawUVs[3]),
				new Vector2(rawUVs[2], 1.0f - rawUVs[3]),
			};
			this.transformedVertices = new float [24];
			this.Texture = texture;
		}

		/// <summary>
		/// Pulls each texture coordinate pixelCount texels toward the opposite corner, which insets
		/// the quad when x0 &lt; x1 and y0 &lt; y1. On a 256-pixel-wide texture, one pixel moves u
		/// by 1/256.
		/// </summary>
		public void ShrinkUVs (int pixelCount = 1)
		{
			var eachPixel = new Vector2 (1.0f / Texture.Dimensions.Width, 1.0f / Texture.Dimensions.Height);
			UVs [0] -= pixelCount * new Vector2 (-eachPixel.X, eachPixel.Y);
			UVs [1] -= pixelCount * new Vector2 (eachPixel.X, eachPixel.Y);
			UVs [2] -= pixelCount * new Vector2 (-eachPixel.X, -eachPixel.Y);
			UVs [3] -= pixelCount * new Vector2 (eachPixel.X, -eachPixel.Y);
		}

		/// <summary>
		/// Combines the local transform with the parent's, and local alpha with parent alpha. It
		/// writes the buffer with Y negated and clears the dirty flag so the next Render reuses the
		/// buffer.
		/// </summary>
		protected override void InternalForwardMatrix (Matrix4 parentTransform, float parentAlpha)
		{
			gpuDataIsOutOfDate = false;

			Matrix4 worldMat = Matrix4.Mult (localTransform, parentTransform);
			float worldAlpha = parentAlpha * localAlpha;

			for (int i = 0, count = Vertices.Count; i < count; i++) {
				var p = Vertices [i];
				var uv = UVs [i];
				var combinedPosition = Vector4.Transform (p, worldMat);

				var idx = i * 6;
				transformedVertices [idx+0] = combinedPosition.X;
				transformedVertices [idx+1] = -combinedPosition.Y;
				transformedVertices [idx+2] = combinedPosition.Z;
				transformedVertices [idx+3] = worldAlpha;
				transformedVertices [idx+4] = uv.X;
				transformedVertices [idx+5] = uv.Y;
			}
		}

		public override void Render (BufferedRenderTarget target, bool parentGPUDataWasUpdated = false)
		{
			if (gpuDataIsOutOfDate || parentGPUDataWasUpdated) {
				var mat = WorldTransform;
				for (int i = 0, count = Vertices.Count; i < count; i++) {
					var p = Vertices [i];
					var uv = UVs [i];
					var combinedPosition = Vector4.Transform (p, mat);

					var idx = i * 6;
					transformedVertices [idx+0] = combinedPosition.X;
					transformedVertices [idx+1] = -combinedPosition.Y;
					transformedVertices [idx+2] = combinedPosition.Z;
					transformedVertices [idx+3] = WorldAlpha;
					transformedVertices [idx+4] = uv.X;
					transformedVertices [idx+5] = uv.Y;
				}
			}

			// The alpha test uses localAlpha, not the combined world alpha, and base.Render runs
			// afterwards either way.
			if (Visible && this.localAlpha > 0.01f) {
				if (CustomShader == null) {
					target.RenderBufferedQuad(Texture, transformedVertices, BlendMode, null);
				} else {
					target.RenderBufferedQuad(Texture, transformedVertices, BlendMode, CustomShader);
				}
			}

			base.Render (target, parentGPUDataWasUpdated);
		}

		/// <summary>
		/// Projects the four corners through the world transform and then globalToLocal, takes
		/// their axis-aligned box, and unions it with any bounds the base class reports.
		/// </summary>
		protected override RectangleF? GetBoundsImpl (Matrix4 globalToLocal)
		{
			var initialBounds = base.GetBoundsImpl (globalToLocal);
			float minX = float.MaxValue , minY = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue;
			Matrix4 mat = this.WorldTransform * globalToLocal;
			foreach (var v in Vertices) {
				var pos = Vector4.Transform (v, mat);
				minX = System.Math.Min(pos.X, minX);
				maxX = System.Math.Max(pos.X, maxX);
				minY = System.Math.Min(pos.Y, minY);
				maxY = System.Math.Max(pos.Y, maxY);
			}
			var thisBounds = new RectangleF (minX, minY, maxX - minX, maxY - minY);
			return initialBounds.HasValue
				? RectangleF.Union(thisBounds, initialBounds.Value) 
				: thisBounds;
		}

		public BlendMode BlendMode { get; set; }
	}
}
