/*
 * Holds one runtime instance of an item: a reference to its ItemDefinition plus a property bag of
 * named float and string values that can differ per instance. Construction copies the definition's
 * default properties into the bag. Clone rebuilds from the definition and then layers this item's
 * values on top. Quality lives in the bag, reads as 1 when absent and is clamped to 0..1 when
 * written. Update must be called repeatedly: the first call only records the time, and each later
 * call hands the elapsed seconds to every zone that contains the item.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using UnityEssentials;
using UnityEssentials.Collections;

namespace MiraRo
{
    [Serializable]
    public class Item
    {
        [Serializable]
        public class ExtraDataDictionary : SerializedDictionary<string, float>
        {
        }

        [Serializable]
        public class ExtraDataStringDictionary : SerializedDictionary<string, string>
        {
        }

        [Serializable]
        public class PropertyCollection
        {
            /// <summary>
            /// Both stores stay null until a setter first writes to them, and every reader treats a
            /// null store as empty.
            /// </summary>
            [SerializeField] protected ExtraDataDictionary data = null;
            [SerializeField] protected ExtraDataStringDictionary dataStrings = null;

            /// <summary>
            /// A name can sit in both stores at once, for example after SetFloat and SetString with
            /// the same name, and then it counts twice.
            /// </summary>
            public int Count => (data?.Count ?? 0) + (dataStrings?.Count ?? 0);

            public bool Has(string propertyName)
            {
                return (data?.ContainsKey(propertyName) ?? false) ||
                       (dataStrings?.ContainsKey(propertyName) ?? false);
            }

            /// <summary>
            /// Yields every float entry before every string entry and boxes floats as object. Apply
            /// relies on each value being either a float or a string to route it back.
            /// </summary>
            public IEnumerable<KeyValuePair<string, object>> Enumerate()
            {
                if (data != null)
                {
                    foreach (var kvp in data)
                        yield return new KeyValuePair<string, object>(kvp.Key, kvp.Value);
                }

                if (dataStrings != null)
                {
                    foreach (var kvp in dataStrings)
                        yield return new KeyValuePair<string, object>(kvp.Key, kvp.Value);
                }
            }

            /// <summary>
            /// The float store is checked first, so a name present in both stores returns its
            /// float. Returns null when neither store has the name.
            /// </summary>
            public object Get(string propertyName)
            {
                if (data != null && data.TryGetValue(propertyName, out float floatValue))
                    return floatValue;
                if (dataStrings != null && dataStrings.TryGetValue(propertyName, out string stringValue))
                    return stringValue;
                return null;
            }

            public float GetFloat(string propertyName, float defaultValue = 0f)
            {
                if (data == null)
                    return defaultValue;
                return data.TryGetValue(propertyName, out float value) ? value : defaultValue;
            }

            public int GetInt(string propertyName, int defaultValue = 0)
            {
                if (data == null)
                    return defaultValue;
                // The cast truncates toward zero: a stored 2.9 reads as 2 and -1.5 reads as -1.
                return data.TryGetValue(propertyName, out float value) ? (int)value : defaultValue;
            }

            public bool GetBool(string propertyName, bool defaultValue = false)
            {
                if (data == null)
                    return defaultValue;
                // Only strictly positive values read as true, so 0 and negatives are false.
                // SetBool writes 1 or 0.
                return data.TryGetValue(propertyName, out float value) ? (value > 0) : defaultValue;
            }

            public string GetString(string propertyName, string defaultValue = null)
            {
                if (dataStrings == null)
                    return defaultValue;
                return dataStrings.TryGetValue(propertyName, out string value) ? value : defaultValue;
            }
        }

        [Serializable]
        public class Properties : PropertyCollection
        {
            /// <summary>
            /// Removes the name from both stores. A missing name or store is ignored.
            /// </summary>
            public void Clear(string propertyName)
            {
                data?.Remove(propertyName);
                dataStrings?.Remove(propertyName);
            }

            public void ClearAll()
            {
                data?.Clear();
                dataStrings?.Clear();
            }

            public void SetFloat(string propertyName, float value)
            {
                data ??= new ExtraDataDictionary();
                data[propertyName] = value;
            }

            public void SetInt(string propertyName, int value)
            {
                data ??= new ExtraDataDictionary();
                // Ints are kept as floats, so magnitudes above 16,777,216 may not read back
                // exactly.
                data[propertyName] = value;
            }

            public void SetBool(string propertyName, bool value)
            {
                data ??= new ExtraDataDictionary();
                data[propertyName] = value ? 1f : 0f;
            }

            public void SetString(string propertyName, string value)
            {
                dataStrings ??= new ExtraDataStringDictionary();
                dataStrings[propertyName] = value;
            }

            /// <summary>
            /// Reads the current value or the default, passes it through the mutator and writes the
            /// result, so a missing name gets created. For example, a mutator v =&gt; v + 2 with
            /// default 5 on an absent name stores 7.
            /// </summary>
            public void MutateFloat(string propertyName, Func<float, float> mutator, float defaultValue = 0f)
            {
                data ??= new ExtraDataDictionary();
                float value = GetFloat(propertyName, defaultValue);
                value = mutator(value);
                SetFloat(propertyName, value);
            }

            public void MutateInt(string propertyName, Func<int, int> mutator, int defaultValue = 0)
            {
                data ??= new ExtraDataDictionary();
                int value = GetInt(propertyName, defaultValue);
                value = mutator(value);
                SetInt(propertyName, value);
            }

            public void MutateBool(string propertyName, Func<bool, bool> mutator, bool defaultValue = false)
            {
                data ??= new ExtraDataDictionary();
                bool value = GetBool(propertyName, defaultValue);
                value = mutator(value);
                SetBool(propertyName, value);
            }

            public void MutateString(string propertyName, Func<string, string> mutator, string defaultValue = null)
            {
                dataStrings ??= new ExtraDataStringDictionary();
                string value = GetString(propertyName, defaultValue);
                value = mutator(value);
                SetString(propertyName, value);
            }

            /// <summary>
            /// Overwrites names that already exist and leaves other names alone. String values go
            /// to the string store, and every other value is unboxed as a float.
            /// </summary>
            public void Apply(PropertyCollection other)
            {
                foreach (var kvp in other.Enumerate())
                {
                    if (kvp.Value is string str)
                        SetString(kvp.Key, str);
                    else
                        SetFloat(kvp.Key, (float)kvp.Value);
                }
            }
        }

        public ItemDefinition definition;
        public bool IsNull => definition == null;

        /// <summary>
        /// Runtime-only: it is not serialized and Clone does not carry it over, so copies start at
        /// 0.
        /// </summary>
        [field: NonSerialized] public float HeatingTimer { get; set; } = 0f;

        [Expand(true)] public Properties properties = new();
        public bool HasProperties => properties != null && properties.Count > 0;

        /// <summary>
        /// Reads 1 when the property is unset. Writes are clamped, so 1.4 stores 1 and -0.2 stores
        /// 0.
        /// </summary>
        public float Quality
        {
            get => properties.GetFloat(ItemPropertyNames.quality, 1f);
            set => properties.SetFloat(ItemPropertyNames.quality, Mathf.Clamp01(value));
        }

        /// <summary>
        /// The definition must be non-null because its default properties are read right away.
        /// Quality is written only when it differs from 1, so passing 1 keeps whatever quality the
        /// defaults set, or none.
        /// </summary>
        public Item(ItemDefinition definition, float quality = 1.0f)
        {
            this.definition = definition;
            this.properties.Apply(definition.defaultProperties);

            if (quality != 1.0f)
                this.Quality = quality;
        }

        /// <summary>
        /// The clone first receives the definition's defaults, and then this item's values
        /// overwrite them. Names present in the defaults but cleared from this item reappear in the
        /// clone.
        /// </summary>
        public Item Clone()
        {
            var clone = new Item(definition);
            clone.properties.Apply(properties);
            return clone;
        }

        /// <summary>
        /// Negative means Update has not run yet.
        /// </summary>
        private float lastUpdateTime = -1f;

        /// <summary>
        /// With calls at 10.0 s and 10.5 s of Unity's scaled game time, the second call passes 0.5
        /// to each zone's ApplyZoneEffects.
        /// </summary>
        public void Update()
        {
            if (lastUpdateTime >= 0)
            {
                float deltaTime = Time.time - lastUpdateTime;

                foreach (var zone in ItemZone.EnumerateZonesContainingItem(this))
                {
                    zone.ApplyZoneEffects(this, deltaTime);
                }
            }

            lastUpdateTime = Time.time;
        }

        public float GetProcessingDamage()
        {
            return 0;
        }

        public override string ToString()
        {
            // The percentage is truncated, so 0.876 shows as 87%. The definition test uses Unity's
            // object bool conversion, so a destroyed definition also shows (null).
            if (Quality != 1.0f)
            {
                int q = (int)(Quality * 100);
                return $"{(definition ? definition.DisplayName : "(null)")} ({q}%)";
            }
            else
            {
                return $"{(definition ? definition.DisplayName : "(null)")}";
            }
        }

        /// <summary>
        /// True only for a non-null item whose definition is set, which lets callers write if
        /// (item).
        /// </summary>
        public static implicit operator bool(Item i) => i != null && !i.IsNull;
    }
}
