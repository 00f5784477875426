// Stand-in for UnityEssentials' ObjectReference<T> (a serialized Object reference seen through interface T).
using System;
using UnityEngine;

namespace UnityEssentials
{
    [Serializable]
    public struct ObjectReference<T> where T : class
    {
        public UnityEngine.Object target;

        public ObjectReference(UnityEngine.Object target)
        {
            this.target = target;
        }

        /// The referenced object as T; null when unset, destroyed or not a T.
        public T Value => target != null ? target as T : null;

        public static implicit operator bool(ObjectReference<T> reference) => reference.Value != null;
    }
}
