// Stand-in for UnityEngine's Animator: keeps parameters, layer weights, the state it was told to play and IK values; draws nothing.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine.StandIn;

namespace UnityEngine
{
    /// <summary>
    /// Records what animation code asks of an Animator without playing any clip. Parameters come
    /// from the controller's declarations, following override controllers to their base, and take
    /// their declared defaults on first read. Each layer holds the hash of the state it was told to
    /// play and a time that Update advances. IK and look-at values are only kept so they can be
    /// read back. A static hook runs Update after each frame's Update on every active and enabled
    /// animator that has a controller.
    /// </summary>
    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

    public enum AvatarIKGoal { LeftFoot, RightFoot, LeftHand, RightHand }

    public enum AvatarIKHint { LeftKnee, RightKnee, LeftElbow, RightElbow }

    public enum HumanBodyBones
    {
        Hips, LeftUpperLeg, RightUpperLeg, LeftLowerLeg, RightLowerLeg, LeftFoot, RightFoot, Spine, Chest, Neck, Head,
        LeftShoulder, RightShoulder, LeftUpperArm, RightUpperArm, LeftLowerArm, RightLowerArm, LeftHand, RightHand,
        LeftToes, RightToes, LeftEye, RightEye, Jaw, UpperChest = 54
    }

    public class AnimatorControllerParameter
    {
        public string name;
        public AnimatorControllerParameterType type;
        public float defaultFloat;
        public int defaultInt;
        public bool defaultBool;
        public int nameHash => Animator.StringToHash(name);
    }

    public struct AnimatorStateInfo
    {
        public int shortNameHash { get; internal set; }
        public int fullPathHash { get; internal set; }
        public float normalizedTime { get; internal set; }
        public float length { get; internal set; }
        public bool IsName(string name)
        {
            int h = Animator.StringToHash(name);
            return h == fullPathHash || h == shortNameHash;
        }
    }

    public class Animator : Behaviour
    {
        private sealed class Param { public AnimatorControllerParameterType type; public float f; public int i; public bool b; }
        private sealed class Layer { public bool weightSet; public float weight; public int shortHash, fullHash; public float time; public bool stateSet; }

        private static readonly Dictionary<int, string> hashNames = new Dictionary<int, string>();
        private static uint[] crcTable;

        [SerializeField] private RuntimeAnimatorController m_Controller;
        private readonly Dictionary<string, Param> values = new Dictionary<string, Param>();
        private readonly List<string> extraNames = new List<string>();
        private readonly List<Layer> layerStates = new List<Layer>();

        private readonly Vector3[] ikPos = new Vector3[4];
        private readonly Quaternion[] ikRot = { Quaternion.identity, Quaternion.identity, Quaternion.identity, Quaternion.identity };
        private readonly bool[] ikPosSet = new bool[4], ikRotSet = new bool[4];
        private readonly float[] ikPosWeight = new float[4], ikRotWeight = new float[4];
        private readonly Vector3[] hintPos = new Vector3[4];
        private readonly float[] hintWeight = new float[4];
        private Vector3 lookAtPosition;
        private readonly float[] lookAtWeights = new float[5];

        public float speed = 1f;

        public RuntimeAnimatorController runtimeAnimatorController { get => m_Controller; set => m_Controller = value; }

        // The declared data: an override controller plays its base controller's layers and parameters.
        private AnimatorController Source
        {
            get
            {
                var c = m_Controller;
                while (c is AnimatorOverrideController o) c = o.runtimeAnimatorController;
                return c as AnimatorController;
            }
        }

