// Stand-in for UnityEssentials.Collections' ComponentStack (a serialized, polymorphic list of StackComponents).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEssentials.Collections
{
    /// An element of a ComponentStack.
    [Serializable]
    public abstract class StackComponent
    {
        /// Display name; null means the type name is shown.
        public virtual string CustomName => null;
    }

    [Serializable]
    public class ComponentStack<T> where T : StackComponent
    {
        [SerializeField] protected List<T> stack = new();

        public int Count => stack.Count;
        public T this[int index] => stack[index];
    }
}
