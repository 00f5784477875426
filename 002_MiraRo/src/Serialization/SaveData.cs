/*
 * Holds one save's metadata and game data and moves it to and from a JSON file through
 * DataSerializer. Serialize wraps the fields under fixed keys that Load reads back, so the two key
 * sets must stay identical.
 */
using System;
using System.IO;

namespace MiraRo.Serialization
{
    public class SaveData
    {
        public string name;
        public string[] loadedSceneNames;
        public string activeSceneName;
        public DateTime timestamp;
        public DataContainer data;

        public SaveData(string name, string[] loadedSceneNames, string activeSceneName, DateTime timestamp, DataContainer data)
        {
            this.name = name;
            this.loadedSceneNames = loadedSceneNames;
            this.activeSceneName = activeSceneName;
            this.timestamp = timestamp;
            this.data = data;
        }

        public string Serialize()
        {
            // The timestamp is stored as its ToBinary long because a DateTime would read back as a
            // string. Current tick counts far exceed the int range, so the value returns as a
            // long, as Load expects.
            return DataSerializer.ToJson(new DataContainer
            {
                { "name", name },
                { "loadedScenes", loadedSceneNames },
                { "activeScene", activeSceneName },
                { "timestamp", timestamp.ToBinary() },
                { "data", data },
            });
        }

        public void Save(string filepath)
        {
            var saveText = Serialize();
            // Missing parent folders are created first; WriteAllText then replaces any existing
            // file at the path.
            if (!Directory.Exists(Path.GetDirectoryName(filepath)))
                Directory.CreateDirectory(Path.GetDirectoryName(filepath));
            File.WriteAllText(filepath, saveText);
        }

        public static SaveData Load(string filepath)
        {
            // Reading a path that does not exist throws, so callers can check Exists first.
            var saveContainer = DataSerializer.FromJson(File.ReadAllText(filepath));
            var name = saveContainer.Get<string>("name");
            var loadedScenes = saveContainer.Get<string[]>("loadedScenes");
            var activeScene = saveContainer.Get<string>("activeScene");
            var time = DateTime.FromBinary(saveContainer.Get<long>("timestamp"));
            var storedData = saveContainer.GetContainer("data");
            return new(name, loadedScenes, activeScene, time, storedData);
        }

        public static bool Exists(string filepath)
        {
            return File.Exists(filepath);
        }
    }
}
