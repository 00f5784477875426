// Stand-in for UnityEssentials' ProjectSettingsAsset (a settings ScriptableObject found by its asset name).
using UnityEngine;

namespace UnityEssentials
{
    public abstract class ProjectSettingsAsset : ScriptableObject
    {
        /// The name the settings asset is registered under.
        public abstract string ProjectAssetName { get; }

        /// The asset registered under the type's ProjectAssetName, or a new one with default values.
        public static T CreateSettingsAsset<T>() where T : ProjectSettingsAsset
        {
            var created = CreateInstance<T>();
            var loaded = Resources.Load<T>(created.ProjectAssetName);
            if (loaded == null)
                return created;

            DestroyImmediate(created);
            return loaded;
        }
    }
}
