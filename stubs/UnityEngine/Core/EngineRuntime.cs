// Stand-in for the engine's player loop: boot (init methods, first scene), the frame order, and hooks for the other stand-in areas.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine.StandIn
{
    public static class EngineRuntime
    {
        public static string DataFolder { get; private set; } = Path.Combine(AppContext.BaseDirectory, "data");
        public static bool QuitRequested { get; internal set; }

        public static event Action FrameStart;
        public static event Action<float> PhysicsStep;
        public static event Action AfterFixedUpdate;
        public static event Action AfterUpdate;
        public static event Action AfterLateUpdate;
        public static event Action BeginGUI;
        public static event Action EndGUI;
        public static event Action FrameEnd;

        public static void RegisterScene(string name, Action build) => SceneManager.registry.Add((name, build));

        public static void ClearScenes() => SceneManager.registry.Clear();

        static readonly RuntimeInitializeLoadType[] bootOrder =
        {
            RuntimeInitializeLoadType.SubsystemRegistration, RuntimeInitializeLoadType.AfterAssembliesLoaded,
            RuntimeInitializeLoadType.BeforeSplashScreen, RuntimeInitializeLoadType.BeforeSceneLoad,
        };

        public static void Boot(string dataFolder, string startScene, params Assembly[] gameAssemblies)
        {
            Lifecycle.Reset();
            SceneManager.Reset();
            Time.Reset();
            Application.Reset();
            Assets.Clear();
            QuitRequested = false;
            FrameStart = null; PhysicsStep = null; AfterFixedUpdate = null; AfterUpdate = null;
            AfterLateUpdate = null; BeginGUI = null; EndGUI = null; FrameEnd = null;

            DataFolder = Path.GetFullPath(dataFolder ?? Path.Combine(AppContext.BaseDirectory, "data"));
            Directory.CreateDirectory(Application.persistentDataPath);
            Directory.CreateDirectory(Application.temporaryCachePath);
            PlayerPrefs.Load();

            var inits = InitMethods(gameAssemblies);
            int index = SceneManager.IndexForBoot(startScene);
            if (index < 0 && (startScene != null || SceneManager.registry.Count > 0))
                Debug.LogError($"Scene '{startScene}' couldn't be loaded because it has not been added to the build settings.");
            var first = SceneManager.Create(index, startScene ?? "");
            SceneManager.SetActiveData(first);

            foreach (var type in bootOrder) RunInits(inits, type);
            SceneManager.Build(first, LoadSceneMode.Single);
            RunInits(inits, RuntimeInitializeLoadType.AfterSceneLoad);
        }

        static List<(RuntimeInitializeLoadType type, MethodInfo method)> InitMethods(Assembly[] gameAssemblies)
        {
            var assemblies = new List<Assembly> { typeof(EngineRuntime).Assembly };
            foreach (var a in gameAssemblies ?? Array.Empty<Assembly>())
                if (a != null && !assemblies.Contains(a)) assemblies.Add(a);
            var result = new List<(RuntimeInitializeLoadType, MethodInfo)>();
            foreach (var assembly in assemblies)
            {
                Type[] types;
                try { types = assembly.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (var t in types)
                {
                    if (t.ContainsGenericParameters) continue;
                    foreach (var m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        var attribute = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                        if (attribute != null && m.GetParameters().Length == 0) result.Add((attribute.loadType, m));
                    }
                }
            }
            return result;
        }

        static void RunInits(List<(RuntimeInitializeLoadType type, MethodInfo method)> inits, RuntimeInitializeLoadType type)
        {
            foreach (var (t, m) in inits)
            {
                if (t != type) continue;
                try { m.Invoke(null, BindingFlags.DoNotWrapExceptions, null, null, null); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        static void Raise(Action hook)
        {
            try { hook?.Invoke(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        public static void RunFrame(float deltaTime)
        {
            Time.frameCount++;
            Time.unscaledFrameDelta = deltaTime;
            // The delta is used as given, with no cap, unlike Unity, which clamps deltaTime to
            // Time.maximumDeltaTime; a long frame here can therefore run many fixed steps in the
            // loop below.
            Time.frameDelta = deltaTime * Time.timeScale;
            Time.unscaledNow += deltaTime;
            Time.now += Time.frameDelta;

            Raise(FrameStart);
            Lifecycle.RunStarts();

            while (Time.fixedDeltaTime > 0f && Time.fixedNow + Time.fixedDeltaTime <= Time.now + 1e-6)
            {
                Lifecycle.RunStarts();
                Time.fixedNow += Time.fixedDeltaTime;
                Time.inFixedStep = true;
                try
                {
                    // Physics is stepped before FixedUpdate is dispatched, which is the reverse of
                    // Unity, where scripts' FixedUpdate runs first and the internal physics
                    // simulation follows.
                    try { PhysicsStep?.Invoke(Time.fixedDeltaTime); }
                    catch (Exception e) { Debug.LogException(e); }
                    Lifecycle.Dispatch(i => i.FixedUpdate);
                    Raise(AfterFixedUpdate);
                    CoroutineRunner.Run(CoroutineRunner.Phase.FixedUpdate);
                }
                finally { Time.inFixedStep = false; }
            }

            Lifecycle.RunStarts();
            Lifecycle.Dispatch(i => i.Update);
            CoroutineRunner.Run(CoroutineRunner.Phase.Update);
            Raise(AfterUpdate);
            Lifecycle.Dispatch(i => i.LateUpdate);
            Raise(AfterLateUpdate);
            Raise(BeginGUI);
            // OnGUI is dispatched once per frame here, while Unity may call it several times per
            // frame, once for layout and once for each GUI event.
            Lifecycle.Dispatch(i => i.OnGUI);
            Raise(EndGUI);
            CoroutineRunner.Run(CoroutineRunner.Phase.EndOfFrame);
            Lifecycle.RunPendingDestroys();
            SceneManager.ProcessQueue();
            Raise(FrameEnd);
        }
    }
}
