/*
 * Draws a textured polygon with its own GPU vertex and index buffers and can cut it along a line
 * into two new pieces. Positions and UVs are kept on the CPU; the Update methods replace them and
 * mark the GPU copy stale, and Render rebuilds interleaved data from the world transform only when
 * that flag or the parent's flag is set. Split classifies vertices by signed distance to the line,
 * inserts interpolated points where edges cross it, and triangulates each side as a fan from its
 * first vertex. Dispose returns the buffers and shader to the resource pool but leaves the
 * texture, which split pieces share.
 */
using System;
using System.Drawing;
using System.Linq;
using Millipede.Core;
using OpenTK;

namespace RALTAVIO
{
	/// <summary>
	/// A display object which has some number of vertices which can be altered by the min and max
	/// values of the corresponding vertices
	/// </summary>
	public class SliceableMeshDisplayObject : DisplayObject, IDisposable
	{
		/// <summary>
		/// Interleaved copy sent to vertexArray, six floats per vertex (x, negated y, z,
		/// WorldAlpha, u, v); vertex 2 fills indices 12 to 17.
		/// </summary>
		float[] transformedVertices;
		readonly StreamingArrayBuffer<float> vertexArray;
		readonly ArrayBuffer<ushort> indexArray;
		readonly Shader basicEffect;

		public SliceableMeshDisplayObject(Texture texture, ImageDisplayObject ido)
		{
			BlendMode = BlendMode.Default;
			// Corners are taken as 0, 2, 3, 1; the fan indices below and Split's walk over
			// consecutive vertices both treat this order as the polygon's outline.
			Vertices = new[] { ido.Vertices[0], ido.Vertices[2], ido.Vertices[3], ido.Vertices[1] };
			UVs = new[] { ido.UVs[0], ido.UVs[2], ido.UVs[3], ido.UVs[1] };
			Texture = texture;

			vertexArray = BufferManager.Instance.CreateStreamingBuffer<float>(OpenTK.Graphics.ES20.BufferTarget.ArrayBuffer, Vertices.Length*6);
			indexArray = BufferManager.Instance.CreateArrayBuffer<ushort>(OpenTK.Graphics.ES20.BufferTarget.ElementArrayBuffer);

			// Position reads four floats at offset 0 and UV two at offset 4, both with stride six;
			// the fourth position float carries WorldAlpha, not a w value.
			vertexArray.SetLayout(VertexAttribute.POSITION, 4, 0, 6);
			vertexArray.SetLayout(VertexAttribute.UV, 2, 4, 6);

			// Two triangles fanned from vertex 0 cover the four reordered corners.
			indexArray.SetBufferData(new ushort[] { 0, 1, 2, 0, 2, 3 }, 6, OpenTK.Graphics.ES20.BufferUsage.StaticDraw);

			basicEffect = ShaderManager.Instance.LoadEffect("Shader.vsh", "Shader.fsh", true);
			// tex0 is bound only here and in UpdateTexture, so a texture change must go through
			// UpdateTexture.
			basicEffect.SetUniform("tex0", Texture);
		}

		/// <summary>
		/// Used by Split; verts and uvs must match in length and inds must index into them.
		/// BlendMode is not set, so it keeps BlendMode.Default, the enum's zero value.
		/// </summary>
		public SliceableMeshDisplayObject(Texture texture, Vector4[] verts, Vector2[] uvs, ushort[] inds)
		{
			Vertices = verts;
			UVs = uvs;
			Texture = texture;

			vertexArray = BufferManager.Instance.CreateStreamingBuffer<float>(OpenTK.Graphics.ES20.BufferTarget.ArrayBuffer, Vertices.Length*6);
			indexArray = BufferManager.Instance.CreateArrayBuffer<ushort>(OpenTK.Graphics.ES20.BufferTarget.ElementArrayBuffer);

			vertexArray.SetLayout(VertexAttribute.POSITION, 4, 0, 6);
			vertexArray.SetLayout(VertexAttribute.UV, 2, 4, 6);

			indexArray.SetBufferData(inds, inds.Length, OpenTK.Graphics.ES20.BufferUsage.StaticDraw);

			basicEffect = ShaderManager.Instance.LoadEffect("Shader.vsh", "Shader.fsh", true);
			basicEffect.SetUniform("tex0", Texture);
		}

		public Texture Texture { get; private set; }

		public Shader CustomShader { get; set; }

		public BlendMode BlendMode { get; set; }

		public Vector4[] Vertices { get; private set; }

		public Vector2[] UVs { get; private set; }

		#region Public API

