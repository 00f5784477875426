// Stand-in for the engine's serializer: default instances for serialized fields, and the deep copy behind Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine.StandIn
{
    internal static class SerializedData
    {
        const BindingFlags Declared = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        const int MaxDepth = 10;
        static readonly Assembly engine = typeof(Object).Assembly;
        static readonly HashSet<string> engineSerializableClasses = new HashSet<string> { "AnimationCurve", "Gradient", "GUIStyle", "RectOffset" };
        static readonly Dictionary<Type, FieldInfo[]> serializedFields = new Dictionary<Type, FieldInfo[]>();
        static readonly Dictionary<Type, FieldInfo[]> cloneFields = new Dictionary<Type, FieldInfo[]>();

        static bool IsEngineCore(Type t) => t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
            || t == typeof(ScriptableObject) || t == typeof(Transform) || t == typeof(GameObject) || t == typeof(object) || t == typeof(ValueType);

        static bool IsSystem(Type t) => t.Namespace != null && (t.Namespace == "System" || t.Namespace.StartsWith("System."));

        static bool HasAttribute(MemberInfo m, string name) => m.CustomAttributes.Any(a => a.AttributeType.Name == name);

        static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        static Type ElementType(Type t) => t.IsArray ? t.GetElementType() : IsList(t) ? t.GetGenericArguments()[0] : null;

        internal static bool IsSerializableClass(Type t)
        {
            if (!t.IsClass || t.IsAbstract || t.ContainsGenericParameters || IsSystem(t)) return false;
            if (typeof(Object).IsAssignableFrom(t) || typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.IsDefined(typeof(SerializableAttribute), false)) return true;
            if (t.Assembly != engine) return false;
            for (var b = t; b != null; b = b.BaseType)
                if (engineSerializableClasses.Contains(b.Name) || b.Name == "UnityEventBase") return true;
            return false;
        }

        static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            var element = ElementType(t);
            if (element != null) return (t.IsArray ? t.GetArrayRank() == 1 : true) && ElementType(element) == null && IsSerializableType(element);
            if (t.IsValueType) return !IsSystem(t) && (t.Assembly == engine || t.IsDefined(typeof(SerializableAttribute), false));
            return IsSerializableClass(t);
        }

        // Fields the engine would serialize: public or [SerializeField], not [NonSerialized], static or readonly, of a serializable type.
        internal static FieldInfo[] SerializedFields(Type type)
        {
            if (serializedFields.TryGetValue(type, out var found)) return found;
            var list = new List<FieldInfo>();
            // Fields marked [SerializeReference] are not treated specially here: private ones are
            // not picked up, and interface-typed ones are rejected by IsSerializableType. Unity,
            // by contrast, serializes such fields and copies them on Instantiate.
            for (var t = type; t != null && !IsEngineCore(t); t = t.BaseType)
                foreach (var f in t.GetFields(Declared))
                    if (!f.IsInitOnly && !f.IsLiteral && !f.IsNotSerialized
                        && (f.IsPublic || HasAttribute(f, "SerializeField")) && IsSerializableType(f.FieldType))
                        list.Add(f);
            return serializedFields[type] = list.ToArray();
        }

        // Fields copied by Instantiate: the serialized ones, and all state of the engine's own (stand-in) types.
        static FieldInfo[] CloneFields(Type type)
        {
            if (cloneFields.TryGetValue(type, out var found)) return found;
            var serialized = new HashSet<FieldInfo>(SerializedFields(type));
            var list = new List<FieldInfo>();
            for (var t = type; t != null && !IsEngineCore(t); t = t.BaseType)
                foreach (var f in t.GetFields(Declared))
                {
                    bool engineState = t.Assembly == engine && !f.IsLiteral && !f.IsNotSerialized && !typeof(Delegate).IsAssignableFrom(f.FieldType);
                    if (serialized.Contains(f) || engineState) list.Add(f);
                }
            return cloneFields[type] = list.ToArray();
        }

        static object New(Type t)
        {
            try { return Activator.CreateInstance(t, true); }
            catch (MissingMethodException) { return RuntimeHelpers.GetUninitializedObject(t); }
        }

        // Default instances (empty strings, arrays, lists and [Serializable] objects) where serialized fields are null.
        internal static void FillDefaults(object target) => FillDefaults(target, 0);

        static void FillDefaults(object target, int depth)
        {
            // Past depth 10 this stops silently. Unity stops at the same depth but logs a
            // serialization depth-limit warning.
            if (depth > MaxDepth) return;
            foreach (var f in SerializedFields(target.GetType()))
            {
                var ft = f.FieldType;
                var value = f.GetValue(target);
                if (value == null)
                {
                    value = Default(ft, depth);
                    if (value != null) f.SetValue(target, value);
                }
                else if (ft.IsValueType && !ft.IsPrimitive && !ft.IsEnum)
                {
                    FillDefaults(value, depth + 1);
                    f.SetValue(target, value);
                }
                else FillInside(value, depth);
            }
        }

        static object Default(Type t, int depth)
        {
            if (t == typeof(string)) return "";
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            if (IsList(t)) return Activator.CreateInstance(t);
            if (depth < MaxDepth && IsSerializableClass(t))
            {
                var o = New(t);
                FillDefaults(o, depth + 1);
                return o;
            }
            return null;
        }

        static void FillInside(object value, int depth)
        {
            if (value is IList list && ElementType(value.GetType()) is Type et && !typeof(Object).IsAssignableFrom(et))
            {
                for (int i = 0; i < list.Count; i++)
                {
                    var item = list[i];
                    if (item == null) { var d = Default(et, depth + 1); if (d != null) list[i] = d; }
                    else if (et.IsValueType && !et.IsPrimitive && !et.IsEnum) { FillDefaults(item, depth + 1); list[i] = item; }
                    else if (IsSerializableClass(item.GetType())) FillDefaults(item, depth + 1);
                }
            }
            else if (value is not Object && IsSerializableClass(value.GetType())) FillDefaults(value, depth + 1);
        }

        // Deep copy of a field value; references to objects of the cloned hierarchy are remapped to their clones.
        internal static object Copy(object value, Dictionary<Object, Object> map, int depth)
        {
            if (value == null) return null;
            if (value is Object o) return map != null && map.TryGetValue(o, out var mapped) ? mapped : o;
            var t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || value is string || value is Type || value is Delegate || value is MemberInfo || depth > MaxDepth) return value;
            if (value is Array array)
            {
                if (array.Rank != 1) return array.Clone();
                var copy = Array.CreateInstance(t.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(Copy(array.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (t.IsGenericType && value is IList list && t.GetConstructor(Type.EmptyTypes) != null)
            {
                var copy = (IList)Activator.CreateInstance(t);
                foreach (var item in list) copy.Add(Copy(item, map, depth + 1));
                return copy;
            }
            if (t.IsGenericType && value is IDictionary dict && t.GetConstructor(Type.EmptyTypes) != null)
            {
                var copy = (IDictionary)Activator.CreateInstance(t);
                foreach (DictionaryEntry e in dict) copy[e.Key] = Copy(e.Value, map, depth + 1);
                return copy;
            }
            if (t.IsValueType)
            {
                if (IsSystem(t)) return value;
                foreach (var f in t.GetFields(Declared))
                    if (!f.FieldType.IsPrimitive && !f.FieldType.IsEnum) f.SetValue(value, Copy(f.GetValue(value), map, depth + 1));
                return value;
            }
            if (!IsSerializableClass(t)) return value;
            var clone = New(t);
            CopyFields(value, clone, map, depth + 1);
            return clone;
        }

        internal static void CopyFields(object source, object target, Dictionary<Object, Object> map, int depth = 0)
        {
            foreach (var f in CloneFields(source.GetType()))
                f.SetValue(target, Copy(f.GetValue(source), map, depth));
        }
    }

    internal static class Cloning
    {
        internal static Object Instantiate(Object original, Transform parent, bool worldSpace, bool hasPose, Vector3 position, Quaternion rotation)
        {
            if (!Object.Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            if (parent is not null && !Object.Alive(parent)) parent = null;
            switch (original)
            {
                case GameObject go:
                    return CloneTree(go, parent, worldSpace, hasPose, position, rotation, out _);
                case Component c:
                    CloneTree(c.go, parent, worldSpace, hasPose, position, rotation, out var map);
                    return map[c];
                case ScriptableObject so:
                {
                    var copy = (ScriptableObject)Activator.CreateInstance(so.GetType(), true);
                    SerializedData.CopyFields(so, copy, new Dictionary<Object, Object> { [so] = copy });
                    SerializedData.FillDefaults(copy);
                    copy.name = so.name + "(Clone)";
                    ScriptableObject.Enable(copy);
                    return copy;
                }
                default:
                {
                    var copy = original.RawClone();
                    SerializedData.CopyFields(original, copy, new Dictionary<Object, Object> { [original] = copy });
                    copy.name = original.name + "(Clone)";
                    return copy;
                }
            }
        }

        static GameObject CloneTree(GameObject source, Transform parent, bool worldSpace, bool hasPose, Vector3 position, Quaternion rotation, out Dictionary<Object, Object> map)
        {
            map = new Dictionary<Object, Object>();
            var pairs = new List<(Component from, Component to)>();
            Lifecycle.BeginDefer();
            try
            {
                var root = CreateCopy(source, map, pairs);
                root.name = source.name + "(Clone)";
                foreach (var (from, to) in pairs)
                {
                    SerializedData.CopyFields(from, to, map);
                    SerializedData.FillDefaults(to);
                }
                var rt = root.tr;
                if (parent is not null)
                {
                    rt.SetParent(parent, false);
                    if (worldSpace && !hasPose)
                    {
                        rt.position = source.tr.position;
                        rt.rotation = source.tr.rotation;
                    }
                }
                else if (!hasPose)
                {
                    rt.lp = source.tr.position;
                    rt.lr = source.tr.rotation;
                }
                if (hasPose)
                {
                    rt.position = position;
                    rt.rotation = rotation;
                }
                foreach (var (_, to) in pairs) Lifecycle.Refresh(to);
                return root;
            }
            finally { Lifecycle.EndDefer(); }
        }

        static GameObject CreateCopy(GameObject source, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var copy = new GameObject(source.name, source.tr.GetType(), true)
            {
                layer = source.layer, tag = source.tag, isStatic = source.isStatic,
            };
            copy.activeFlag = source.activeFlag;
            map[source] = copy;
            var st = source.tr;
            copy.tr.lp = st.lp; copy.tr.lr = st.lr; copy.tr.ls = st.ls;
            map[st] = copy.tr;
            pairs.Add((st, copy.tr));
            foreach (var c in source.components)
            {
                if (c is Transform || c.destroyed) continue;
                var cc = (Component)Activator.CreateInstance(c.GetType(), true);
                Lifecycle.Attach(copy, cc);
                if (c is Behaviour b) ((Behaviour)cc).enabledFlag = b.enabledFlag;
                map[c] = cc;
                pairs.Add((c, cc));
            }
            foreach (var child in st.children)
            {
                var childCopy = CreateCopy(child.go, map, pairs);
                childCopy.tr.parentT = copy.tr;
                copy.tr.children.Add(childCopy.tr);
            }
            return copy;
        }
    }
}
