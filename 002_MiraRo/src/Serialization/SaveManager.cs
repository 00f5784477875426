/*
 * Saves and restores the state of every ISerializable MonoBehaviour found in the loaded scenes,
 * keyed by each component's hierarchy key, together with the list of loaded scenes. Save collects
 * each component's data into one container, raises Saving, then writes the file for the slot. Load
 * reopens the saved scenes, waits a frame, hands each stored container back to the component with
 * the same key, and then raises Loading. The keys used when saving and loading come from the same
 * lookup, so they must stay stable across scene reloads for data to find its component.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEssentials;

namespace MiraRo.Serialization
{
    public static class SaveManager
    {
        /// <summary>
        /// Null until InitializeSession or PerformAutosave creates a session; a later
        /// InitializeSession replaces it.
        /// </summary>
        public static SaveSession CurrentSession { get; private set; }

        public static event Action<SaveData> Saving;

        public static event Action<SaveData> Loading;

        public static void InitializeSession(int slot)
        {
            CurrentSession = new(slot, true);
        }

        public static void PerformAutosave(string saveName)
        {
            if (CurrentSession == null)
                InitializeSession(0);
            CurrentSession?.AutosaveIfEnabled(saveName);
        }

        public static void Save(int slot, string saveName)
        {
            var serializables = GetAllSerializables();
            var gameData = new DataContainer();
            foreach (var kvp in serializables)
            {
                var dataContainer = SerializationUtility.SaveAll(kvp.Value);
                gameData.Add(kvp.Key, dataContainer);
            }
            var activeScene = SceneManager.GetActiveScene().name;
            var loadedScenes = new string[SceneManager.sceneCount];
            for (int i = 0; i < SceneManager.sceneCount; i++)
            {
                loadedScenes[i] = SceneManager.GetSceneAt(i).name;
            }

            var save = new SaveData(saveName, loadedScenes, activeScene, DateTime.Now, gameData);
            try
            {
                // Handlers receive the SaveData before it is written, and since it is serialized
                // only at the Save call below, any changes they make go into the file. A throwing
                // handler is logged and does not stop the write.
                Saving?.Invoke(save);
            }
            catch (Exception e)
            {
                e.LogException();
            }

            var path = GetSaveFilePath(slot);
            save.Save(path);
        }

        public static void Load(int slot)
        {
            var save = SaveData.Load(GetSaveFilePath(slot));
            // Loading in single mode first replaces the open scenes; the rest are added
            // additively, skipping the active scene so it is not loaded twice.
            SceneManager.LoadScene(save.activeSceneName);
            foreach (var sceneName in save.loadedSceneNames)
            {
                if (sceneName != save.activeSceneName)
                    SceneManager.LoadScene(sceneName, LoadSceneMode.Additive);
            }
            // Scene loads do not finish within the calling frame, so content restoration is
            // deferred until the new scenes' objects exist and GetAllSerializables can find them.
            Coroutines.InvokeWithFrameDelay(() => LoadSaveContent(save));
        }

        private static void LoadSaveContent(SaveData save)
        {
            var serializables = GetAllSerializables();
            // Each key runs in its own try block, so one failing component, or a value that is not
            // a container, is logged without stopping the others. Components with no entry in the
            // save are left untouched.
            foreach (var kvp in save.data.GetAll())
            {
                try
                {
                    string key = kvp.Key;
                    object value = kvp.Value;
                    if (serializables.TryGetValue(key, out var serializable))
                    {
                        var dataContainer = (DataContainer)value;
                        SerializationUtility.LoadAll(serializable, dataContainer);
                    }
                    else
                    {
                        Debug.LogWarning($"No serializable object found for key {key}");
                    }
                }
                catch (Exception ex)
                {
                    ex.LogException($"Failed to load save data for key {kvp.Key}");
                }
            }

            try
            {
                // Raised only after every component has received its data.
                Loading?.Invoke(save);
            }
            catch (Exception e)
            {
                e.LogException();
            }
        }

        public static void LoadLastSaveOrReloadScene()
        {
            // loaded is null when there is no session, and false when the session did not load a
            // save; in both cases the active scene is reloaded by its build index.
            var loaded = CurrentSession?.LoadLastSave(false);
            if (loaded != true)
                SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
        }

        public static bool SaveExists(int slotIndex)
        {
            return SaveData.Exists(GetSaveFilePath(slotIndex));
        }

        public static string GetSaveFilePath(int slot)
        {
            // Example: slot 3 maps to Saves/SAVE_3.save under the persistent file location.
            return PersistentFileUtility.GetFullPath(PersistentFileUtility.FileLocation.Persistent, $"Saves/SAVE_{slot}.save");
        }

        private static System.Collections.Generic.Dictionary<string, ISerializable> GetAllSerializables()
        {
            // FindObjectsByType skips inactive objects by default, so their state is neither saved
            // nor restored. ToDictionary throws if two components share a hierarchy key.
            var serializables = UnityEngine.Object.FindObjectsByType<MonoBehaviour>(FindObjectsSortMode.None);
            return serializables
                .OfType<ISerializable>()
                .Where(s => s.SerializationEnabled)
                .ToDictionary(s => SerializationUtility.GetHierarchyKey((Component)s));
        }
    }
}
