/*
 * A GL buffer of fixed capacity that is filled by appending arrays into a CPU-side staging array
 * and then uploaded in one call. The constructor creates the GL store at full capacity. AddValues
 * appends an array only when all of it fits, UpdateBuffer uploads just the filled prefix, and
 * Reset rewinds the write offset for the next batch. BufferSize reports the number of elements
 * appended, not the capacity.
 */
using System;
using System.Runtime.InteropServices;
using OpenTK.Graphics.ES20;

namespace RALTAVIO
{
    public class StreamingArrayBuffer<T> : ArrayBuffer<T> where T : struct, IComparable
    {
        protected T[] content;
        protected int currentOffset;

        public StreamingArrayBuffer(BufferTarget target, int maxSize) : base(target)
        {
            this.content = new T[maxSize];
            SetBufferData(content, content.Length, BufferUsage.StreamDraw);
        }

        public bool HasSpaceFor(int length)
        {
            return length + currentOffset <= content.Length;
        }

        /// <summary>
        /// Appending is all-or-nothing: with capacity 100 and offset 90, adding 20 values returns
        /// false and copies nothing.
        /// </summary>
        public bool AddValues(T[] values)
        {
            if (values.Length + currentOffset > content.Length)
            {
                return false;
            }
            Array.Copy(values, 0, content, currentOffset, values.Length);
            currentOffset += values.Length;
            return true;
        }

        public void UpdateBuffer()
        {
            // With 30 floats appended, 120 bytes are uploaded, and BufferData reallocates the GL
            // store at that size.
            int dataSize = currentOffset * Marshal.SizeOf<T>();
            Bind(this);
            GL.BufferData(target, new IntPtr(dataSize), content, BufferUsage.StreamDraw);
        }

        public void Reset()
        {
            // The staging array is not cleared; later appends simply overwrite it from the start.
            currentOffset = 0;
        }

        public override int BufferSize => currentOffset;
    }
}
