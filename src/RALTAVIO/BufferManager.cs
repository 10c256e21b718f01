/*
 * Creates GPU buffer objects and registers each one with the current ResourcePool, so the pool
 * tracks it and releases it through its handle counting. All four factories tag their buffer with
 * the identifier RALTAVIO.Internal and give it a description that appears only in pool logs. The
 * static Instance points at the most recently constructed manager.
 */
using System;

using OpenTK.Graphics.ES20;

namespace RALTAVIO
{
	public class BufferManager {
		public static BufferManager Instance;

		public BufferManager() { Instance = this; }

		public ArrayBuffer<T> CreateArrayBuffer<T> (BufferTarget target) where T: struct, IComparable
		{
			ArrayBuffer <T> buffer = new ArrayBuffer <T> (target) {
				Description = string.Format ("{0}", target),
				Identifier = "RALTAVIO.Internal"
			};

			ResourcePool.AddResource (buffer);

			return buffer;
		}

		public StreamingArrayBuffer <T> CreateStreamingBuffer<T> (BufferTarget target, int maxSize) where T: struct, IComparable
		{
			StreamingArrayBuffer <T> buffer = new StreamingArrayBuffer <T> (target, maxSize) {
				Description = string.Format ("{0}", target),
				Identifier = "RALTAVIO.Internal"
			};

			ResourcePool.AddResource (buffer);

			return buffer;
		}

		public QuadBufferedVertexArray CreateQuadBufferedVertexArray (int maxQuads)
		{
			// Byte size is floats per quad × maxQuads × 4 bytes per float; the index array below
			// uses 2 bytes per ushort index instead.
			QuadBufferedVertexArray buffer = new QuadBufferedVertexArray (maxQuads) {
				Description = string.Format ("VertexArray: Quad buffered, {0} max", maxQuads),
				Size = QuadBufferedVertexArray.FloatsPerQuad * maxQuads * sizeof (float),
				Identifier = "RALTAVIO.Internal"
			};

			ResourcePool.AddResource (buffer);

			return buffer;
		}

		public QuadBufferedIndexArray CreateQuadBufferedIndexArray (int maxQuads)
		{
			QuadBufferedIndexArray buffer = new QuadBufferedIndexArray (maxQuads) {
				Description = string.Format ("IndexArray: Quad buffered, {0} max", maxQuads),
				Identifier = "RALTAVIO.Internal",
				Size = QuadBufferedIndexArray.IndicesPerQuad * maxQuads * sizeof(ushort)
			};

			ResourcePool.AddResource (buffer);

			return buffer;
		}
	}
}
