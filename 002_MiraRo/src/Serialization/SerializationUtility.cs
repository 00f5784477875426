/*
 * Copies object state into a DataContainer under string keys and back. Fixed helpers store a
 * Transform, Rigidbody or Animator under prefixed keys. A reflection walk writes or reads a
 * target's fields and properties: it stores supported types and primitives as values and most
 * other types as nested containers filled the same way. SaveAll and LoadAll run the walk over
 * members marked with PersistentAttribute, then call the target's own Save or Load. Loading finds
 * data only under the keys saving produced, so both sides need the same member names and key
 * names.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Animations.Rigging;
using UnityEssentials;

namespace MiraRo.Serialization
{
    /// <summary>
    /// Save utility for Unity.
    /// </summary>
    public static class SerializationUtility
    {

        /// <summary>
        /// The prefixes let transform, rigidbody and animator data share one container with each
        /// other and with the walk's f_ and p_ keys.
        /// </summary>
        private const string transformPrefix = "transform_";
        private const string rigidbodyPrefix = "rigidbody_";
        private const string animatorPrefix = "animator_";
        /// <summary>
        /// Parameter keys become "animator_param_" plus the parameter name, which keeps them apart
        /// from the "animator_states" entry.
        /// </summary>
        private const string animatorParamPrefix = animatorPrefix + "param_";

        /// <summary>
        /// These are the types the walk stores as plain values, checked after IsTypeSupported
        /// unwraps arrays, lists, nullables and enums. DataContainer is among them, so a member
        /// holding one is stored as is rather than walked.
        /// </summary>
        private static readonly List<Type> supportedBaseTypes = new List<Type>
        {
            typeof(DataContainer),
            typeof(bool),
            typeof(byte),
            typeof(short),
            typeof(int),
            typeof(long),
            typeof(float),
            typeof(double),
            typeof(string),
            typeof(Vector2),
            typeof(Vector3),
            typeof(Vector4),
            typeof(Quaternion),
            typeof(Rect),
            typeof(Vector2Int),
            typeof(Vector3Int),
            typeof(Color),
            typeof(Color32),
        };

        public static string GetHierarchyKey(Component component)
        {
            // The key is the hierarchy path, a colon, then the type name, such as Rigidbody. Two
            // components of the same type on one object share a key.
            return $"{component.transform.GetHierarchyPathString()}:{component.GetType().Name}";
        }

        public static DataContainer SaveTransform(DataContainer container, Transform transform, bool includeScale = false)
        {
            // Position and rotation are in world space while scale is local. Rotation is kept as
            // Euler angles and rebuilt from them when loaded.
            container.Add(transformPrefix + "position", transform.position);
            container.Add(transformPrefix + "rotation", transform.eulerAngles);
            if (includeScale)
                container.Add(transformPrefix + "scale", transform.localScale);

            return container;
        }
        public static DataContainer LoadTransform(DataContainer container, Transform transform)
        {
            transform.position = container.Get<Vector3>(transformPrefix + "position");
            transform.eulerAngles = container.Get<Vector3>(transformPrefix + "rotation");
            // Scale is optional, so containers saved without includeScale still load and keep the
            // current scale.
            if (container.TryGet(transformPrefix + "scale", out Vector3 scale))
                transform.localScale = scale;

            return container;
        }

        public static DataContainer SaveRigidbody(DataContainer container, Rigidbody rigidbody)
        {
            container.Add(rigidbodyPrefix + "position", rigidbody.position);
            container.Add(rigidbodyPrefix + "rotation", rigidbody.rotation.eulerAngles);
            container.Add(rigidbodyPrefix + "velocity", rigidbody.linearVelocity);
            container.Add(rigidbodyPrefix + "angular_velocity", rigidbody.angularVelocity);
            container.Add(rigidbodyPrefix + "use_gravity", rigidbody.useGravity);
            container.Add(rigidbodyPrefix + "is_kinematic", rigidbody.isKinematic);

            return container;
        }

        public static DataContainer LoadRigidbody(DataContainer container, Rigidbody rigidbody)
        {
            rigidbody.position = container.Get<Vector3>(rigidbodyPrefix + "position");
            rigidbody.rotation = Quaternion.Euler(container.Get<Vector3>(rigidbodyPrefix + "rotation"));
            rigidbody.linearVelocity = container.Get<Vector3>(rigidbodyPrefix + "velocity");
            rigidbody.angularVelocity = container.Get<Vector3>(rigidbodyPrefix + "angular_velocity");
            rigidbody.useGravity = container.Get<bool>(rigidbodyPrefix + "use_gravity");
            rigidbody.isKinematic = container.Get<bool>(rigidbodyPrefix + "is_kinematic");

            return container;
        }

        public static DataContainer SaveAnimator(DataContainer container, Animator anim)
        {
            try
            {
                // Triggers are read with GetBool, which reports whether the trigger is currently
                // set. LoadAnimator fires a trigger again only when that stored value is true.
                foreach (var p in anim.parameters)
                {
                    if (p.type == AnimatorControllerParameterType.Bool)
                        container.Add(animatorParamPrefix + p.name, anim.GetBool(p.name));
                    else if (p.type == AnimatorControllerParameterType.Float)
                        container.Add(animatorParamPrefix + p.name, anim.GetFloat(p.name));
                    else if (p.type == AnimatorControllerParameterType.Int)
                        container.Add(animatorParamPrefix + p.name, anim.GetInteger(p.name));
                    else if (p.type == AnimatorControllerParameterType.Trigger)
                        container.Add(animatorParamPrefix + p.name, anim.GetBool(p.name));
                }

                // Store layer values
                var layerStates = new DataContainer[anim.layerCount];
                for (int i = 0; i < anim.layerCount; i++)
                {
                    var state = new DataContainer();
                    // Only the current state's short name hash and normalized time are kept for
                    // each layer; a transition in progress is not recorded.
                    var animState = anim.GetCurrentAnimatorStateInfo(i);

                    state.Add("name_hash", animState.shortNameHash);
                    state.Add("norm_time", animState.normalizedTime);

                    layerStates[i] = state;
                }

                container.Add(animatorPrefix + "states", layerStates);
            }
            catch (Exception ex)
            {
                // A failure is logged, and the container is returned holding whatever was added
                // before the failure.
                ex.LogException("Failed to save animator state");
            }

            return container;
        }

        public static DataContainer LoadAnimator(DataContainer container, Animator anim)
        {
            try
            {
                foreach (var p in anim.parameters)
                {
                    if (p.type == AnimatorControllerParameterType.Bool)
                        anim.SetBool(p.name, container.Get<bool>(animatorParamPrefix + p.name));
                    else if (p.type == AnimatorControllerParameterType.Float)
                        anim.SetFloat(p.name, container.Get<float>(animatorParamPrefix + p.name));
                    else if (p.type == AnimatorControllerParameterType.Int)
                        anim.SetInteger(p.name, container.Get<int>(animatorParamPrefix + p.name));
                    else if (p.type == AnimatorControllerParameterType.Trigger && container.Get<bool>(animatorParamPrefix + p.name))
                        anim.SetTrigger(p.name);
                }

                // Load animator values
                var layerStates = container.Get<DataContainer[]>(animatorPrefix + "states");
                // The saved layer count drives this loop, not the animator's current layerCount.
                for (int i = 0; i < layerStates.Length; i++)
                {
                    var s = layerStates[i];
                    int nameHash = s.Get<int>("name_hash");
                    float normTime = s.Get<float>("norm_time");

                    anim.Play(nameHash, i, normTime);
                }
            }
            catch (Exception ex)
            {
                ex.LogException("Failed to load animator state");
            }

            return container;
        }

        /// <summary>
        /// Creates a container and saves the target into it.
        /// </summary>
        public static DataContainer SaveAll(ISerializable target)
        {
            var container = new DataContainer();
            SaveAll(target, container);
            return container;
        }
        /// <summary>
        /// Saves this ISerializable as well as any child fields and properties marked 'Persistent'.
        /// </summary>
        public static void SaveAll(ISerializable target, DataContainer container)
        {
            // Marked members are written before target.Save, so Save works on a container that
            // already holds their f_ and p_ keys.
            WriteMarkedData(target, container);
            target.Save(container);
        }
        /// <summary>
        /// Loads this ISerializable as well as any child fields and properties marked 'Persistent'.
        /// </summary>
        public static void LoadAll(ISerializable target, DataContainer container)
        {
            // Marked members are restored before target.Load runs, so Load can rely on their
            // values.
            LoadMarkedData(target, container);
            target.Load(container);
        }

        public static void WriteFullData(object target, DataContainer container, bool deepIteration = true)
        {
            // Without the attribute filter, every field of any visibility is walked, plus
            // properties marked with PersistentAttribute. With deepIteration false, nested
            // sections stay empty apart from what their own ISerializable adds.
            IterateSerialization(target, container, false, false, deepIteration);
        }
        public static void ReadFullData(object target, DataContainer container, bool deepIteration = true)
        {
            IterateSerialization(target, container, true, false, deepIteration);
        }
        /// <summary>
        /// Writes the specified target, serializing only properties and fields marked with the <seealso cref="PersistentAttribute"/>.
        /// </summary>
        public static void WriteMarkedData(object target, DataContainer container)
        {
            IterateSerialization(target, container, false, true, deepIteration: true);
        }
        /// <summary>
        /// Reads the specified target, serializing only properties and fields marked with the <seealso cref="PersistentAttribute"/>.
        /// </summary>
        public static void LoadMarkedData(object target, DataContainer container)
        {
            IterateSerialization(target, container, true, true, deepIteration: true);
        }

        public static bool IsTypeSupported(Type t)
        {
            // int[,] unwraps to int and is supported, while a four-dimensional array is not.
            // List<Vector3> unwraps to Vector3, and an enum backed by byte unwraps to byte.
            if (t.IsArray)
            {
                if (t.GetArrayRank() >= 4)
                    return false; // JSON only supports up to 3-dimensional arrays

                t = t.GetElementType();
                if (t.IsEnum)
                    t = t.GetEnumUnderlyingType();
            }
            else if (IsGenericList(t))
            {
                t = t.GetGenericArguments()[0];
            }
            else if (Nullable.GetUnderlyingType(t) != null)
            {
                t = t.GetGenericArguments()[0];
            }
            else if (InheritsFromNullableValue(t, out Type underlyingNullableValueType))
            {
                t = underlyingNullableValueType;
            }
            else if (t.IsEnum)
            {
                t = t.GetEnumUnderlyingType();
            }

            return supportedBaseTypes.Contains(t);
        }

        public static bool IsNullable(Type t, out Type underlyingType)
        {
            // NullableValue<T> subclasses are checked before System.Nullable<T>. underlyingType is
            // null when neither matches.
            if (InheritsFromNullableValue(t, out underlyingType))
                return true;
            if (IsSystemNullable(t, out underlyingType))
                return true;

            return false;
        }
        public static bool InheritsFromNullableValue(Type t, out Type underlyingType)
        {
            // Only the direct base type is checked. A class two levels below NullableValue<T> is
            // not recognized. Interfaces and object have no base type.
            if (t.BaseType != null && t.BaseType.IsGenericType && t.BaseType.GetGenericTypeDefinition() == typeof(NullableValue<>))
            {
                underlyingType = t.BaseType.GetGenericArguments()[0];
                return true;
            }
            underlyingType = null;
            return false;
        }
        public static bool IsSystemNullable(Type t, out Type underlyingType)
        {
            underlyingType = Nullable.GetUnderlyingType(t);
            return underlyingType != null;
        }

        /// <summary>
        /// Converts a generic list into an array. Throws an error if the passed object is not a generic list.
        /// </summary>
        public static Array GenericListToArray(object listObj)
        {
            // The element type comes from the first generic argument, so a non-generic IList
            // throws here.
            IList list = (IList)listObj;
            var elementType = listObj.GetType().GetGenericArguments()[0];
            Array arr = Array.CreateInstance(elementType, list.Count);
            list.CopyTo(arr, 0);
            return arr;
        }
        /// <summary>
        /// Converts an array into a generic list. Throws an error if the passed object is not an array.
        /// </summary>
        public static IList ArrayToGenericList(object arrayObj)
        {
            Array array = (Array)arrayObj;
            var elementType = array.GetType().GetElementType();
            // Builds a List<T> of the array's element type, so an int[] becomes a List<int>.
            // SetMemberValue converts the value through this for every member whose type is a
            // generic list.
            IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elementType));
            foreach (var e in array)
                list.Add(e);

            return list;
        }
        /// <summary>
        /// Arrays implement IList but are not generic types, so int[] gives false while
        /// List&lt;int&gt; gives true.
        /// </summary>
        public static bool IsGenericList(Type t) => typeof(IList).IsAssignableFrom(t) && t.IsGenericType;

        /// <param name="deepIteration">
        /// When true, all child members of the target are iterated recursively.
        /// </param>
        private static void IterateSerialization(object target, DataContainer container, bool load, bool checkAttributes, bool deepIteration)
        {
            // Public and non-public instance members are read. With checkAttributes only those
            // carrying PersistentAttribute, including inherited ones, are processed; otherwise
            // every field is, as well as marked properties.
            var members = target.GetType().GetMembers(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            foreach (var member in members.Where((member) => (!checkAttributes && member is FieldInfo) || member.IsDefined(typeof(PersistentAttribute), inherit: true)))
            {
                var attribute = member.GetCustomAttribute<PersistentAttribute>(true);
                string sPrefix = GetMemberPrefix(member);
                // A field named health gives the key "f_health". A property whose attribute sets
                // customKeyName "hp" gives "p_hp".
                string sKey = attribute?.customKeyName ?? member.Name;
                string sFullKey = sPrefix + sKey;

                // Check whether property or field
                if (member is not FieldInfo && member is not PropertyInfo)
                {
                    // This is reached only by marked members that are neither fields nor
                    // properties, because the unmarked part of the filter admits fields only.
                    // Their key carries the "u_" prefix.
                    Debug.LogError($"Members of type {member.GetType()} cannot be serialized. Affected member: '{sFullKey}'");
                    continue;
                }

                // If Property we need to check whether it has read and write access
                if (member is PropertyInfo pInfo && (pInfo.CanRead == false || pInfo.CanWrite == false))
                {
                    Debug.LogError("Properties which are read- or write-only cannot be serialized. Affected member: '" + sFullKey + '\'');
                    continue;
                }

                var memberType = GetMemberType(member);
                // Primitives missing from the supported list, such as uint or char, skip the
                // nested branch and are stored as direct values.
                if (IsTypeSupported(memberType) == false && memberType.IsPrimitive == false)
                {
                    // If not supported we check whether nested fields must be serialized
                    if (memberType.IsClass || memberType.IsValueType)
                    {
                        DataContainer sectionContainer;
                        if (load)
                            sectionContainer = container.GetContainer(sFullKey);
                        else
                        {
                            // On save a section is always added, even for a member that is null.
                            sectionContainer = new DataContainer();
                            container.Add(sFullKey, sectionContainer);
                        }

                        // A null member is replaced by a new instance, which needs a parameterless
                        // constructor. On save, that instance's default values are written; on
                        // load, it is assigned to the member below.
                        object sectionObject = GetMemberValue(member, target) ?? Activator.CreateInstance(memberType);
                        if (deepIteration) IterateSerialization(sectionObject, sectionContainer, load, checkAttributes, deepIteration);
                        // A struct value is a boxed copy, so after the copy is filled it must be
                        // written back. Class instances are filled in place, and a fresh one is
                        // assigned to the member that was null.
                        if (load && (IsStruct(sectionObject.GetType()) || GetMemberValue(member, target) == null)) SetMemberValue(member, target, sectionObject);
                        // The object's own Save or Load runs after its members are walked, on the
                        // same section container.
                        if (sectionObject is ISerializable iSerializable && iSerializable.SerializationEnabled)
                        {
                            if (load) iSerializable.Load(sectionContainer);
                            else iSerializable.Save(sectionContainer);
                        }
                        continue;
                    }
                }

                if (load)
                {
                    // A missing key leaves the member unchanged.
                    if (container.TryGet(sFullKey, out object val))
                        SetMemberValue(member, target, val);
                }
                // A null member, such as an empty nullable, is not written, so loading leaves the
                // member's current value.
                else if (GetMemberValue(member, target) is object value) container.Add(sFullKey, value);
            }
        }

        private static object GetMemberValue(MemberInfo member, object target)
        {
            if (member is FieldInfo field)
                return field.GetValue(target);

            // Anything that is not a field is cast as a property; IterateSerialization rejects
            // other member kinds before calling this.
            var pInfo = (PropertyInfo)member;
            return pInfo.GetValue(target);
        }
        private static void SetMemberValue(MemberInfo member, object target, object value)
        {
            if (member is FieldInfo field)
            {
                // Numbers read back as double are narrowed for float members, and array values are
                // turned back into lists for generic-list members.
                if (value is double d && field.FieldType == typeof(float)) value = (float)d;
                if (IsGenericList(field.FieldType)) value = ArrayToGenericList(value);
                field.SetValue(target, value);
                return;
            }

            var pInfo = (PropertyInfo)member;
            if (value is double d2 && pInfo.PropertyType == typeof(float)) value = (float)d2;
            if (IsGenericList(pInfo.PropertyType)) value = ArrayToGenericList(value);
            pInfo.SetValue(target, value);
        }

        private static Type GetMemberType(MemberInfo member)
        {
            if (member is FieldInfo field)
                return field.FieldType;

            var pInfo = (PropertyInfo)member;
            return pInfo.PropertyType;
        }
        private static string GetMemberPrefix(MemberInfo member)
        {
            if (member is FieldInfo)
                return "f_";
            else if (member is PropertyInfo)
                return "p_";

            // "u_" is returned only for members that are neither fields nor properties, which the
            // walk then rejects.
            return "u_";
        }
        /// <summary>
        /// Vector3 or a custom struct counts; int, float and enums do not.
        /// </summary>
        private static bool IsStruct(Type type) => type.IsValueType && !type.IsPrimitive && !type.IsEnum;
    }
}
