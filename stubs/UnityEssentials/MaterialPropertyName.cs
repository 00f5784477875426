// Stand-in for UnityEssentials' MaterialPropertyName (a serialized shader property name).
using System;

namespace UnityEssentials
{
    [Serializable]
    public struct MaterialPropertyName
    {
        public string name;

        public MaterialPropertyName(string name)
        {
            this.name = name;
        }

        public static implicit operator MaterialPropertyName(string name) => new MaterialPropertyName(name);
        public static implicit operator string(MaterialPropertyName property) => property.name;
    }
}