        public static int StringToHash(string name)
        {
            if (crcTable == null)
            {
                var t = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    t[n] = c;
                }
                crcTable = t;
            }
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in Encoding.UTF8.GetBytes(name ?? ""))
                crc = crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            int hash = (int)(crc ^ 0xFFFFFFFFu);
            if (name != null) hashNames[hash] = name;
            return hash;
        }

        // ---- parameters ----

        public AnimatorControllerParameter[] parameters
        {
            get
            {
                var list = new List<AnimatorControllerParameter>();
                var src = Source;
                if (src != null)
                    foreach (var p in src.parameters)
                        list.Add(new AnimatorControllerParameter { name = p.name, type = p.type, defaultFloat = p.defaultFloat, defaultInt = p.defaultInt, defaultBool = p.defaultBool });
                foreach (var n in extraNames)
                    if (Declared(n) == null) list.Add(new AnimatorControllerParameter { name = n, type = values[n].type });
                return list.ToArray();
            }
        }

        public int parameterCount => parameters.Length;

        private AnimatorControllerParameter Declared(string name)
        {
            var src = Source;
            if (src != null)
                foreach (var p in src.parameters)
                    if (p.name == name) return p;
            return null;
        }

        private Param Find(string name)
        {
            if (values.TryGetValue(name, out var v)) return v;
            var d = Declared(name);
            if (d == null) return null;
            v = new Param { type = d.type, f = d.defaultFloat, i = d.defaultInt, b = d.defaultBool };
            values[name] = v;
            return v;
        }

        // A parameter the controller does not declare is created on first Set, as a forgiving stand-in.
        private Param ForSet(string name, AnimatorControllerParameterType type)
        {
            var v = Find(name);
            if (v == null)
            {
                // Unity instead logs that the parameter does not exist and keeps nothing. Here the
                // name is added, and parameters lists it from then on.
                v = new Param { type = type };
                values[name] = v;
                extraNames.Add(name);
                return v;
            }
            bool ok = v.type == type || (type == AnimatorControllerParameterType.Bool && v.type == AnimatorControllerParameterType.Trigger);
            if (!ok)
            {
                Debug.LogWarning($"Animator parameter '{name}' is a {v.type}, not a {type}.");
                return null;
            }
            return v;
        }

        public float GetFloat(string name) { var v = Find(name); return v != null && v.type == AnimatorControllerParameterType.Float ? v.f : 0f; }
        public bool GetBool(string name) { var v = Find(name); return v != null && (v.type == AnimatorControllerParameterType.Bool || v.type == AnimatorControllerParameterType.Trigger) && v.b; }
        public int GetInteger(string name) { var v = Find(name); return v != null && v.type == AnimatorControllerParameterType.Int ? v.i : 0; }

        public void SetFloat(string name, float value) { var v = ForSet(name, AnimatorControllerParameterType.Float); if (v != null) v.f = value; }
        public void SetBool(string name, bool value) { var v = ForSet(name, AnimatorControllerParameterType.Bool); if (v != null) v.b = value; }
        public void SetInteger(string name, int value) { var v = ForSet(name, AnimatorControllerParameterType.Int); if (v != null) v.i = value; }
        public void SetTrigger(string name) { var v = ForSet(name, AnimatorControllerParameterType.Trigger); if (v != null) v.b = true; }
        public void ResetTrigger(string name) { var v = ForSet(name, AnimatorControllerParameterType.Trigger); if (v != null) v.b = false; }

        // ---- layers and states ----

        public int layerCount => Source?.layers.Count ?? 0;

        public int GetLayerIndex(string layerName)
        {
            var src = Source;
            if (src != null)
                for (int i = 0; i < src.layers.Count; i++)
                    if (src.layers[i].name == layerName) return i;
            return -1;
        }

        public string GetLayerName(int layerIndex) => layerIndex >= 0 && layerIndex < layerCount ? Source.layers[layerIndex].name : null;

        private Layer LayerAt(int index)
        {
            if (index < 0 || index >= layerCount)
            {
                Debug.LogError($"Invalid Layer Index '{index}'");
                return null;
            }
            while (layerStates.Count <= index) layerStates.Add(new Layer());
            var l = layerStates[index];
            if (!l.stateSet)
            {
                var def = Source.layers[index].defaultState;
                if (!string.IsNullOrEmpty(def)) SetState(l, index, def);
                l.stateSet = true;
            }
            return l;
        }

        public float GetLayerWeight(int layerIndex)
        {
            var l = LayerAt(layerIndex);
            if (l == null) return 0f;
            return l.weightSet ? l.weight : (layerIndex == 0 ? 1f : Source.layers[layerIndex].defaultWeight);
        }

        public void SetLayerWeight(int layerIndex, float weight)
        {
            var l = LayerAt(layerIndex);
            if (l == null) return;
            l.weight = weight;
            l.weightSet = true;
        }

        private void SetState(Layer l, int layerIndex, string stateName)
        {
            string layerName = Source.layers[layerIndex].name;
            if (stateName.StartsWith(layerName + ".")) stateName = stateName.Substring(layerName.Length + 1);
            l.shortHash = StringToHash(stateName);
            l.fullHash = StringToHash(layerName + "." + stateName);
        }

        /// <summary>
        /// Any state name is taken, even one no layer declares. Unity warns that the state could
        /// not be found and leaves the current state playing.
        /// </summary>
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            var l = LayerAt(layer < 0 ? 0 : layer);
            if (l == null) return;
            int before = l.shortHash;
            SetState(l, layer < 0 ? 0 : layer, stateName);
            StartAt(l, before, normalizedTime);
        }

        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            if (hashNames.TryGetValue(stateNameHash, out var name)) { Play(name, layer, normalizedTime); return; }
            var l = LayerAt(layer < 0 ? 0 : layer);
            if (l == null) return;
            int before = l.shortHash;
            l.shortHash = l.fullHash = stateNameHash;
            StartAt(l, before, normalizedTime);
        }

        private static void StartAt(Layer l, int previousHash, float normalizedTime)
        {
            if (float.IsNegativeInfinity(normalizedTime)) { if (previousHash != l.shortHash) l.time = 0f; }
            else l.time = normalizedTime;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            var l = LayerAt(layerIndex);
            if (l == null) return default;
            // length is always 1 here, so normalizedTime counts seconds. Unity reports the length
            // of the playing clip.
            return new AnimatorStateInfo { shortNameHash = l.shortHash, fullPathHash = l.fullHash, normalizedTime = l.time, length = 1f };
        }

        // No transitions are evaluated, so there is never a next state.
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) => default;

        // ---- bones ----

        // A bone is the descendant named like the HumanBodyBones value ("Head", or "prefix:Head").
        public Transform GetBoneTransform(HumanBodyBones humanBoneId) => FindBone(transform, humanBoneId.ToString());

        private static Transform FindBone(Transform parent, string bone)
        {
            for (int i = 0; i < parent.childCount; i++)
            {
                var c = parent.GetChild(i);
                // Unity finds human bones through the humanoid avatar's mapping, not by transform
                // names.
                if (c.name == bone || c.name.EndsWith(":" + bone)) return c;
                var found = FindBone(c, bone);
                if (found != null) return found;
            }
            return null;
        }

        public void SetBoneLocalRotation(HumanBodyBones humanBoneId, Quaternion rotation)
        {
            var bone = GetBoneTransform(humanBoneId);
            // The rotation is written to the transform at once. In Unity it is applied to a
            // humanoid's pose during the IK pass.
            if (bone != null) bone.localRotation = rotation;
        }

        // ---- IK ----

        private Transform GoalBone(AvatarIKGoal goal) => GetBoneTransform(goal switch
        {
            AvatarIKGoal.LeftFoot => HumanBodyBones.LeftFoot,
            AvatarIKGoal.RightFoot => HumanBodyBones.RightFoot,
            AvatarIKGoal.LeftHand => HumanBodyBones.LeftHand,
            _ => HumanBodyBones.RightHand
        });

        /// <summary>
        /// Unity expects IK goals to be set inside OnAnimatorIK and applies them to the pose. Here
        /// these arrays are only kept for the getters.
        /// </summary>
        public void SetIKPosition(AvatarIKGoal goal, Vector3 goalPosition) { ikPos[(int)goal] = goalPosition; ikPosSet[(int)goal] = true; }
        public void SetIKRotation(AvatarIKGoal goal, Quaternion goalRotation) { ikRot[(int)goal] = goalRotation; ikRotSet[(int)goal] = true; }
        public void SetIKPositionWeight(AvatarIKGoal goal, float value) => ikPosWeight[(int)goal] = value;
        public void SetIKRotationWeight(AvatarIKGoal goal, float value) => ikRotWeight[(int)goal] = value;
        public void SetIKHintPosition(AvatarIKHint hint, Vector3 hintPosition) => hintPos[(int)hint] = hintPosition;
        public void SetIKHintPositionWeight(AvatarIKHint hint, float value) => hintWeight[(int)hint] = value;

        // Until set in this frame's IK pass, a goal sits where its bone is (the animated pose).
        public Vector3 GetIKPosition(AvatarIKGoal goal)
        {
            if (ikPosSet[(int)goal]) return ikPos[(int)goal];
            var b = GoalBone(goal);
            return b != null ? b.position : Vector3.zero;
        }

        public Quaternion GetIKRotation(AvatarIKGoal goal)
        {
            if (ikRotSet[(int)goal]) return ikRot[(int)goal];
            var b = GoalBone(goal);
            return b != null ? b.rotation : Quaternion.identity;
        }

        public float GetIKPositionWeight(AvatarIKGoal goal) => ikPosWeight[(int)goal];
        public float GetIKRotationWeight(AvatarIKGoal goal) => ikRotWeight[(int)goal];
        public Vector3 GetIKHintPosition(AvatarIKHint hint) => hintPos[(int)hint];
        public float GetIKHintPositionWeight(AvatarIKHint hint) => hintWeight[(int)hint];

        /// <summary>
        /// The look-at values are stored but never read, so nothing turns. Unity rotates the body,
        /// head and eyes toward the point.
        /// </summary>
        public void SetLookAtPosition(Vector3 lookAtPosition) => this.lookAtPosition = lookAtPosition;

        public void SetLookAtWeight(float weight, float bodyWeight = 0f, float headWeight = 1f, float eyesWeight = 0f, float clampWeight = 0.5f)
        {
            lookAtWeights[0] = weight; lookAtWeights[1] = bodyWeight; lookAtWeights[2] = headWeight; lookAtWeights[3] = eyesWeight; lookAtWeights[4] = clampWeight;
        }

        // ---- evaluation ----

        // Advances the played states by deltaTime (state length 1 s) and runs the IK pass of each layer.
        public void Update(float deltaTime)
        {
            int count = layerCount;
            for (int i = 0; i < count; i++)
                LayerAt(i).time += deltaTime * speed;
            for (int g = 0; g < 4; g++) ikPosSet[g] = ikRotSet[g] = false;
            for (int i = 0; i < count; i++)
                gameObject.SendMessage("OnAnimatorIK", i, SendMessageOptions.DontRequireReceiver);
        }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void InitStandIn()
        {
            EngineRuntime.AfterUpdate += () =>
            {
                foreach (var a in FindObjectsByType<Animator>(FindObjectsSortMode.None))
                    if (a && a.isActiveAndEnabled && a.m_Controller != null)
                        a.Update(Time.deltaTime);
            };
        }
    }
}
