/*
 * Binds a serialized root object and a path string, then reads, writes or adds to the value at
 * that path through ReflectionUtility. Every public operation first calls EnsureInitialized, which
 * resolves the path into a MemberInfo chain and caches it, redoing the lookup only when the path's
 * hash changes. Failures are rethrown with the path and root type added, or logged when
 * throwException is false.
 */
namespace MiraRo.Reflection
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using UnityEngine;
    using UnityEssentials;

    public abstract class MemberPath<T>
    {
        public static readonly List<Type> supportedMemberTypes = new()
        {
            typeof(bool),
            typeof(float),
            typeof(int),
            typeof(Vector2),
            typeof(Vector3),
            typeof(Vector4),
            typeof(string),
            typeof(short),
            typeof(long),
            typeof(double),
        };

        [SerializeField] protected T root;
        [SerializeField] protected string path;
        // Cached binding:
        private MemberInfo[] memberPath;
        /// <summary>
        /// Hash of the path the cached chain was built from; neither field is serialized, so after
        /// loading the first call rebuilds the binding.
        /// </summary>
        private int memberPathHash;

        public T RootObject { get => root; }
        public bool HasMemberPath => memberPath != null;
        public bool HasPathString => !string.IsNullOrEmpty(path);

        public Type GetValueType()
        {
            // Returns typeof(void), not null, when there is no root or path; only a final field or
            // property gives a type, and anything else throws.
            if (!EnsureInitialized())
                return typeof(void);

            MemberInfo memberInfo = memberPath[memberPath.Length - 1];
            if (memberInfo.MemberType == MemberTypes.Field)
                return ((FieldInfo)memberInfo).FieldType;
            else if (memberInfo.MemberType == MemberTypes.Property)
                return ((PropertyInfo)memberInfo).PropertyType;
            else
                throw new InvalidOperationException($"Unsupported member type '{memberInfo.MemberType}'");
        }

        public void SetValue(object value, bool additive = false, bool throwException = true)
        {
            try
            {
                if (!EnsureInitialized()) return;

                // additive passes the value to AddValueAtPath instead of SetValueAtPath.
                if (additive)
                    ReflectionUtility.AddValueAtPath(root, memberPath, value);
                else
                    ReflectionUtility.SetValueAtPath(root, memberPath, value);
            }
            catch (Exception e)
            {
                var exc = e.AddMessage($"Failed to set value '{value}' at path '{path}' for object '{root.GetType().Name}'");
                if (throwException) throw exc;
                else exc.LogException();
            }
        }
        public object GetValue(bool throwException = true)
        {
            try
            {
                // A null result can mean no binding, a logged failure or a real null value.
                if (!EnsureInitialized()) return null;

                return ReflectionUtility.GetValueAtPath(root, memberPath);
            }
            catch (Exception e)
            {
                var exc = e.AddMessage($"Failed to get value at path '{path}' for object '{root.GetType().Name}'");
                if (throwException) throw exc;
                else exc.LogException();
                return null;
            }
        }

        private bool EnsureInitialized()
        {
            // A missing root or empty path drops the cached chain, so the next non-empty path is
            // resolved afresh.
            if (root == null || string.IsNullOrEmpty(path))
            {
                memberPath = null;
                memberPathHash = 0;
                return false;
            }

            string activePath = path;
            int activePathHash = activePath.GetHashCode();

            // Resolves on first use, or when the path string's hash differs from the cached one.
            if (memberPath == null || memberPathHash != activePathHash)
            {
                memberPath = ReflectionUtility.GetMemberPath(root, activePath);
                memberPathHash = activePathHash;
            }

            return true;
        }
    }

    /// <summary>
    /// Closed form with a Component root, marked Serializable so fields of this type keep their
    /// root and path.
    /// </summary>
    [Serializable]
    public class ComponentMemberPath : MemberPath<Component> { }
}
