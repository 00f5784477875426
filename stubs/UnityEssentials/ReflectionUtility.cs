// Stand-in for UnityEssentials' ReflectionUtility (attribute scans over loaded assemblies, dotted member paths).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEssentials
{
    public static class ReflectionUtility
    {
        private const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// Methods carrying TAttribute in every loaded assembly that can see the attribute type.
        public static IEnumerable<MethodInfo> GetMethodsWithAttribute<TAttribute>(bool includePublic, bool includeNonPublic, bool staticOnly)
            where TAttribute : Attribute
        {
            var flags = BindingFlags.Static | BindingFlags.DeclaredOnly;
            if (!staticOnly) flags |= BindingFlags.Instance;
            if (includePublic) flags |= BindingFlags.Public;
            if (includeNonPublic) flags |= BindingFlags.NonPublic;

            var result = new List<MethodInfo>();
            foreach (var type in GetTypesSeeing(typeof(TAttribute).Assembly))
            {
                if (type.ContainsGenericParameters) continue;
                foreach (var method in type.GetMethods(flags))
                    if (method.IsDefined(typeof(TAttribute), false))
                        result.Add(method);
            }
            return result;
        }

        internal static IEnumerable<Type> GetTypesSeeing(Assembly target)
        {
            string name = target.GetName().Name;
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.IsDynamic) continue;
                if (assembly != target && !assembly.GetReferencedAssemblies().Any(a => a.Name == name)) continue;

                Type[] types;
                try { types = assembly.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (var type in types)
                    yield return type;
            }
        }

        /// Resolves a dotted path ("a.b.c") of fields and properties, starting at the root's type.
        public static MemberInfo[] GetMemberPath(object root, string path)
        {
            var parts = path.Split('.');
            var members = new MemberInfo[parts.Length];
            Type type = root.GetType();
            for (int i = 0; i < parts.Length; i++)
            {
                members[i] = FindMember(type, parts[i])
                    ?? throw new MissingMemberException(type.Name, parts[i]);
                type = GetMemberType(members[i]);
            }
            return members;
        }

        public static object GetValueAtPath(object root, MemberInfo[] path)
        {
            object current = root;
            foreach (var member in path)
                current = GetMemberValue(current, member);
            return current;
        }

        /// Writes the value at the end of the path; struct values along the way are written back.
        public static void SetValueAtPath(object root, MemberInfo[] path, object value)
        {
            SetAt(root, path, 0, value);
        }

        /// Adds the value to the current one at the end of the path (numbers and vectors are summed,
        /// strings appended, bools or-ed).
        public static void AddValueAtPath(object root, MemberInfo[] path, object value)
        {
            object current = GetValueAtPath(root, path);
            SetAt(root, path, 0, Add(current, value));
        }

        private static void SetAt(object target, MemberInfo[] path, int index, object value)
        {
            var member = path[index];
            if (index == path.Length - 1)
            {
                SetMemberValue(target, member, Convert(value, GetMemberType(member)));
                return;
            }

            object child = GetMemberValue(target, member);
            SetAt(child, path, index + 1, value);
            if (child != null && child.GetType().IsValueType)
                SetMemberValue(target, member, child);
        }

        private static MemberInfo FindMember(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var field = t.GetField(name, AnyInstance | BindingFlags.DeclaredOnly);
                if (field != null) return field;
                var property = t.GetProperty(name, AnyInstance | BindingFlags.DeclaredOnly);
                if (property != null) return property;
            }
            return null;
        }

        private static Type GetMemberType(MemberInfo member) =>
            member is FieldInfo f ? f.FieldType : ((PropertyInfo)member).PropertyType;

        private static object GetMemberValue(object target, MemberInfo member) =>
            member is FieldInfo f ? f.GetValue(target) : ((PropertyInfo)member).GetValue(target);

        private static void SetMemberValue(object target, MemberInfo member, object value)
        {
            if (member is FieldInfo f) f.SetValue(target, value);
            else ((PropertyInfo)member).SetValue(target, value);
        }

        private static object Convert(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value)) return value;
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
                return System.Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
            return value;
        }

        private static object Add(object current, object value)
        {
            switch (current)
            {
                case float f: return f + System.Convert.ToSingle(value);
                case int i: return i + System.Convert.ToInt32(value);
                case short s: return (short)(s + System.Convert.ToInt16(value));
                case long l: return l + System.Convert.ToInt64(value);
                case double d: return d + System.Convert.ToDouble(value);
                case bool b: return b || System.Convert.ToBoolean(value);
                case string str: return str + value;
                case UnityEngine.Vector2 v2: return v2 + (UnityEngine.Vector2)value;
                case UnityEngine.Vector3 v3: return v3 + (UnityEngine.Vector3)value;
                case UnityEngine.Vector4 v4: return v4 + (UnityEngine.Vector4)value;
                default: throw new NotSupportedException($"Cannot add to a value of type {current?.GetType().Name ?? "null"}");
            }
        }
    }
}
