/*
 * Streaming float buffer sized for a fixed number of quads at 24 floats each.
 */
using OpenTK;
using OpenTK.Graphics.ES20;

namespace RALTAVIO
{
    public class QuadBufferedVertexArray : StreamingArrayBuffer<float>
    {
        /// <summary>
        /// Four corners of six floats each, matching the stride set by QuadBuffer.
        /// </summary>
        public static readonly int FloatsPerQuad = 24;

        public QuadBufferedVertexArray(int maxQuads) : base(BufferTarget.ArrayBuffer, maxQuads * FloatsPerQuad)
        {
        }

        public bool InsertQuad(float[] quadVertices)
        {
            var ret = AddValues(quadVertices);
            return ret;
        }
    }
}
