// Stand-in for UnityEngine's animator controller assets and clips (RuntimeAnimatorController, AnimatorOverrideController, AnimationClip, AnimationEvent), plus the host-filled controller data.
using System.Collections.Generic;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
    }

    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        private readonly Dictionary<string, AnimationClip> overrides = new Dictionary<string, AnimationClip>();

        public AnimatorOverrideController() { }
        public AnimatorOverrideController(RuntimeAnimatorController controller) { runtimeAnimatorController = controller; }

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        // Keyed by the original clip (or state) name; a null clip removes that override.
        public AnimationClip this[string name]
        {
            get => overrides.TryGetValue(name, out var c) ? c : null;
            set { if (value == null) overrides.Remove(name); else overrides[name] = value; }
        }
    }

    public class AnimationClip : Object
    {
    }

    public class AnimationEvent
    {
    }
}

namespace UnityEngine.StandIn
{
    // What an animator controller asset declares: its parameters and its layers. The host fills it and
    // assigns it to Animator.runtimeAnimatorController.
    public class AnimatorController : RuntimeAnimatorController
    {
        public List<AnimatorControllerParameter> parameters = new List<AnimatorControllerParameter>();
        public List<AnimatorControllerLayer> layers = new List<AnimatorControllerLayer>();

        public AnimatorControllerParameter AddParameter(string name, AnimatorControllerParameterType type)
        {
            var p = new AnimatorControllerParameter { name = name, type = type };
            parameters.Add(p);
            return p;
        }

        public AnimatorControllerLayer AddLayer(string name, float defaultWeight = 0f, string defaultState = null)
        {
            var l = new AnimatorControllerLayer { name = name, defaultWeight = defaultWeight, defaultState = defaultState };
            layers.Add(l);
            return l;
        }
    }

    public class AnimatorControllerLayer
    {
        public string name;
        public float defaultWeight;
        public string defaultState;
    }
}
