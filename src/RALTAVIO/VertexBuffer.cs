/*
 * GL buffer objects with a described vertex layout. ArrayBuffer holds the GL buffer id, its target
 * and a list of attribute layouts. Its Bind tracks the current array and element-array buffers in
 * static fields, so repeated binds skip the GL call. ArrayBuffer<T> uploads typed arrays:
 * SetBufferData creates the GL buffer on first use and replaces the whole store, while
 * UpdateBufferData overwrites data from the start of the store. Shader.BindVertexAttributes looks
 * up layouts here by lower-cased attribute name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using OpenTK.Graphics.ES20;

namespace RALTAVIO
{
    /// <summary>
    /// Offset, Count and Stride are measured in floats; Shader converts them to bytes.
    /// </summary>
    public class VertexAttributeDefinition
    {
        public VertexAttribute Attribute;
        public int Offset;
        public int Count;
        public int Stride;
    }

    // Base class for all buffers
    public class ArrayBuffer : GLResource
    {
        protected BufferTarget target;
        public List<VertexAttributeDefinition> Attributes;

        /// <summary>
        /// A value of -1 means no GL buffer has been generated yet.
        /// </summary>
        protected int BufferId = -1;
        /// <summary>
        /// These caches are shared by all buffers and only reflect bindings made through Bind.
        /// </summary>
        public static int CurrentArrayBuffer;
        public static int CurrentElementArrayBuffer;

        public ArrayBuffer(BufferTarget target)
        {
            this.target = target;
            Attributes = new List<VertexAttributeDefinition>();
        }

        protected void Create()
        {
            GL.GenBuffers(1, out BufferId);
        }

        /// <summary>
        /// Bind(null) unbinds both targets, whichever buffers were bound to them.
        /// </summary>
        public override void Release()
        {
            if (BufferId != -1)
            {
                GL.DeleteBuffers(1, new[] {BufferId});
            }
            BufferId = -1;
            Bind(null);
        }

        /// <summary>
        /// Layouts are appended without checking for duplicates, and FindAttribute returns the
        /// first match.
        /// </summary>
        public void SetLayout(VertexAttribute attrib, int count, int offset, int stride)
        {
            var definition = new VertexAttributeDefinition
            {
                Attribute = attrib,
                Count = count,
                Offset = offset,
                Stride = stride,
            };
            Attributes.Add(definition);
        }

        public VertexAttributeDefinition FindAttribute(string name)
        {
            // An enum member named Position, for example, becomes "position" before the
            // case-sensitive comparison.
            return Attributes.FirstOrDefault((attr) => attr.Attribute.ToString().ToLowerInvariant().Equals(name));
        }

        public static void Bind(ArrayBuffer array)
        {
            if (array != null)
            {
                // Buffers with any other target are not bound by this method.
                if (array.target == BufferTarget.ArrayBuffer && CurrentArrayBuffer != array.BufferId)
                {
                    TK421Helper.Verify(() => { GL.BindBuffer(array.target, CurrentArrayBuffer = array.BufferId); });
                }
                if (array.target == BufferTarget.ElementArrayBuffer && CurrentElementArrayBuffer != array.BufferId)
                {
                    TK421Helper.Verify(() => { GL.BindBuffer(array.target, CurrentElementArrayBuffer = array.BufferId); });
                }
            }
            else
            {
                GL.BindBuffer(BufferTarget.ArrayBuffer, 0);
                GL.BindBuffer(BufferTarget.ElementArrayBuffer, 0);
                CurrentArrayBuffer = CurrentElementArrayBuffer = -1;
            }
        }

        public virtual int BufferSize { get; protected set; }
    }

    // Buffer with a fixed known size
    public class ArrayBuffer<T> : ArrayBuffer where T : struct, IComparable
    {
        public ArrayBuffer(BufferTarget target) : base(target)
        {
        }

        // SetBufferData(arr, count) replaces the currently stored data with arr[0...count], and sets the buffer size to count.
        public void SetBufferData(T[] array, int count, BufferUsage usage = BufferUsage.StaticDraw)
        {
            if (BufferId == -1)
            {
                Create();
            }

            // Marshal.SizeOf<T> gives the bytes per element, so 10 floats make 40 bytes.
            int dataSize = count * Marshal.SizeOf<T>();

            Bind(this);

            GL.BufferData(target, new IntPtr(dataSize), array, usage);
           
            Size = dataSize;
            BufferSize = count;
            Description = string.Format("{0}, {1} elements", target, BufferSize);
        }

        // UpdateBufferData(arr, count) replaces any overlapping currently stored data with the new data; it doesn't change the buffer size, and you cannot call it before
        // SetBufferData() has created the buffer with some data initially
        public void UpdateBufferData(T[] array, int count, BufferUsage usage = BufferUsage.StaticDraw)
        {
            if (BufferId == -1)
            {
                Create();
            }

            int dataSize = count * Marshal.SizeOf<T>();

            Bind(this);

            // Writes starting at offset zero of the existing store. Size and BufferSize are then
            // set to this update's count, while the GL store keeps its earlier length.
            GL.BufferSubData(target, System.IntPtr.Zero, new System.IntPtr(dataSize), array);

            Size = dataSize;
            BufferSize = count;
            Description = string.Format("{0}, {1} elements", target, BufferSize);
        }
    }
}
