using OpenTK.Graphics.ES20;

namespace RALTAVIO
{
    public class QuadBufferedIndexArray : StreamingArrayBuffer<ushort>
    {
        /// <summary>
        /// Two triangles over the quad's four vertices.
        /// </summary>
        public static readonly int IndicesPerQuad = 6;

        public QuadBufferedIndexArray(int maxQuads) : base(BufferTarget.ElementArrayBuffer, maxQuads * IndicesPerQuad)
        {
        }

        /// <summary>
        /// Indexes the next quad of the vertex array, whose corners come TL, TR, BL, BR.
        /// </summary>
        public bool InsertQuad()
        {
            var first = (ushort)(currentOffset / IndicesPerQuad * 4);
            return AddValues(new ushort[] { first, (ushort)(first + 1), (ushort)(first + 2), (ushort)(first + 2), (ushort)(first + 1), (ushort)(first + 3) });
        }
    }
}
