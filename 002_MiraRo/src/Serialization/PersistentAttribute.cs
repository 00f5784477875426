/*
 * Attribute carrying an optional custom key name, which stays null when no name is given.
 */
using System;

namespace MiraRo.Serialization
{
    public class PersistentAttribute : Attribute
    {
        public readonly string customKeyName;
        public PersistentAttribute(string customKeyName = null)
        {
            this.customKeyName = customKeyName;
        }
    }
}
