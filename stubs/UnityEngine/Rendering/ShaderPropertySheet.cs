// Stand-in for the engine's shader property storage behind Material, MaterialPropertyBlock and Shader globals (keeps values, no GPU).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    internal sealed class ShaderPropertySheet
    {
        private readonly Dictionary<int, object> values = new Dictionary<int, object>();

        public int Count => values.Count;
        public IEnumerable<int> Ids => values.Keys;
        public void Clear() => values.Clear();
        public bool Has(int id) => values.ContainsKey(id);
        public bool Remove(int id) => values.Remove(id);

        public void CopyFrom(ShaderPropertySheet other)
        {
            values.Clear();
            if (other == null) return;
            foreach (var kv in other.values)
                values[kv.Key] = kv.Value is Array a ? a.Clone() : kv.Value;
        }

        public void SetFloat(int id, float v) => values[id] = v;
        public float GetFloat(int id) => values.TryGetValue(id, out var v) ? v switch { float f => f, int i => i, _ => 0f } : 0f;
        public bool HasFloat(int id) => values.TryGetValue(id, out var v) && (v is float || v is int);
        public void SetInteger(int id, int v) => values[id] = v;
        public int GetInteger(int id) => values.TryGetValue(id, out var v) ? v switch { int i => i, float f => (int)f, _ => 0 } : 0;
        public bool HasInteger(int id) => values.TryGetValue(id, out var v) && v is int;

        public void SetVector(int id, Vector4 v) => values[id] = v;
        public void SetColor(int id, Color c) => values[id] = c;
        public Vector4 GetVector(int id) => values.TryGetValue(id, out var v) ? v switch { Vector4 x => x, Color c => new Vector4(c.r, c.g, c.b, c.a), _ => default } : default;
        public Color GetColor(int id) => values.TryGetValue(id, out var v) ? v switch { Color c => c, Vector4 x => new Color(x.x, x.y, x.z, x.w), _ => default } : default;
        public bool HasVector(int id) => values.TryGetValue(id, out var v) && (v is Vector4 || v is Color);

        public void Set(int id, object v) => values[id] = v;
        public T Get<T>(int id) where T : class => values.TryGetValue(id, out var v) ? v as T : null;
        public bool Has<T>(int id) => values.TryGetValue(id, out var v) && v is T;
        public Matrix4x4 GetMatrix(int id) => values.TryGetValue(id, out var v) && v is Matrix4x4 m ? m : default;

        // Like the engine: an array keeps the length it was first set with; longer sets are cut, shorter ones leave the tail.
        public void SetArray<T>(int id, IList<T> data)
        {
            if (data == null || data.Count == 0) return;
            if (values.TryGetValue(id, out var v) && v is T[] existing)
            {
                for (int i = 0; i < existing.Length && i < data.Count; i++) existing[i] = data[i];
                return;
            }
            var copy = new T[data.Count];
            data.CopyTo(copy, 0);
            values[id] = copy;
        }

        public T[] GetArray<T>(int id) => values.TryGetValue(id, out var v) && v is T[] a ? (T[])a.Clone() : null;

        public void GetArray<T>(int id, List<T> into)
        {
            into.Clear();
            if (values.TryGetValue(id, out var v) && v is T[] a) into.AddRange(a);
        }
    }
}
