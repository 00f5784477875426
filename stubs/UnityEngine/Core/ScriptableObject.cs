// Stand-in for UnityEngine.ScriptableObject (creation with serializer defaults, Awake/OnEnable).
using System;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        internal bool enabledCalled;

        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            SerializedData.FillDefaults(so);
            Enable(so);
            return so;
        }

        internal static void Enable(ScriptableObject so)
        {
            Lifecycle.RegisterScriptable(so);
            var info = Messages.For(so.GetType());
            Messages.Call(so, info.Awake);
            if (so.destroyed) return;
            so.enabledCalled = true;
            Messages.Call(so, info.OnEnable);
        }
    }
}
