using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace MiraRo
{
    /// <summary>
    /// Collects items of a GPU struct on the CPU and uploads them into a structured graphics buffer,
    /// bound under bufferName, together with the item count under countName. The struct's layout
    /// must match the shader side.
    /// </summary>
    public class ShaderBufferBuilder<T> : System.IDisposable where T : struct
    {
        private readonly List<T> items;
        private readonly int itemsCount;
        private readonly int bufferId;
        private readonly int countId;
        private readonly string bufferName;
        /// <summary>
        /// True lets the buffer grow past itemsCount to hold every item added. False keeps it at
        /// itemsCount items, and items beyond that are dropped with a warning.
        /// </summary>
        private readonly bool canGrow;

        private GraphicsBuffer buffer;

        public int Count => items.Count;

        public ShaderBufferBuilder(int itemsCount, string bufferName, string countName, bool canGrow)
        {
            this.itemsCount = Mathf.Max(1, itemsCount);
            this.bufferName = bufferName;
            this.canGrow = canGrow;
            bufferId = Shader.PropertyToID(bufferName);
            countId = Shader.PropertyToID(countName);
            items = new List<T>(this.itemsCount);
        }

        public void Add(T item)
        {
            if (!canGrow && items.Count >= itemsCount)
            {
                Debug.LogWarning($"{bufferName}: maximum item count ({itemsCount}) reached.");
                return;
            }
            items.Add(item);
        }

        public void Clear()
        {
            items.Clear();
        }

        /// <summary>
        /// Replaces the items with the data of each provider, in order.
        /// </summary>
        public void Build(IEnumerable<IGraphicsBufferDataProvider<T>> providers)
        {
            items.Clear();
            foreach (IGraphicsBufferDataProvider<T> provider in providers)
            {
                Add(provider.GetGraphicsBufferData());
            }
        }

        /// <summary>
        /// Uploads the items and binds the buffer and count to the material.
        /// </summary>
        public void UploadParameters(Material material)
        {
            Upload();
            material.SetBuffer(bufferId, buffer);
            material.SetInt(countId, items.Count);
        }

        /// <summary>
        /// Uploads the items and binds the buffer and count as shader globals.
        /// </summary>
        public void UploadGlobalParameters()
        {
            Upload();
            Shader.SetGlobalBuffer(bufferId, buffer);
            Shader.SetGlobalInt(countId, items.Count);
        }

        /// <summary>
        /// The buffer is never empty: it holds at least itemsCount items, and a growing buffer is
        /// reallocated at twice its size once the items no longer fit.
        /// </summary>
        private void Upload()
        {
            if (buffer == null || !buffer.IsValid() || buffer.count < items.Count)
            {
                int capacity = buffer != null && buffer.IsValid() ? buffer.count : itemsCount;
                while (capacity < items.Count)
                    capacity *= 2;

                buffer?.Release();
                buffer = new GraphicsBuffer(GraphicsBuffer.Target.Structured, capacity, Unsafe.SizeOf<T>());
                buffer.name = bufferName;
            }

            buffer.SetData(items, 0, 0, items.Count);
        }

        public void Dispose()
        {
            buffer?.Release();
            buffer = null;
        }
    }
}