		public void UpdateTexture(Texture texture)
		{
			Texture = texture;
			basicEffect.SetUniform("tex0", Texture);
		}

		public void UpdateVerts(Vector4[] verts)
		{
			// Only the reference is stored; Render reads UVs[i] for every vertex, so verts must be
			// no longer than UVs.
			Vertices = verts;
			gpuDataIsOutOfDate = true;
		}

		public void UpdateUVs(Vector2[] uvs)
		{
			// Needs at least four entries and always yields four, reordered 0, 2, 3, 1 as in the
			// first constructor.
			UVs = new[] { uvs[0], uvs[2], uvs[3], uvs[1] };
			gpuDataIsOutOfDate = true;
		}

		#endregion

		public override void Render(BufferedRenderTarget target, bool parentGPUDataWasUpdated = false)
		{
			// Flushed first so geometry already batched on the target is drawn before this
			// object's own buffers.
			target.FlushBuffers();

			// The transform, alpha and projection are baked into the buffer, so any change to them
			// needs this rebuild.
			if (gpuDataIsOutOfDate || parentGPUDataWasUpdated)
			{
				var wt = WorldTransform;
				transformedVertices = new float[Vertices.Length * 6];

				for (int i = 0, n = Vertices.Length; i < n; i++)
				{
					var v = Vertices[i];
					var uv = UVs[i];
					var t = Vector4.Transform(v, wt);
					var ofs = i*6;
					transformedVertices[ofs + 0] = t.X;
					transformedVertices[ofs + 1] = -t.Y;
					transformedVertices[ofs + 2] = t.Z;
					transformedVertices[ofs + 3] = WorldAlpha;
					transformedVertices[ofs + 4] = uv.X;
					transformedVertices[ofs + 5] = uv.Y;
				}

				basicEffect.SetUniform("proj", target.View.ProjectionMatrix);
				vertexArray.UpdateBufferData(transformedVertices, transformedVertices.Length, OpenTK.Graphics.ES20.BufferUsage.StreamDraw);
			}

			// Drawing is skipped when hidden or when localAlpha is at most 0.01, though the buffer
			// is still rebuilt above.
			if (Visible && localAlpha > 0.01f)
				target.Render(vertexArray, indexArray, basicEffect);

			base.Render(target, parentGPUDataWasUpdated);
		}

		protected override RectangleF? GetBoundsImpl(Matrix4 globalToLocal)
		{
			var baseRect = base.GetBoundsImpl(globalToLocal);

			float x1 = float.MaxValue;
			float y1 = float.MaxValue;
			float x2 = float.MinValue;
			float y2 = float.MinValue;

			// Every vertex is mapped into the caller's space and the min and max of X and Y form
			// the box, merged with the base bounds when there are any.
			var m = WorldTransform * globalToLocal;
			foreach (var v in Vertices)
			{
				var t = Vector4.Transform(v, m);
				x1 = Math.Min(t.X, x1);
				x2 = Math.Max(t.X, x2);
				y1 = Math.Min(t.Y, y1);
				y2 = Math.Max(t.Y, y2);
			}

			var res = new RectangleF(x1, y1, x2 - x1, y2 - y1);
			return baseRect.HasValue ? RectangleF.Union(res, baseRect.Value) : res;
		}

		public SliceableMeshDisplayObject[] SplitMiddle()
		{
			// The two points only set a vertical direction; with Vertices[0].X 0 and Vertices[3].X
			// 100 the cut is the line x = 50.
			var p1 = new PointF(Vertices[0].X + (Vertices[3].X - Vertices[0].X) * 0.5f, 10);
			var p2 = new PointF(Vertices[0].X + (Vertices[3].X - Vertices[0].X) * 0.5f, 0);
			return Split(p1, p2);
		}

