// Stand-in for UnityEssentials.Collections' SerializedDictionary (a dictionary kept in two serialized lists).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEssentials.Collections
{
    [Serializable]
    public class SerializedDictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>
    {
        [SerializeField] private List<TKey> keys = new();
        [SerializeField] private List<TValue> values = new();

        public int Count => keys.Count;

        public TValue this[TKey key]
        {
            get
            {
                int index = keys.IndexOf(key);
                if (index < 0) throw new KeyNotFoundException($"The key '{key}' is not in the dictionary.");
                return values[index];
            }
            set
            {
                int index = keys.IndexOf(key);
                if (index >= 0) values[index] = value;
                else
                {
                    keys.Add(key);
                    values.Add(value);
                }
            }
        }

        public bool ContainsKey(TKey key) => keys.IndexOf(key) >= 0;

        public bool TryGetValue(TKey key, out TValue value)
        {
            int index = keys.IndexOf(key);
            value = index >= 0 ? values[index] : default;
            return index >= 0;
        }

        public bool Remove(TKey key)
        {
            int index = keys.IndexOf(key);
            if (index < 0) return false;
            keys.RemoveAt(index);
            values.RemoveAt(index);
            return true;
        }

        public void Clear()
        {
            keys.Clear();
            values.Clear();
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            for (int i = 0; i < keys.Count; i++)
                yield return new KeyValuePair<TKey, TValue>(keys[i], values[i]);
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
