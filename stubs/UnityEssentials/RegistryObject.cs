// Stand-in for UnityEssentials' RegistryObject<T> (a singleton ScriptableObject asset initialised at start-up).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEssentials
{
    public abstract class RegistryObject<T> : ScriptableObject where T : RegistryObject<T>
    {
        private static T instance;

        /// The asset registered under the type's name (Resources.Load), initialised on first use.
        public static T Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = Resources.Load<T>(typeof(T).Name);
                    if (instance != null)
                    {
                        RegistryObjects.resets.Add(() => instance = null);
                        instance.Initialize(false);
                    }
                }
                return instance;
            }
        }

        /// Called once when the asset becomes the instance; editor is false at run time.
        protected abstract void Initialize(bool editor);
    }

    /// Finds the registries at start-up, so their Initialize runs before the game uses them.
    internal static class RegistryObjects
    {
        internal static readonly List<Action> resets = new();

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void Reset()
        {
            foreach (var reset in resets) reset();
            resets.Clear();
        }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void InitializeBeforeScene() => TouchAll();

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        private static void InitializeAfterScene() => TouchAll();

        private static void TouchAll()
        {
            foreach (var type in ReflectionUtility.GetTypesSeeing(typeof(RegistryObjects).Assembly))
            {
                if (type.IsAbstract || type.ContainsGenericParameters) continue;
                for (var t = type.BaseType; t != null; t = t.BaseType)
                {
                    if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(RegistryObject<>))
                    {
                        t.GetProperty("Instance").GetValue(null);
                        break;
                    }
                }
            }
        }
    }
}
