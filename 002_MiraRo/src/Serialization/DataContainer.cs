/*
 * A string-keyed store of serializable values that can nest further containers, forming a tree.
 * Add checks each value (not null, a type SerializationUtility supports), wraps system nullables
 * in NullableValue, and normalizes keys once MakeCompatible has run; Get<T> undoes the wrapping
 * and converts arrays to generic lists and doubles to floats. MarkReadOnly and MakeCompatible
 * recurse into nested containers. Clone deep-copies only nested containers and shares every other
 * value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEssentials;

namespace MiraRo.Serialization
{
    [Serializable]
    public class DataContainer : IDataContainer, IEnumerable
    {
        private const int currentDataFormatVersion = 1;

        public int ContentCount => content.Count;
        public bool foldoutContent;
        public bool IsReadOnly { get; private set; }
        /// <summary>
        /// Set only by MakeCompatible; while true, Add, Set, Get&lt;T&gt; and GetContainerOrNew
        /// pass keys through GetCompatibleKey, but Get(string), Remove, ContainsKey and TryGet use
        /// the key exactly as given.
        /// </summary>
        public bool CompatibleNames { get; private set; }
        private Dictionary<string, object> content = new Dictionary<string, object>();

        public DataContainer()
        {

        }

        /// <summary>
        /// Each entry goes through Add, so values are validated and nullables wrapped; a null value
        /// throws.
        /// </summary>
        public DataContainer(Dictionary<string, object> dict)
        {
            foreach (var key in dict.Keys)
            {
                Add(key, dict[key]);
            }
        }

        /// <summary>
        /// Copies only the top level; nested containers in the copy are the same objects.
        /// </summary>
        public Dictionary<string, object> ToDictionary()
        {
            return new Dictionary<string, object>(content);
        }

        /// <summary>
        /// Recurses only into values that are themselves DataContainer; once set, the flag is never
        /// cleared.
        /// </summary>
        public void MarkReadOnly()
        {
            IsReadOnly = true;

            foreach (var value in content.Values)
            {
                if (value is DataContainer container)
                {
                    container.MarkReadOnly();
                }
            }
        }

        /// <summary>
        /// Besides the explicit checks, a key already present makes Dictionary.Add throw
        /// ArgumentException.
        /// </summary>
        public void Add(string key, object data)
        {
            if (IsReadOnly)
                throw new AccessViolationException("This DataContainer can not be modified, it is read-only.");

            if (data == null)
                throw new NullReferenceException("Serialized data may not be null. Key: '" + key + "'");
            if (!SerializationUtility.IsTypeSupported(data.GetType()))
                throw new NotSupportedException(string.Format("The type '{0}' does not support serialization.", data.GetType()));

            if (CompatibleNames)
                key = GetCompatibleKey(key);

            if (SerializationUtility.IsSystemNullable(data.GetType(), out var nullableUnderlyingType))
            {
                data = NullableValue.CreateInstance(nullableUnderlyingType, data);
            }

            content.Add(key, data);
        }

        public DataContainer CreateContainer(string key)
        {
            DataContainer container = new DataContainer();
            Add(key, container);
            return container;
        }

        public void Set(string key, object data)
        {
            // The key is normalized as Add does, so the existing entry is the one replaced.
            if (CompatibleNames)
                key = GetCompatibleKey(key);
            // Remove only runs for an existing key, so on a read-only container the exception
            // comes from Remove or, for a new key, from Add.
            if (content.ContainsKey(key))
                Remove(key);

            Add(key, data);
        }

        public bool Remove(string key)
        {
            if (IsReadOnly)
                throw new AccessViolationException("This DataContainer can not be modified, it is read-only.");

            return content.Remove(key);
        }

        /// <summary>
        /// Matches the exact runtime type, so with objectType given, values of a derived type are
        /// not returned.
        /// </summary>
        public IEnumerable<string> GetKeys(Type objectType = null)
        {
            foreach (var item in content)
            {
                if (objectType == null || objectType == item.Value.GetType())
                    yield return item.Key;
            }
        }

        /// <summary>
        /// Throws KeyNotFoundException for a missing key and returns the stored form, such as a
        /// NullableValue wrapper.
        /// </summary>
        public object Get(string key)
        {
            return content[key];
        }

        /// <summary>
        /// Conversions are tried in order, and any other mismatch throws InvalidCastException at
        /// the final cast; a stored double 2.5 requested as float returns 2.5f.
        /// </summary>
        public T Get<T>(string key)
        {
            if (CompatibleNames)
                key = GetCompatibleKey(key);

            object value = content[key];

            if (Nullable.GetUnderlyingType(typeof(T)) != null && value is NullableValue nullableValue)
                return (T)nullableValue.ValueObject;

            if (value is Array arrayValue && SerializationUtility.IsGenericList(typeof(T)))
                return (T)(object)SerializationUtility.ArrayToGenericList(arrayValue);

            if (value is double doubleValue && typeof(T) == typeof(float))
                return (T)(object)(float)doubleValue;

            return (T)value;
        }

        /// <summary>
        /// Goes through TryGet&lt;T&gt;, which only tests `is T`, so Get&lt;T&gt;'s conversions are
        /// skipped: a stored double asked for as float returns defaultValue.
        /// </summary>
        public T GetOrDefault<T>(string key, T defaultValue)
        {
            if (this.TryGet(key, out T result))
                return result;
            return defaultValue;
        }

        /// <summary>
        /// If the key holds something other than a DataContainer, TryGet fails and Add throws
        /// because the key is already present.
        /// </summary>
        public DataContainer GetContainerOrNew(string key)
        {
            if (CompatibleNames)
                key = GetCompatibleKey(key);
            if (this.TryGet(key, out DataContainer result))
                return result;
            result = new DataContainer();
            Add(key, result);
            return result;
        }

        public DataContainer GetContainer(string key)
        {
            return Get<DataContainer>(key);
        }

        /// <summary>
        /// Returns the internal dictionary itself, so writes to it skip validation and the
        /// read-only check.
        /// </summary>
        public Dictionary<string, object> GetAll()
        {
            return content;
        }

        public bool TryGet(string key, out object value)
        {
            if (ContainsKey(key))
            {
                value = Get(key);
                return true;
            }
            else
            {
                value = null;
                return false;
            }
        }

        /// <summary>
        /// Returns false both when the key is missing and when the value is not a T.
        /// </summary>
        public bool TryGet<T>(string key, out T value)
        {
            if (TryGet(key, out object valueObj))
            {
                if (valueObj is T)
                {
                    value = (T)valueObj;
                    return true;
                }
                else
                {
                    value = default;
                    return false;
                }
            }
            else
            {
                value = default;
                return false;
            }
        }

        public bool TryGetContainer(string key, out DataContainer container)
        {
            return TryGet(key, out container);
        }

        public bool ContainsKey(string key)
        {
            return content.ContainsKey(key);
        }

        public static bool IsNullOrEmpty(DataContainer container)
        {
            return container == null || container.ContentCount == 0;
        }

        /// <summary>
        /// Two nulls are equal; exactly one null is unequal.
        /// </summary>
        public static bool Compare(DataContainer a, DataContainer b, bool referenceEquals = false)
        {
            if (a == null && b == null)
                return true;

            return a != null && b != null && a.CompareTo(b, referenceEquals);
        }

        /// <summary>
        /// With referenceEquals, values match only if both containers hold the same object, as
        /// after ShallowClone; otherwise object.Equals decides. Nested containers are compared
        /// recursively, and if the other side holds a non-container there the cast throws
        /// InvalidCastException.
        /// </summary>
        public bool CompareTo(DataContainer other, bool referenceEquals = false)
        {
            if (this.ContentCount != other.ContentCount)
                return false;

            foreach (var key in GetKeys())
            {
                var value = Get(key);

                if (other.TryGet(key, out object otherValue))
                {
                    if (value is DataContainer container)
                    {
                        if (!container.CompareTo((DataContainer)otherValue, referenceEquals))
                            return false;
                    }
                    else
                    {
                        if (referenceEquals)
                        {
                            if (value != otherValue)
                                return false;
                        }
                        else
                        {
                            if (!Equals(value, otherValue))
                                return false;
                        }
                    }
                }
                else
                    return false;
            }

            return true;
        }

        public void MakeCompatible()
        {
            if (CompatibleNames)
                return;

            // Keys are copied first because the loop removes and adds entries while iterating.
            string[] oldKeys = content.Keys.ToArray();

            foreach (var key in oldKeys)
            {
                string newKey = GetCompatibleKey(key);

                if (key != newKey)
                {
                    object value = content[key];
                    content.Remove(key);
                    // Two keys that normalize to the same name, such as "a b" and "a_b", make this
                    // Add throw.
                    content.Add(newKey, value);
                }

                if (content[newKey] is DataContainer container)
                    container.MakeCompatible();
            }

            CompatibleNames = true;
        }

        /// <summary>
        /// The clone is built through the constructor, so it starts writable with CompatibleNames
        /// false, whatever this container's flags are.
        /// </summary>
        public DataContainer ShallowClone()
        {
            return new DataContainer(content);
        }

        public DataContainer Clone()
        {
            DataContainer clone = new DataContainer(content);

            // ToArray is needed because Set changes the dictionary being enumerated.
            foreach (var key in clone.GetKeys(typeof(DataContainer)).ToArray())
            {
                clone.Set(key, clone.GetContainer(key).Clone());
            }

            return clone;
        }

        /// <summary>
        /// Spaces and every character other than a letter, digit, underscore or dot become
        /// underscores, and a leading non-letter gets an extra underscore: "2nd item!" becomes
        /// "2nd_item_" and then "_2nd_item_". An empty name throws at the first-character check.
        /// </summary>
        public static string GetCompatibleKey(string name)
        {
            StringBuilder builder = new StringBuilder(name);
            builder = builder.Replace(' ', '_');

            for (int i = 0; i < builder.Length; i++)
            {
                bool allowed = char.IsLetterOrDigit(builder[i]) || builder[i] == '_' || builder[i] == '.';
                if (!allowed)
                {
                    builder[i] = '_';
                }
            }

            if (builder[0] != '_' && !char.IsLetter(builder[0]))
            {
                builder.Insert(0, '_');
            }

            return builder.ToString();
        }

        /// <summary>
        /// Yields KeyValuePair&lt;string, object&gt; entries from the live content.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return content.GetEnumerator();
        }
    }
}
