// Stand-in for UnityEssentials' RuntimePrefabUtility (copies of prefabs made at run time).
using UnityEngine;

namespace UnityEssentials
{
    public static class RuntimePrefabUtility
    {
        private static GameObject holder;

        /// Copies the prefab under a hidden, inactive holder, so the copy's scripts do not wake up
        /// and it can itself be instantiated like a prefab.
        public static GameObject Clone(GameObject prefab, string name)
        {
            if (holder == null)
            {
                holder = new GameObject("RuntimePrefabs");
                holder.SetActive(false);
                Object.DontDestroyOnLoad(holder);
            }

            var clone = Object.Instantiate(prefab, holder.transform);
            clone.name = name;
            return clone;
        }
    }
}
