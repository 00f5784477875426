// Stand-in for UnityEngine.GameObject (component list, active state, layer, tag, scene, messages).
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Transform tr;
        internal bool activeFlag = true;
        internal int sceneHandle;
        internal bool isPrefab;
        internal bool dying;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, null) { }

        public GameObject(string name, params Type[] components)
        {
            Type transformType = typeof(Transform);
            if (components != null)
                foreach (var t in components)
                    if (t != null && typeof(Transform).IsAssignableFrom(t)) transformType = t;
            Init(name, transformType);
            if (components != null)
                foreach (var t in components)
                    if (t != null && !typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        internal GameObject(string name, Type transformType, bool _) { Init(name, transformType); }

        void Init(string name, Type transformType)
        {
            SetName(name);
            tr = (Transform)Activator.CreateInstance(transformType, true);
            Lifecycle.RegisterGameObject(this);
            Lifecycle.Attach(this, tr);
        }

        public Transform transform => tr;
        public GameObject gameObject => this;
        /// <summary>
        /// Any int is stored as given, unlike Unity, which rejects a layer outside 0 to 31.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// No check is made that the tag is defined, unlike Unity, which throws when a GameObject
        /// is given an undefined tag.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool isStatic { get; set; }
        public bool activeSelf => activeFlag;

        internal GameObject Root { get { var t = tr; while (t.parentT is not null) t = t.parentT; return t.go; } }

        internal bool ActiveChain
        {
            get
            {
                for (var t = tr; t is not null; t = t.parentT)
                    if (!t.go.activeFlag || t.go.destroyed) return false;
                return true;
            }
        }

        public bool activeInHierarchy => ActiveChain && !Root.isPrefab;

        public Scene scene { get { var r = Root; return r.isPrefab ? default : new Scene(r.sceneHandle); } }

        public void SetActive(bool value)
        {
            if (activeFlag == value) return;
            activeFlag = value;
            Lifecycle.RefreshTree(this);
        }

        public bool CompareTag(string tag) => this.tag == tag;

        // Components

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
            {
                Debug.LogError($"AddComponent: '{componentType?.Name}' is not a component type that can be added.");
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(componentType)) return tr.ReplaceWith(componentType);
            var c = (Component)Activator.CreateInstance(componentType, true);
            Lifecycle.Attach(this, c);
            SerializedData.FillDefaults(c);
            Lifecycle.Refresh(c);
            return c;
        }

        internal Component Find(Type type)
        {
            foreach (var c in components)
                if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        internal void Collect(Type type, List<Component> into)
        {
            foreach (var c in components)
                if (!c.destroyed && type.IsInstanceOfType(c)) into.Add(c);
        }

        internal void CollectChildren(Type type, bool includeInactive, List<Component> into)
        {
            if (!includeInactive && !activeFlag) return;
            Collect(type, into);
            for (int i = 0; i < tr.children.Count; i++) tr.children[i].go.CollectChildren(type, includeInactive, into);
        }

        internal List<Component> InChildren(Type type, bool includeInactive)
        {
            var list = new List<Component>();
            if (includeInactive || ActiveChain) CollectChildren(type, includeInactive, list);
            return list;
        }

        internal List<Component> InParents(Type type, bool includeInactive)
        {
            var list = new List<Component>();
            for (var t = tr; t is not null; t = t.parentT)
                if (includeInactive || t.go.ActiveChain) t.go.Collect(type, list);
            return list;
        }

        static T[] Cast<T>(List<Component> list)
        {
            var result = new T[list.Count];
            for (int i = 0; i < list.Count; i++) result[i] = (T)(object)list[i];
            return result;
        }

        static T First<T>(List<Component> list) => list.Count > 0 ? (T)(object)list[0] : default;

        public T GetComponent<T>() => (T)(object)Find(typeof(T));
        public Component GetComponent(Type type) => Find(type);

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public bool TryGetComponent(Type type, out Component component)
        {
            component = Find(type);
            return component is not null;
        }

        public T[] GetComponents<T>() { var l = new List<Component>(); Collect(typeof(T), l); return Cast<T>(l); }
        public Component[] GetComponents(Type type) { var l = new List<Component>(); Collect(type, l); return l.ToArray(); }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            results.AddRange(GetComponents<T>());
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => First<T>(InChildren(typeof(T), includeInactive));
        public Component GetComponentInChildren(Type type, bool includeInactive = false) => First<Component>(InChildren(type, includeInactive));

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => Cast<T>(InChildren(typeof(T), includeInactive));
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => InChildren(type, includeInactive).ToArray();

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            results.AddRange(GetComponentsInChildren<T>(includeInactive));
        }

        public void GetComponentsInChildren<T>(List<T> results) => GetComponentsInChildren(false, results);

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) => First<T>(InParents(typeof(T), includeInactive));
        public Component GetComponentInParent(Type type, bool includeInactive = false) => First<Component>(InParents(type, includeInactive));

        public T[] GetComponentsInParent<T>() => GetComponentsInParent<T>(false);
        public T[] GetComponentsInParent<T>(bool includeInactive) => Cast<T>(InParents(typeof(T), includeInactive));

        // Messages

        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            if (!activeInHierarchy) return;
            int received = 0;
            foreach (var c in components.ToArray())
                if (!c.destroyed && Messages.Send(c, methodName, value)) received++;
            if (received == 0 && options == SendMessageOptions.RequireReceiver)
                Debug.LogError($"SendMessage {methodName} has no receiver!");
        }
    }
}
