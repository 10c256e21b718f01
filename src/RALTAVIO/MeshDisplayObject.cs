/*
 * Draws a sprite's image region as a grid of meshX by meshY cells, so that each grid point can be
 * raised, lowered or faded on its own. The constructor lays out (meshX+1)*(meshY+1) points with
 * matching UVs and two triangles per cell, and uploads the fixed index list once. Render rebuilds
 * the interleaved vertex array only when transform data is stale, and streams it to the GPU
 * whenever it has been touched. The SetY and alpha methods patch single slots of that array in
 * place and mark it for restreaming.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OpenTK;
using OpenTK.Graphics.ES20;
using System.Drawing;

namespace RALTAVIO
{
    public class MeshDisplayObject : DisplayObject, System.IDisposable
    {
        private Shader basicEffect;
        private StreamingArrayBuffer<float> vertexArray;
        private ArrayBuffer<ushort> indexArray;
        /// <summary>
        /// Model-space grid points, stored row by row; UVs, alphaMap and yOffsetMap share the same
        /// index, x + y*(meshSizeX+1).
        /// </summary>
        private List<Vector4> Vertices;
        private List<Vector2> UVs;
        /// <summary>
        /// Six floats per point: x, negated y plus offset, z, alpha, u, v. The GPU reads the first
        /// four as position, so alpha travels in the fourth position component.
        /// </summary>
        private float[] transformedVertices;
        /// <summary>
        /// Per-point alpha, kept in 0..1 by the Set and Adjust methods and multiplied by WorldAlpha
        /// when written out.
        /// </summary>
        private float[] alphaMap;
        private ushort[] indices;
        /// <summary>
        /// Per-point vertical offset, added to y before it is negated; every entry is zero until
        /// SetY is called.
        /// </summary>
        private float[] yOffsetMap;

        private int meshSizeX;
        private int meshSizeY;
        /// <summary>
        /// Set whenever transformedVertices changes; the next Render uploads the array and clears
        /// the flag.
        /// </summary>
        private bool restreamVerts;

        private Texture Texture;

        public MeshDisplayObject(TextureImage sprite, int meshX, int meshY, float defaultAlpha = 1f)
        {
            meshSizeX = meshX;
            meshSizeY = meshY;

            var sposition = sprite.ImageData.XY;
            var suv = sprite.ImageData.UV;

            Vertices = new List<Vector4>();
            UVs = new List<Vector2>();
            List<ushort> meshIndices = new List<ushort>();

            // Grid step as a fraction of the sprite: meshX of 4 gives 0.25, so the columns sit at
            // 0, 0.25, 0.5, 0.75 and 1.
            var meshSpacingU = 1f / meshX;
            var meshSpacingV = 1f / meshY;

            // Both loops run to <= so that each direction has one more point than cells.
            for (int mj = 0; mj <= meshY; mj++)
            {
                for (int mi = 0; mi <= meshX; mi++)
                {
                    Vertices.Add(new Vector4(sposition[0] + (sposition[2] - sposition[0]) * mi * meshSpacingU,
                                             sposition[1] + (sposition[3] - sposition[1]) * mj * meshSpacingV,
                                             0f,
                                             1f));
                    UVs.Add(new Vector2(suv[0] + (suv[2] - suv[0]) * mi * meshSpacingU,
                                        1f - (suv[1] + (suv[3] - suv[1]) * mj * meshSpacingV)));

                    // Only points with a cell to their right and below start a cell. Each cell
                    // emits two triangles, so with meshX 2 cell (0,0) uses 0,1,3 and 1,3,4.
                    // Indices are ushort, so the grid must stay at or below 65536 points.
                    if (mi < meshX && mj < meshY)
                    {
                        meshIndices.Add((ushort)(mi + mj * (meshX + 1)));
                        meshIndices.Add((ushort)(mi + 1 + mj * (meshX + 1)));
                        meshIndices.Add((ushort)(mi + (mj + 1) * (meshX + 1)));

                        meshIndices.Add((ushort)(mi + 1 + mj * (meshX + 1)));
                        meshIndices.Add((ushort)(mi + (mj + 1) * (meshX + 1)));
                        meshIndices.Add((ushort)(mi + 1 + (mj + 1) * (meshX + 1)));
                    }
                }
            }

            indices = meshIndices.ToArray();

            // Six floats per point, matching the stride given to the vertex buffer below.
            transformedVertices = new float[6 * Vertices.Count()];
            alphaMap = new float[(meshX + 1) * (meshY + 1)];
            for (int i = 0; i < alphaMap.Length; i++)
            {
                alphaMap[i] = defaultAlpha;
            }

            yOffsetMap = new float[(meshX + 1) * (meshY + 1)];

            Texture = sprite.Texture;
            basicEffect = ShaderManager.Instance.LoadEffect("Shader.vsh", "Shader.fsh", true); 
            basicEffect.SetUniform("tex0", sprite.Texture);
            vertexArray = BufferManager.Instance.CreateStreamingBuffer<float>(BufferTarget.ArrayBuffer, transformedVertices.Length);
            indexArray = BufferManager.Instance.CreateArrayBuffer<ushort>(BufferTarget.ElementArrayBuffer);

            // Stride 6: floats 0 to 3 feed POSITION and floats 4 and 5 feed UV.
            vertexArray.SetLayout(VertexAttribute.POSITION, 4, 0, 6);
            vertexArray.SetLayout(VertexAttribute.UV, 2, 4, 6);

            // Indices never change after construction, so they are uploaded once as static data.
            indexArray.SetBufferData(indices, indices.Length, BufferUsage.StaticDraw);
        }

        public override void Render(BufferedRenderTarget target, bool parentGPUDataWasUpdated = false)
        {
            // Called first so that anything the target has batched is handled before this mesh
            // draws on its own.
            target.FlushBuffers();

            // A full rebuild happens only when this object's or a parent's data is stale;
            // otherwise edits made by SetY or the alpha methods are already in the array.
            if (gpuDataIsOutOfDate || parentGPUDataWasUpdated)
            {
                for (int i = 0, iEnd = Vertices.Count; i < iEnd; i++)
                {
                    var v = Vertices[i];
                    var uv = UVs[i];
                    var tv = Vector4.Transform(v, WorldTransform);
 
                    int ti = i * 6;
                    transformedVertices[ti + 0] = tv.X;
                    // The offset is added before y is negated, and SetY relies on this sign when
                    // it patches the slot.
                    transformedVertices[ti + 1] = -(tv.Y + yOffsetMap[i]);
                    transformedVertices[ti + 2] = tv.Z;
                    transformedVertices[ti + 3] = WorldAlpha * alphaMap[i];

                    transformedVertices[ti + 4] = uv.X;
                    transformedVertices[ti + 5] = uv.Y;
                }

                restreamVerts = true;
                // The projection is refreshed only on a rebuild.
                basicEffect.SetUniform("proj", target.View.ProjectionMatrix);
            }

            if (restreamVerts)
            {
                vertexArray.UpdateBufferData(transformedVertices, transformedVertices.Length, BufferUsage.DynamicDraw);
                restreamVerts = false;
            }
            // Hidden or nearly transparent meshes skip the draw but still stream their data and
            // still call base.Render.
            if (Visible && localAlpha > 0.01f)
            {
                target.Render(vertexArray, indexArray, basicEffect);
            }

            base.Render(target, parentGPUDataWasUpdated);
        }

        /// <summary>
        /// Bounds are the min/max of every vertex transformed into the caller's local space, joined
        /// with the base bounds when base returns any. SetY offsets are not included.
        /// </summary>
        protected override RectangleF? GetBoundsImpl(Matrix4 globalToLocal)
        {
            var parentBounds = base.GetBoundsImpl(globalToLocal);
            var minX = float.MaxValue;
            var minY = float.MaxValue;
            var maxX = float.MinValue;
            var maxY = float.MinValue;

            for (int i = 0, iEnd = Vertices.Count; i < iEnd; i++)
            {
                var v = Vertices[i];
                var tv = Vector4.Transform(v, WorldTransform * globalToLocal);

                minX = Math.Min(tv.X, minX);
                maxX = Math.Max(tv.X, maxX);
                minY = Math.Min(tv.Y, minY);
                maxY = Math.Max(tv.Y, maxY);
            }

            RectangleF? thisBounds = new RectangleF(minX, minY, maxX - minX, maxY - minY);
            return parentBounds == null ? thisBounds : RectangleF.Union(thisBounds.Value, parentBounds.Value);
        }

        /// <summary>
        /// u and v in 0..1 pick the nearest grid point: with meshSizeX 4, u 0.3 gives 1.2, which
        /// rounds to column 1. Points outside the grid are ignored, but restreaming is still
        /// flagged. The slot is patched by undoing the old offset and applying the new one.
        /// </summary>
        public void SetY(float u, float v, float value)
        {
            int x = (int)Math.Round(u * meshSizeX);
            int y = (int)Math.Round(v * meshSizeY);

            if (x >= 0 && y >= 0 && x <= meshSizeX && y <= meshSizeY)
            {
                int i = x + y * (meshSizeX + 1);

                transformedVertices[i * 6 + 1] += yOffsetMap[i];
                yOffsetMap[i] = value;
                transformedVertices[i * 6 + 1] -= value;
            }

            restreamVerts = true;
        }

        /// <summary>
        /// Uses the same grid lookup as SetY; the value is clamped to 0..1 and the slot's alpha is
        /// refreshed at once.
        /// </summary>
        public void SetAlphaMap(float u, float v, float value)
        {
            int x = (int)Math.Round(u * meshSizeX);
            int y = (int)Math.Round(v * meshSizeY);

            if (x >= 0 && y >= 0 && x <= meshSizeX && y <= meshSizeY)
            {
                int i = x + y * (meshSizeX + 1);

                alphaMap[i] = value;
                alphaMap[i] = Math.Min(1f, Math.Max(0f, alphaMap[i]));

                transformedVertices[i * 6 + 3] = WorldAlpha * alphaMap[i];
            }

            restreamVerts = true;
        }

        /// <summary>
        /// Adds to the current alpha and then clamps, so 0.9 plus 0.3 stores 1.
        /// </summary>
        public void AdjustAlphaMap(float x, float y, float adjust)
        {
            int mx = (int)Math.Round(x * meshSizeX);
            int my = (int)Math.Round(y * meshSizeY);

            if (mx >= 0 && my >= 0 && mx <= meshSizeX && my <= meshSizeY)
            {
                int i = mx + my * (meshSizeX + 1);

                alphaMap[i] += adjust;
                alphaMap[i] = Math.Min(1f, Math.Max(0f, alphaMap[i]));

                transformedVertices[i * 6 + 3] = WorldAlpha * alphaMap[i];
            }

            restreamVerts = true;
        }

        /// <summary>
        /// Multiplies the alpha without clamping, so a factor above 1 can push it past 1.
        /// </summary>
        public void ScaleAlphaMap(float x, float y, float adjust)
        {
            int mx = (int)Math.Round(x * meshSizeX);
            int my = (int)Math.Round(y * meshSizeY);

            if (mx >= 0 && my >= 0 && mx <= meshSizeX && my <= meshSizeY)
            {
                int i = mx + my * (meshSizeX + 1);

                alphaMap[i] *= adjust;

                transformedVertices[i * 6 + 3] = WorldAlpha * alphaMap[i];
            }

            restreamVerts = true;
        }

        /// <summary>
        /// The texture comes from the sprite and is not released here.
        /// </summary>
        public void Dispose()
        {
            ResourcePool.ReleaseResource(vertexArray);
            ResourcePool.ReleaseResource(indexArray);
            ResourcePool.ReleaseResource(basicEffect);
        }
    }
}
