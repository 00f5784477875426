// Stand-in for UnityEngine.SceneManagement (scenes built by code registered through EngineRuntime.RegisterScene).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    internal sealed class SceneData
    {
        public int handle;
        public string name;
        public int buildIndex;
        public bool loaded;
    }

    public struct Scene : IEquatable<Scene>
    {
        readonly int m_Handle;
        internal Scene(int handle) { m_Handle = handle; }

        SceneData Data => SceneManager.Get(m_Handle);

        public int handle => m_Handle;
        public string name => Data?.name;
        public int buildIndex => Data?.buildIndex ?? -1;
        public bool isLoaded => Data?.loaded ?? false;
        public int rootCount => GetRootGameObjects().Length;
        public bool IsValid() => Data != null;

        /// <summary>
        /// This stub has no loaded check, so a scene that is not loaded still returns its matching
        /// objects, unlike Unity, which throws an ArgumentException.
        /// </summary>
        public GameObject[] GetRootGameObjects()
        {
            int h = m_Handle;
            return Lifecycle.gameObjects.Where(g => !g.destroyed && g.tr.parentT is null && !g.isPrefab && g.sceneHandle == h).ToArray();
        }

        public void GetRootGameObjects(List<GameObject> rootGameObjects)
        {
            rootGameObjects.Clear();
            rootGameObjects.AddRange(GetRootGameObjects());
        }

        public bool Equals(Scene other) => m_Handle == other.m_Handle;
        public override bool Equals(object obj) => obj is Scene s && Equals(s);
        public override int GetHashCode() => m_Handle;
        public static bool operator ==(Scene a, Scene b) => a.m_Handle == b.m_Handle;
        public static bool operator !=(Scene a, Scene b) => a.m_Handle != b.m_Handle;
    }

    public static class SceneManager
    {
        sealed class Request
        {
            public int index;
            public LoadSceneMode mode;
            public AsyncOperation op;
        }

        internal static readonly List<(string name, Action build)> registry = new List<(string, Action)>();
        static readonly Dictionary<int, SceneData> all = new Dictionary<int, SceneData>();
        static readonly List<SceneData> loaded = new List<SceneData>();
        static readonly List<Request> queue = new List<Request>();
        static SceneData active, building, dontDestroy;
        static int lastHandle;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;

        internal static void Reset()
        {
            all.Clear();
            loaded.Clear();
            queue.Clear();
            active = building = dontDestroy = null;
            sceneLoaded = null;
            sceneUnloaded = null;
            activeSceneChanged = null;
        }

        internal static SceneData Get(int handle) => handle != 0 && all.TryGetValue(handle, out var d) ? d : null;

        // The scene that new GameObjects land in.
        internal static int TargetSceneHandle => (building ?? active)?.handle ?? 0;

        public static int sceneCount => loaded.Count;
        public static int sceneCountInBuildSettings => registry.Count;

        public static Scene GetActiveScene() => new Scene(active?.handle ?? 0);
        public static Scene GetSceneAt(int index) => new Scene(loaded[index].handle);

        public static bool SetActiveScene(Scene scene)
        {
            var d = Get(scene.handle);
            if (d == null || !d.loaded || d == dontDestroy) return false;
            var previous = active;
            active = d;
            if (previous != d) activeSceneChanged?.Invoke(new Scene(previous?.handle ?? 0), scene);
            return true;
        }

        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            if (Get(scene.handle) == null) throw new ArgumentException("Scene to move to is invalid.");
            if (go.tr.parentT is not null)
            {
                Debug.LogError("Gameobject is not a root in a scene");
                return;
            }
            go.sceneHandle = scene.handle;
        }

        internal static void DontDestroy(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.go;
            if (go is null) return;
            if (dontDestroy == null)
            {
                dontDestroy = new SceneData { handle = ++lastHandle, name = "DontDestroyOnLoad", buildIndex = -1, loaded = true };
                all[dontDestroy.handle] = dontDestroy;
            }
            go.Root.sceneHandle = dontDestroy.handle;
        }

        // Loading

        static int IndexOf(string sceneName)
        {
            for (int i = 0; i < registry.Count; i++)
                if (registry[i].name == sceneName) return i;
            for (int i = 0; i < registry.Count; i++)
                if (sceneName != null && sceneName.EndsWith("/" + registry[i].name + ".unity")) return i;
            return -1;
        }

        static AsyncOperation Enqueue(int index, string label, LoadSceneMode mode, bool async)
        {
            if (index < 0 || index >= registry.Count)
            {
                Debug.LogError($"Scene '{label}' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return null;
            }
            var op = async ? new AsyncOperation() : null;
            queue.Add(new Request { index = index, mode = mode, op = op });
            return op;
        }

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => Enqueue(IndexOf(sceneName), sceneName, mode, false);
        public static void LoadScene(int sceneBuildIndex) => LoadScene(sceneBuildIndex, LoadSceneMode.Single);
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) => Enqueue(sceneBuildIndex, sceneBuildIndex.ToString(), mode, false);

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => Enqueue(IndexOf(sceneName), sceneName, mode, true);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => LoadSceneAsync(sceneBuildIndex, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) => Enqueue(sceneBuildIndex, sceneBuildIndex.ToString(), mode, true);

        // End of frame: carries out the queued loads in order; an async load held by allowSceneActivation holds the ones behind it.
        internal static void ProcessQueue()
        {
            while (queue.Count > 0)
            {
                var r = queue[0];
                if (r.op != null && !r.op.allowSceneActivation)
                {
                    r.op.progress = 0.9f;
                    return;
                }
                queue.RemoveAt(0);
                Load(r.index, r.mode);
                r.op?.Complete();
            }
        }

        internal static SceneData Create(int index, string fallbackName)
        {
            var d = new SceneData
            {
                handle = ++lastHandle,
                name = index >= 0 ? registry[index].name : fallbackName,
                buildIndex = index,
            };
            all[d.handle] = d;
            loaded.Add(d);
            return d;
        }

        internal static void Load(int index, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single) UnloadAll();
            var d = Create(index, null);
            Build(d, mode);
        }

        static void UnloadAll()
        {
            var old = loaded.ToList();
            foreach (var go in Lifecycle.gameObjects.ToArray())
                if (!go.destroyed && go.tr.parentT is null && !go.isPrefab
                    && (go.hideFlags & (HideFlags.DontSaveInEditor | HideFlags.DontSaveInBuild)) == 0
                    && old.Any(s => s.handle == go.sceneHandle))
                    Lifecycle.DestroyNow(go);
            foreach (var s in old)
            {
                s.loaded = false;
                loaded.Remove(s);
                try { sceneUnloaded?.Invoke(new Scene(s.handle)); }
                catch (Exception e) { Debug.LogException(e); }
                all.Remove(s.handle);
            }
        }

        // Creates the scene's objects with its builder; their Awake/OnEnable run once the whole scene exists.
        internal static void Build(SceneData d, LoadSceneMode mode)
        {
            var previous = active;
            if (mode == LoadSceneMode.Single || active == null) active = d;
            Lifecycle.BeginDefer();
            building = d;
            try { if (d.buildIndex >= 0) registry[d.buildIndex].build?.Invoke(); }
            catch (Exception e) { Debug.LogException(e); }
            finally { building = null; }
            Lifecycle.EndDefer();
            d.loaded = true;
            if (mode == LoadSceneMode.Single) Time.levelLoadAt = Time.timeAsDouble;
            try
            {
                if (previous != active) activeSceneChanged?.Invoke(new Scene(previous?.handle ?? 0), new Scene(active.handle));
                sceneLoaded?.Invoke(new Scene(d.handle), mode);
            }
            catch (Exception e) { Debug.LogException(e); }
        }

        internal static void SetActiveData(SceneData d) => active = d;

        internal static int IndexForBoot(string sceneName) => sceneName == null ? (registry.Count > 0 ? 0 : -1) : IndexOf(sceneName);
    }
}
