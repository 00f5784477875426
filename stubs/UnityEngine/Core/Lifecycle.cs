// Stand-in for the engine's object lifecycle: message lookup, Awake/OnEnable/Start/OnDisable/OnDestroy, per-frame dispatch, Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.StandIn
{
    internal static class Messages
    {
        internal sealed class Info
        {
            public MethodInfo Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnGUI, OnDisable, OnDestroy;
            public int Order;
            public bool HasFrameMessages => FixedUpdate != null || Update != null || LateUpdate != null || OnGUI != null;
        }

        static readonly Dictionary<Type, Info> infos = new Dictionary<Type, Info>();
        static readonly Dictionary<(Type, string), MethodInfo[]> named = new Dictionary<(Type, string), MethodInfo[]>();
        const BindingFlags Declared = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        static bool IsEngineBase(Type t) => t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour)
            || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject) || t == typeof(object);

        // Methods of that name taking zero or one parameter, most derived type first.
        internal static MethodInfo[] Named(Type type, string name)
        {
            if (named.TryGetValue((type, name), out var found)) return found;
            var list = new List<MethodInfo>();
            for (var t = type; t != null && !IsEngineBase(t); t = t.BaseType)
                foreach (var m in t.GetMethods(Declared))
                    if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1) list.Add(m);
            return named[(type, name)] = list.ToArray();
        }

        static MethodInfo Parameterless(Type type, string name) => Named(type, name).FirstOrDefault(m => m.GetParameters().Length == 0);

        internal static Info For(Type type)
        {
            if (infos.TryGetValue(type, out var info)) return info;
            info = new Info
            {
                Awake = Parameterless(type, "Awake"), OnEnable = Parameterless(type, "OnEnable"), Start = Parameterless(type, "Start"),
                FixedUpdate = Parameterless(type, "FixedUpdate"), Update = Parameterless(type, "Update"), LateUpdate = Parameterless(type, "LateUpdate"),
                OnGUI = Parameterless(type, "OnGUI"), OnDisable = Parameterless(type, "OnDisable"), OnDestroy = Parameterless(type, "OnDestroy"),
                Order = type.GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0,
            };
            return infos[type] = info;
        }

        internal static void Call(Object target, MethodInfo method, object[] args = null)
        {
            if (method == null) return;
            try
            {
                var result = method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
                // Here a message that returns an IEnumerator is started as a coroutine whatever
                // its name, so an Update written as an iterator starts a new coroutine every
                // frame, whereas Unity accepts a coroutine only for some messages such as Start
                // and reports an error for Update.
                if (result is IEnumerator routine && target is MonoBehaviour mb) mb.StartCoroutine(routine);
            }
            catch (Exception e)
            {
                if (e.GetType().Name == "ExitGUIException") return;
                Debug.LogException(e, target);
            }
        }

        // SendMessage on one component; true when it had a receiver.
        internal static bool Send(Component c, string name, object value)
        {
            foreach (var m in Named(c.GetType(), name))
            {
                var ps = m.GetParameters();
                if (ps.Length == 0)
                {
                    Call(c, m);
                    return true;
                }
                var pt = ps[0].ParameterType;
                if (value == null ? !pt.IsValueType : pt.IsInstanceOfType(value))
                {
                    Call(c, m, new[] { value });
                    return true;
                }
                if (value == null)
                {
                    Call(c, m, new[] { Activator.CreateInstance(pt) });
                    return true;
                }
            }
            return false;
        }
    }

    internal static class Lifecycle
    {
        static long lastSeq;
        internal static readonly List<GameObject> gameObjects = new List<GameObject>();
        internal static readonly List<ScriptableObject> scriptables = new List<ScriptableObject>();
        static readonly List<Component> scripts = new List<Component>();
        static Component[] scriptSnapshot;
        static readonly List<Component> startQueue = new List<Component>();
        static readonly List<Component> pending = new List<Component>();
        static int deferDepth;
        static readonly List<(Object obj, double time)> pendingDestroys = new List<(Object, double)>();

        internal static void Reset()
        {
            // Leaving play mode: the last session's scene objects are destroyed with their OnDisable/OnDestroy.
            foreach (var go in gameObjects.ToArray())
                if (go.scene.IsValid() && go.transform.parent == null) DestroyNow(go);
            foreach (var go in gameObjects)
            {
                go.destroyed = true;
                foreach (var c in go.components) c.destroyed = true;
            }
            foreach (var so in scriptables) so.destroyed = true;
            gameObjects.Clear();
            scriptables.Clear();
            scripts.Clear();
            scriptSnapshot = null;
            startQueue.Clear();
            pending.Clear();
            deferDepth = 0;
            pendingDestroys.Clear();
            CoroutineRunner.Clear();
        }

        internal static void RegisterGameObject(GameObject go)
        {
            go.sceneHandle = SceneManagement.SceneManager.TargetSceneHandle;
            gameObjects.Add(go);
        }

        internal static void RegisterScriptable(ScriptableObject so) => scriptables.Add(so);

        internal static void Attach(GameObject go, Component c, bool addToList = true)
        {
            c.go = go;
            c.seq = ++lastSeq;
            c.info = Messages.For(c.GetType());
            if (addToList) go.components.Add(c);
            if (!c.info.HasFrameMessages) return;
            int i = scripts.Count;
            while (i > 0 && scripts[i - 1].info.Order > c.info.Order) i--;
            scripts.Insert(i, c);
            scriptSnapshot = null;
        }

        static bool IsEnabled(Component c) => c is not Behaviour b || b.enabledFlag;

        // Brings the component's messages in line with its state: Awake once live, OnEnable/OnDisable on changes.
        internal static void Refresh(Component c)
        {
            if (c.destroyed || c.go is null) return;
            if (deferDepth > 0)
            {
                if (!c.pendingRefresh) { c.pendingRefresh = true; pending.Add(c); }
                return;
            }
            bool live = c.go.activeInHierarchy && !c.go.dying;
            if (live && !c.awoken)
            {
                c.awoken = true;
                Messages.Call(c, c.info.Awake);
                if (c.destroyed) return;
                live = c.go.activeInHierarchy && !c.go.dying;
            }
            bool want = live && IsEnabled(c);
            if (want && !c.enabledCalled)
            {
                c.enabledCalled = true;
                if (!c.started && !c.queuedStart) { c.queuedStart = true; startQueue.Add(c); }
                Messages.Call(c, c.info.OnEnable);
            }
            else if (!want && c.enabledCalled)
            {
                c.enabledCalled = false;
                Messages.Call(c, c.info.OnDisable);
            }
            if (!live && c is MonoBehaviour mb) CoroutineRunner.StopAll(mb);
        }

        internal static void RefreshTree(GameObject go)
        {
            foreach (var c in go.components.ToArray()) Refresh(c);
            foreach (var child in go.tr.children.ToArray()) RefreshTree(child.go);
        }

        // While deferred, activation waits, so that a scene or a clone is complete before its Awake runs.
        internal static void BeginDefer() => deferDepth++;

        internal static void EndDefer()
        {
            if (--deferDepth > 0) return;
            while (pending.Count > 0)
            {
                var batch = Ordered(pending);
                pending.Clear();
                foreach (var c in batch) c.pendingRefresh = false;
                foreach (var c in batch) Refresh(c);
            }
        }

        static List<Component> Ordered(List<Component> list) => list.OrderBy(c => c.info.Order).ThenBy(c => c.seq).ToList();

        // Frame phases

        internal static void RunStarts()
        {
            while (startQueue.Count > 0)
            {
                var batch = Ordered(startQueue);
                startQueue.Clear();
                foreach (var c in batch)
                {
                    c.queuedStart = false;
                    if (c.destroyed || c.started || !c.enabledCalled) continue;
                    c.started = true;
                    Messages.Call(c, c.info.Start);
                }
            }
        }

        internal static void Dispatch(Func<Messages.Info, MethodInfo> select)
        {
            var snapshot = scriptSnapshot ??= scripts.ToArray();
            foreach (var c in snapshot)
            {
                if (c.destroyed || !c.started || !c.enabledCalled) continue;
                var m = select(c.info);
                if (m != null) Messages.Call(c, m);
            }
        }

        // Destruction

        internal static void Destroy(Object obj, float t)
        {
            if (!Object.Alive(obj)) return;
            if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                return;
            }
            pendingDestroys.Add((obj, Time.timeAsDouble + t));
        }

        internal static void RunPendingDestroys()
        {
            double now = Time.timeAsDouble;
            var due = pendingDestroys.Where(p => p.time <= now).Select(p => p.obj).ToList();
            pendingDestroys.RemoveAll(p => p.time <= now);
            foreach (var o in due) DestroyNow(o);
        }

        internal static void DestroyNow(Object obj)
        {
            if (!Object.Alive(obj)) return;
            switch (obj)
            {
                case GameObject go:
                    DestroyGameObject(go);
                    break;
                case Transform:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case Component c:
                    if (c.go.dying) return;
                    if (c.enabledCalled) { c.enabledCalled = false; Messages.Call(c, c.info.OnDisable); }
                    if (c.awoken) Messages.Call(c, c.info.OnDestroy);
                    c.go.components.Remove(c);
                    MarkDead(c);
                    break;
                case ScriptableObject so:
                    if (so.enabledCalled) { so.enabledCalled = false; Messages.Call(so, Messages.For(so.GetType()).OnDisable); }
                    Messages.Call(so, Messages.For(so.GetType()).OnDestroy);
                    so.destroyed = true;
                    scriptables.Remove(so);
                    break;
                default:
                    obj.destroyed = true;
                    break;
            }
        }

        static void Subtree(GameObject go, List<GameObject> into)
        {
            into.Add(go);
            foreach (var child in go.tr.children) Subtree(child.go, into);
        }

        static void DestroyGameObject(GameObject root)
        {
            if (root.dying) return;
            var all = new List<GameObject>();
            Subtree(root, all);
            foreach (var go in all) go.dying = true;
            foreach (var go in all)
                foreach (var c in go.components.ToArray())
                    if (c.enabledCalled) { c.enabledCalled = false; Messages.Call(c, c.info.OnDisable); }
            foreach (var go in all)
                foreach (var c in go.components.ToArray())
                    if (c.awoken && !c.destroyed) Messages.Call(c, c.info.OnDestroy);
            root.tr.parentT?.children.Remove(root.tr);
            foreach (var go in all)
            {
                foreach (var c in go.components) MarkDead(c);
                go.destroyed = true;
                gameObjects.Remove(go);
            }
        }

        static void MarkDead(Component c)
        {
            c.destroyed = true;
            if (scripts.Remove(c)) scriptSnapshot = null;
            if (c is MonoBehaviour mb) CoroutineRunner.StopAll(mb);
        }

        // Queries

        static bool InScene(GameObject go) => !go.destroyed && !go.Root.isPrefab && (go.Root.hideFlags & (HideFlags.DontSaveInEditor | HideFlags.DontSaveInBuild)) == 0;

        internal static List<Object> FindAll(Type type, bool includeInactive, bool sortById)
        {
            var result = new List<Object>();
            if (typeof(Component).IsAssignableFrom(type) || type.IsInterface || type == typeof(Object))
                foreach (var go in gameObjects)
                {
                    if (!InScene(go) || (!includeInactive && !go.activeInHierarchy)) continue;
                    foreach (var c in go.components)
                        if (!c.destroyed && type.IsInstanceOfType(c)) result.Add(c);
                }
            if (type == typeof(GameObject) || type == typeof(Object))
                foreach (var go in gameObjects)
                    if (InScene(go) && (includeInactive || go.activeInHierarchy)) result.Add(go);
            if (!typeof(Component).IsAssignableFrom(type) && type != typeof(GameObject))
                foreach (var so in scriptables)
                    if (!so.destroyed && type.IsInstanceOfType(so)) result.Add(so);
            if (sortById) result.Sort((a, b) => a.instanceId.CompareTo(b.instanceId));
            return result;
        }
    }
}
