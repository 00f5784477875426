// Stand-in for UnityEngine's GraphicsBuffer and ComputeBuffer: sized byte storage that keeps a copy of the data set into it.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    internal sealed class BufferStore
    {
        public readonly int count, stride;
        public byte[] bytes;

        public BufferStore(int count, int stride)
        {
            if (count <= 0) throw new ArgumentException("Attempting to create a zero length compute buffer", nameof(count));
            // This rejects a stride of 2, whereas Unity accepts it for 16-bit index buffers.
            if (stride <= 0 || stride % 4 != 0) throw new ArgumentException("Stride must be a multiple of 4 and greater than 0", nameof(stride));
            this.count = count;
            this.stride = stride;
            bytes = new byte[count * stride];
        }

        public void Set<T>(ReadOnlySpan<T> data, int managedStart, int bufferStart, int n) where T : struct
        {
            var src = MemoryMarshal.AsBytes(data.Slice(managedStart, n));
            int offset = bufferStart * Unsafe.SizeOf<T>();
            if (offset + src.Length > bytes.Length) throw new ArgumentException("Data exceeds the buffer size");
            src.CopyTo(bytes.AsSpan(offset));
        }

        public void Get<T>(Span<T> data, int managedStart, int bufferStart, int n) where T : struct
        {
            int size = Unsafe.SizeOf<T>();
            int len = Math.Min(n * size, bytes.Length - bufferStart * size);
            bytes.AsSpan(bufferStart * size, len).CopyTo(MemoryMarshal.AsBytes(data.Slice(managedStart, n)));
        }
    }

    public sealed class GraphicsBuffer : StandIn.StoredBuffer
    {
        [Flags]
        public enum Target { Vertex = 1, Index = 2, CopySource = 4, CopyDestination = 8, Structured = 16, Raw = 32, Append = 64, Counter = 128, IndirectArguments = 256, Constant = 512 }

        public GraphicsBuffer(Target target, int count, int stride) : base(count, stride)
        {
            this.target = target;
        }

        public Target target { get; }
    }

    public enum ComputeBufferType { Default = 0, Raw = 1, Append = 2, Counter = 4, Constant = 8, Structured = 16, IndirectArguments = 256 }

    public sealed class ComputeBuffer : StandIn.StoredBuffer
    {
        public ComputeBuffer(int count, int stride) : this(count, stride, ComputeBufferType.Default) { }
        public ComputeBuffer(int count, int stride, ComputeBufferType type) : base(count, stride)
        {
            this.type = type;
        }

        public ComputeBufferType type { get; }
    }
}

namespace UnityEngine.StandIn
{
    /// <summary>
    /// What GraphicsBuffer and ComputeBuffer share: the size, the name, release and the data calls over one store.
    /// </summary>
    public abstract class StoredBuffer : IDisposable
    {
        private BufferStore store;

        private protected StoredBuffer(int count, int stride)
        {
            store = new BufferStore(count, stride);
        }

        public int count => store?.count ?? 0;
        public int stride => store?.stride ?? 0;
        public string name { get; set; }
        public bool IsValid() => store != null;
        public void Release() => store = null;
        public void Dispose() => Release();

        public void SetData<T>(T[] data) where T : struct => store.Set<T>(data, 0, 0, data.Length);
        public void SetData<T>(List<T> data) where T : struct => store.Set<T>(CollectionsMarshal.AsSpan(data), 0, 0, data.Count);
        public void SetData<T>(T[] data, int managedBufferStartIndex, int computeBufferStartIndex, int count) where T : struct => store.Set<T>(data, managedBufferStartIndex, computeBufferStartIndex, count);
        public void SetData<T>(List<T> data, int managedBufferStartIndex, int computeBufferStartIndex, int count) where T : struct => store.Set<T>(CollectionsMarshal.AsSpan(data), managedBufferStartIndex, computeBufferStartIndex, count);
        public void GetData<T>(T[] data) where T : struct => store.Get<T>(data, 0, 0, data.Length);
        public void GetData<T>(T[] data, int managedBufferStartIndex, int computeBufferStartIndex, int count) where T : struct => store.Get<T>(data, managedBufferStartIndex, computeBufferStartIndex, count);
    }
}
