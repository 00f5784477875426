// Stand-in for UnityEssentials' small serializable helper types and marker interfaces.
using System;
using UnityEngine;

namespace UnityEssentials
{
    /// Empty serializable placeholder (carries inspector-only attributes such as [Button]).
    [Serializable] public class Null { }

    /// Inspector view of a component's properties; holds nothing at run time.
    [Serializable] public class PropertyView { }

    [Serializable]
    public class BoolValue
    {
        public bool value;
    }

    /// Marks a serializable type whose fields are drawn inline.
    public interface IDrawInlined { }

    public interface IDataContainer { }

    /// Inspector helpers for exposed properties; nothing is used at run time.
    public static class ExposeProperties { }

    [Flags]
    public enum BoundsPropertyFlags
    {
        None = 0,
        Center = 1,
        Size = 2
    }

    /// A component whose bounds an editor handle can edit.
    public interface IBoundsComponent
    {
        BoundsPropertyFlags BoundsProperties { get; }
        void SetBounds(Bounds bounds, int index, bool moveTransform);
        void GetBoxParameters(out Vector3 center, out Vector3 angles, out Vector3 size);
    }

    /// A settings group that can be switched on or off; on by default.
    [Serializable]
    public class ToggleableFeature
    {
        [SerializeField] protected bool enabled = true;

        public bool Enabled
        {
            get => enabled;
            set => enabled = value;
        }

        public virtual string CustomName => null;
    }
}
