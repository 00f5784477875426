// Stand-in for UnityEssentials' UpdateLoop (player-loop events) and the [Update] attribute, driven by the engine stand-in's frame hooks.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.StandIn;

namespace UnityEssentials
{
    /// Marks a static method that is called every frame with UpdateLoop.Update.
    [AttributeUsage(AttributeTargets.Method)]
    public class UpdateAttribute : Attribute { }
}

namespace UnityEssentials.PlayerLoop
{
    public static class UpdateLoop
    {
        /// First thing each frame.
        public static event Action PreUpdate;
        /// After the Update messages.
        public static event Action Update;
        /// After the LateUpdate messages.
        public static event Action LateUpdate;
        /// In the GUI phase, after the OnGUI messages.
        public static event Action OnGUI;

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void Register()
        {
            PreUpdate = null;
            Update = null;
            LateUpdate = null;
            OnGUI = null;
            EngineRuntime.FrameStart += () => Raise(PreUpdate);
            EngineRuntime.AfterUpdate += () => Raise(Update);
            EngineRuntime.AfterLateUpdate += () => Raise(LateUpdate);
            EngineRuntime.EndGUI += () => Raise(OnGUI);
        }

        /// Subscribes every static method marked [Update] in the loaded assemblies.
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void RegisterUpdateMethods()
        {
            foreach (var method in ReflectionUtility.GetMethodsWithAttribute<UpdateAttribute>(true, true, true))
                Update += (Action)Delegate.CreateDelegate(typeof(Action), method);
        }

        /// Calls each handler on its own, so a throwing handler is logged and the others still run.
        private static void Raise(Action handlers)
        {
            if (handlers == null) return;
            foreach (Action handler in handlers.GetInvocationList())
            {
                try { handler(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }
}
