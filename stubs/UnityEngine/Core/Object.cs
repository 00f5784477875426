// Stand-in for UnityEngine.Object (identity, destroyed-equals-null, Destroy, Instantiate, object queries).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8,
        DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61
    }

    public enum FindObjectsSortMode { None = 0, InstanceID = 1 }

    public enum FindObjectsInactive { Exclude = 0, Include = 1 }

    public class Object
    {
        static int lastId;

        internal int instanceId = ++lastId;
        internal bool destroyed;
        string objectName = "";

        public string name { get => GetName(); set => SetName(value); }
        public HideFlags hideFlags { get; set; }

        internal virtual string GetName() => objectName;
        internal virtual void SetName(string value) => objectName = value;

        public int GetInstanceID() => instanceId;
        public EntityId GetEntityId() => new EntityId(instanceId);

        internal static bool Alive(Object o) => o is not null && !o.destroyed;

        public override int GetHashCode() => instanceId;

        public override bool Equals(object other)
        {
            if (other == null) return !Alive(this);
            return other is Object o && this == o;
        }

        public override string ToString() => Alive(this) ? $"{name} ({GetType().FullName})" : "null";

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = !Alive(x), yNull = !Alive(y);
            if (xNull || yNull) return xNull && yNull;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        public static implicit operator bool(Object exists) => Alive(exists);

        internal Object RawClone()
        {
            var copy = (Object)MemberwiseClone();
            copy.instanceId = ++lastId;
            copy.destroyed = false;
            return copy;
        }

        // Destruction

        public static void Destroy(Object obj) => Lifecycle.Destroy(obj, 0f);
        public static void Destroy(Object obj, float t) => Lifecycle.Destroy(obj, t);
        public static void DestroyImmediate(Object obj) => Lifecycle.DestroyNow(obj);
        /// <summary>
        /// The flag is ignored in this stub, so an asset is destroyed either way, whereas Unity
        /// refuses to destroy an asset with DestroyImmediate unless allowDestroyingAssets is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) => Lifecycle.DestroyNow(obj);
        public static void DontDestroyOnLoad(Object target) => SceneManagement.SceneManager.DontDestroy(target);

        // Instantiation

        public static Object Instantiate(Object original) => Cloning.Instantiate(original, null, false, false, default, default);
        public static Object Instantiate(Object original, Transform parent) => Cloning.Instantiate(original, parent, false, false, default, default);
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) => Cloning.Instantiate(original, parent, instantiateInWorldSpace, false, default, default);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Cloning.Instantiate(original, null, true, true, position, rotation);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Cloning.Instantiate(original, parent, true, true, position, rotation);
        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Instantiate((Object)original, parent, worldPositionStays);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Instantiate((Object)original, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Instantiate((Object)original, position, rotation, parent);

        // Queries over the live objects of the loaded scenes

        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object
            => FindObjectsByType<T>(FindObjectsInactive.Exclude, sortMode);

        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object
            => Lifecycle.FindAll(typeof(T), findObjectsInactive == FindObjectsInactive.Include, sortMode == FindObjectsSortMode.InstanceID).Cast<T>().ToArray();

        public static T FindFirstObjectByType<T>() where T : Object => FindFirstObjectByType<T>(FindObjectsInactive.Exclude);
        public static T FindFirstObjectByType<T>(FindObjectsInactive findObjectsInactive) where T : Object
            => (T)Lifecycle.FindAll(typeof(T), findObjectsInactive == FindObjectsInactive.Include, true).FirstOrDefault();

        public static T FindAnyObjectByType<T>() where T : Object => FindAnyObjectByType<T>(FindObjectsInactive.Exclude);
        public static T FindAnyObjectByType<T>(FindObjectsInactive findObjectsInactive) where T : Object
            => (T)Lifecycle.FindAll(typeof(T), findObjectsInactive == FindObjectsInactive.Include, false).FirstOrDefault();

        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
            => Lifecycle.FindAll(typeof(T), includeInactive, false).Cast<T>().ToArray();

        public static T FindObjectOfType<T>() where T : Object => FindObjectOfType<T>(false);
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object
            => (T)Lifecycle.FindAll(typeof(T), includeInactive, false).FirstOrDefault();
    }

    public struct EntityId : IEquatable<EntityId>
    {
        readonly int id;
        internal EntityId(int id) { this.id = id; }
        public bool Equals(EntityId other) => id == other.id;
        public override bool Equals(object obj) => obj is EntityId e && e.id == id;
        public override int GetHashCode() => id;
        public override string ToString() => id.ToString();
        public static bool operator ==(EntityId a, EntityId b) => a.id == b.id;
        public static bool operator !=(EntityId a, EntityId b) => a.id != b.id;
        public static implicit operator int(EntityId e) => e.id;
        public static implicit operator EntityId(int id) => new EntityId(id);
    }

    public class MissingComponentException : SystemException
    {
        public MissingComponentException() { }
        public MissingComponentException(string message) : base(message) { }
    }
}
