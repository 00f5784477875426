/*
 * Marks a method as a dev-menu command, giving its menu path and a sort priority that defaults to
 * 100.
 */
using System;

namespace MiraRo
{
    [AttributeUsage(AttributeTargets.Method)]
    public class DevCommandAttribute : Attribute
    {
        public readonly string name;
        public readonly int priority;
        public DevCommandAttribute(string name, int priority = 100)
        {
            this.name = name;
            this.priority = priority;
        }
    }
}