		/** This will split into 2 new Slicables, dividing the vertices and uvs at the intersection between the geometry and the line.
 		 * All inner points are preserved and 2 points are added at the intersection points
 		 * Returns 2 new SliceableMeshDisplayObject corresponding to the left and right divison of the mesh, or itself if no intersection found.
 		 */
		public SliceableMeshDisplayObject[] Split(PointF p1, PointF p2)
		{
			float d = MilliMath.Length(MilliMath.Subtract(p2, p1));
			// Points closer than 0.0001 define no line, so the mesh is returned unsplit.
			if (d < 0.0001f)
			{
				return new[] { this };
			}

			var v = Vertices;

			float A = p2.Y - p1.Y; //A=By-Ay
			float B = p2.X - p1.X; //B=Bx-Ax
			float C = p1.Y*p2.X - p2.Y*p1.X; //C=Ay*Bx-By*Ax

			float AA = A*A;
			float BB = B*B;
			double sqrr_a_plus_b = Math.Sqrt(AA + BB);

			// Signed perpendicular distance to the line. For SplitMiddle's points (50,10) and
			// (50,0), A is -10, B is 0 and C is 500, giving 50 - x, so vertices left of x = 50 are
			// positive.
			Func<Vector4, float> dist = p => (float)((A * p.X - B * p.Y + C) / sqrr_a_plus_b);
			float[] d_i = v.Select(t => dist(t)).ToArray();

			var left_vs = new System.Collections.Generic.List<Vector4>();
			var right_vs = new System.Collections.Generic.List<Vector4>();
			var left_uv = new System.Collections.Generic.List<Vector2>();
			var right_uv = new System.Collections.Generic.List<Vector2>();

			for (var i = 0; i < v.Length; i++)
			{
				var cur_point = i;
				var next_point = (i + 1) % v.Length;


				// A vertex within 0.0001 of the line joins neither side and its outgoing edge is
				// not tested.
				if (Math.Abs(d_i[cur_point]) < 0.0001f)
				{
					continue;
				}

				if (d_i[cur_point] > 0)
				{
					left_vs.Add(v[cur_point]);
					left_uv.Add(UVs[cur_point]);
				}
				else
				{
					right_vs.Add(v[cur_point]);
					right_uv.Add(UVs[cur_point]);
				}

				// A sign change means the edge crosses the line; the crossing point is added to
				// both sides in walk order, keeping each side an ordered outline.
				if (Math.Sign(d_i[next_point]) != Math.Sign(d_i[cur_point]))
				{
					// Distance varies linearly along the edge, so with distances 20 and -30 the
					// crossing lies at t = 0.4 from the current vertex.
					float t = Math.Abs(d_i[cur_point]) / (Math.Abs(d_i[cur_point]) + Math.Abs(d_i[next_point]));
					var l_i = GetSegmentIntersectionPoint(v[cur_point], v[next_point], t);
					right_vs.Add(l_i);
					left_vs.Add(l_i);

					//calculate texture coords at intersection point
					var uvI = GetSegmentIntersectionPoint(UVs[cur_point], UVs[next_point], t);
					left_uv.Add(uvI);
					right_uv.Add(uvI);
				}
			}

			//late out if we don't have an intersection, or a side is too small to be a polygon
			if (right_vs.Count < 3 || left_vs.Count < 3)
			{
				return new[] { this };
			}
				
			// Fan triangulation: n points give n - 2 triangles, so five points give 0,1,2, 0,2,3,
			// 0,3,4.
			var lNumTrisIndices = (left_vs.Count - 2) * 3;
			var leftIndices = new ushort[lNumTrisIndices];

			for (ushort i = 0; i < lNumTrisIndices / 3; i++)
			{
				leftIndices[3 * i] = 0;
				leftIndices[3 * i + 1] = (ushort)(i + 1);
				leftIndices[3 * i + 2] = (ushort)(i + 2);
			}

			var rNumTrisIndices = (right_vs.Count - 2) * 3;
			var rightIndices = new ushort[rNumTrisIndices];

			for (ushort i = 0; i < rNumTrisIndices / 3; i++)
			{
				rightIndices[3 * i] = 0;
				rightIndices[3 * i + 1] = (ushort)(i + 1);
				rightIndices[3 * i + 2] = (ushort)(i + 2);
			}

			// Only Position and Scale are set on the new pieces; this object is neither changed
			// nor disposed.
			return new[]{ 
				new SliceableMeshDisplayObject(this.Texture, left_vs.ToArray(), left_uv.ToArray(), leftIndices) {Position = Position, Scale = Scale},
				new SliceableMeshDisplayObject(this.Texture, right_vs.ToArray(), right_uv.ToArray(), rightIndices) {Position = Position, Scale = Scale}
			};
		}

		public Vector4 GetSegmentIntersectionPoint(Vector4 start, Vector4 end, double t)
		{
			// Linear interpolation: t = 0 gives start and t = 1 gives end.
			return start + ((end - start) * (float)t);
		}

		public Vector2 GetSegmentIntersectionPoint(Vector2 start, Vector2 end, double t)
		{
			return start + ((end - start) * (float)t);
		}

		public void Dispose()
		{
			// Texture is not released here, since split pieces keep sharing it.
			ResourcePool.ReleaseResource(vertexArray);
			ResourcePool.ReleaseResource(indexArray);
			ResourcePool.ReleaseResource(basicEffect);
		}

	}
}
