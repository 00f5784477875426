using System;
using System.Collections.Generic;
using UnityEngine;

namespace MiraRo
{
    /// <summary>
    /// The player's options, each stored in PlayerPrefs under its key. A value is read from
    /// PlayerPrefs the first time it is used; changes stay in memory until Save writes them out.
    /// </summary>
    public static class UserPrefs
    {
        /// <summary>
        /// Declared before the preferences, which register themselves here as they are created.
        /// </summary>
        private static readonly Dictionary<string, Pref> prefs = new();

        /// <summary>
        /// Multiplies the mouse look input.
        /// </summary>
        public static readonly Pref<float> LookSensitivity = new("LookSensitivity", 1f);
        /// <summary>
        /// Multiplies the drag input on analog levers.
        /// </summary>
        public static readonly Pref<float> LeverSensitivity = new("LeverSensitivity", 1f);

        /// <summary>
        /// Returns null when no preference has that key.
        /// </summary>
        public static Pref Get(string key)
        {
            return prefs.TryGetValue(key, out var pref) ? pref : null;
        }

        public static void Save()
        {
            foreach (var pref in prefs.Values)
                pref.Write();
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Puts every preference back to its default. Like any other change, this is stored by the
        /// next Save.
        /// </summary>
        public static void ResetAll()
        {
            foreach (var pref in prefs.Values)
                pref.Reset();
        }

        public abstract class Pref
        {
            public string Key { get; }

            protected Pref(string key)
            {
                Key = key;
                prefs.Add(key, this);
            }

            public abstract void Reset();
            internal abstract void Write();
        }

        /// <summary>
        /// A preference of type float, int, bool or string (a bool is stored as the int 0 or 1).
        /// </summary>
        public class Pref<T> : Pref
        {
            private T current;
            private bool loaded;

            public T DefaultValue { get; }

            public T value
            {
                get
                {
                    if (!loaded)
                        Load();
                    return current;
                }
                set
                {
                    current = value;
                    loaded = true;
                }
            }

            public Pref(string key, T defaultValue) : base(key)
            {
                DefaultValue = defaultValue;
            }

            public override void Reset()
            {
                value = DefaultValue;
            }

            private void Load()
            {
                loaded = true;
                if (!PlayerPrefs.HasKey(Key))
                    current = DefaultValue;
                else if (typeof(T) == typeof(float))
                    current = (T)(object)PlayerPrefs.GetFloat(Key);
                else if (typeof(T) == typeof(int))
                    current = (T)(object)PlayerPrefs.GetInt(Key);
                else if (typeof(T) == typeof(bool))
                    current = (T)(object)(PlayerPrefs.GetInt(Key) != 0);
                else if (typeof(T) == typeof(string))
                    current = (T)(object)PlayerPrefs.GetString(Key);
                else
                    throw new NotSupportedException($"User preference '{Key}' has unsupported type {typeof(T).Name}");
            }

            /// <summary>
            /// A value never read or set is left as PlayerPrefs holds it.
            /// </summary>
            internal override void Write()
            {
                if (!loaded)
                    return;

                switch (current)
                {
                    case float f: PlayerPrefs.SetFloat(Key, f); break;
                    case int i: PlayerPrefs.SetInt(Key, i); break;
                    case bool b: PlayerPrefs.SetInt(Key, b ? 1 : 0); break;
                    case string s: PlayerPrefs.SetString(Key, s); break;
                    default: throw new NotSupportedException($"User preference '{Key}' has unsupported type {typeof(T).Name}");
                }
            }
        }
    }
}
