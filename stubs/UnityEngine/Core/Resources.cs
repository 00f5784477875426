// Stand-in for UnityEngine.Resources and the registry of assets the host creates in code (UnityEngine.StandIn.Assets).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Resources
    {
        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object Load(string path) => Load(path, typeof(Object));

        public static Object Load(string path, Type systemTypeInstance)
        {
            foreach (var asset in StandIn.Assets.Named(path))
            {
                if (systemTypeInstance.IsInstanceOfType(asset)) return asset;
                if (asset is GameObject go && typeof(Component).IsAssignableFrom(systemTypeInstance) && go.GetComponent(systemTypeInstance) is Component c) return c;
            }
            return null;
        }
    }
}

namespace UnityEngine.StandIn
{
    public static class Assets
    {
        static readonly Dictionary<string, List<Object>> byName = new Dictionary<string, List<Object>>(StringComparer.OrdinalIgnoreCase);

        // Makes the asset loadable by that name (a Resources path); an unnamed asset takes the last part of the name.
        public static void Register(string name, Object asset)
        {
            if (string.IsNullOrEmpty(asset.name)) asset.name = Path.GetFileName(name);
            if (!byName.TryGetValue(name, out var list)) byName[name] = list = new List<Object>();
            list.Add(asset);
        }

        // A prefab asset: a GameObject outside every scene, which never receives messages; Instantiate makes live copies.
        // Children parented under it belong to the prefab too. It is registered under the name.
        public static GameObject CreatePrefab(string name)
        {
            var go = new GameObject(name) { isPrefab = true, sceneHandle = 0 };
            Register(name, go);
            return go;
        }

        internal static IEnumerable<Object> Named(string name)
        {
            if (name != null && byName.TryGetValue(name, out var list))
                foreach (var a in list)
                    if (a) yield return a;
        }

        internal static void Clear() => byName.Clear();
    }
}
