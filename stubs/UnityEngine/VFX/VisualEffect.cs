// Stand-in for UnityEngine.VFX's VisualEffect: exposed parameter values and play state kept; no particles are simulated.
using System.Collections.Generic;

namespace UnityEngine.VFX
{
    public class VisualEffectAsset : Object { }

    public sealed class VFXEventAttribute
    {
        internal readonly Dictionary<int, object> values = new Dictionary<int, object>();

        public void SetFloat(int nameID, float f) => values[nameID] = f;
        public void SetFloat(string name, float f) => values[Shader.PropertyToID(name)] = f;
        public void SetInt(int nameID, int i) => values[nameID] = i;
        public void SetInt(string name, int i) => values[Shader.PropertyToID(name)] = i;
        public void SetBool(int nameID, bool b) => values[nameID] = b;
        public void SetBool(string name, bool b) => values[Shader.PropertyToID(name)] = b;
        public void SetVector3(int nameID, Vector3 v) => values[nameID] = v;
        public void SetVector3(string name, Vector3 v) => values[Shader.PropertyToID(name)] = v;
        public void SetVector4(int nameID, Vector4 v) => values[nameID] = v;
        public void SetVector4(string name, Vector4 v) => values[Shader.PropertyToID(name)] = v;
        public float GetFloat(int nameID) => values.TryGetValue(nameID, out var v) && v is float f ? f : 0f;
        public Vector3 GetVector3(int nameID) => values.TryGetValue(nameID, out var v) && v is Vector3 x ? x : default;
        public bool HasFloat(int nameID) => values.TryGetValue(nameID, out var v) && v is float;
        public bool HasVector3(int nameID) => values.TryGetValue(nameID, out var v) && v is Vector3;
    }

    public class VisualEffect : Behaviour
    {
        private static readonly int s_PlayEvent = Shader.PropertyToID("OnPlay");
        private static readonly int s_StopEvent = Shader.PropertyToID("OnStop");

        [SerializeField] private VisualEffectAsset m_Asset;
        [SerializeField] private string m_InitialEventName = "OnPlay";
        private readonly Dictionary<int, object> m_Values = new Dictionary<int, object>();
        [System.NonSerialized] private bool? m_Playing;

        public VisualEffectAsset visualEffectAsset { get => m_Asset; set => m_Asset = value; }
        public string initialEventName { get => m_InitialEventName; set => m_InitialEventName = value; }
        public float playRate { get; set; } = 1f;
        public bool pause { get; set; }
        public uint startSeed { get; set; }
        public bool resetSeedOnPlay { get; set; } = true;
        public bool culled => false;
        /// <summary>
        /// Always 0 here because no particles exist; Unity returns the number of particles alive in
        /// the effect.
        /// </summary>
        public int aliveParticleCount => 0;

        // Until told otherwise, the effect plays if its initial event is the play event, as the engine does on enable.
        private bool Playing => m_Playing ?? m_InitialEventName == "OnPlay";
        /// <summary>
        /// This answers from the stored play flag alone; Unity reports whether any of the effect's
        /// systems is awake.
        /// </summary>
        public bool HasAnySystemAwake() => Playing;

        public VFXEventAttribute CreateVFXEventAttribute() => new VFXEventAttribute();
        public void Play() => SendEvent(s_PlayEvent);
        public void Play(VFXEventAttribute eventAttribute) => SendEvent(s_PlayEvent, eventAttribute);
        public void Stop() => SendEvent(s_StopEvent);
        public void Stop(VFXEventAttribute eventAttribute) => SendEvent(s_StopEvent, eventAttribute);
        public void Reinit() { m_Playing = null; pause = false; }
        /// <summary>
        /// Does nothing here; Unity advances the simulation by stepCount steps of stepDeltaTime
        /// each.
        /// </summary>
        public void Simulate(float stepDeltaTime, uint stepCount = 1) { }
        public void SendEvent(string eventName) => SendEvent(Shader.PropertyToID(eventName), null);
        public void SendEvent(string eventName, VFXEventAttribute eventAttribute) => SendEvent(Shader.PropertyToID(eventName), eventAttribute);
        public void SendEvent(int eventNameID) => SendEvent(eventNameID, null);

        /// <summary>
        /// Only the OnPlay and OnStop IDs change state here, and the attribute is ignored; Unity
        /// passes any event and its attribute to the effect's graph.
        /// </summary>
        public void SendEvent(int eventNameID, VFXEventAttribute eventAttribute)
        {
            if (eventNameID == s_PlayEvent) m_Playing = true;
            else if (eventNameID == s_StopEvent) m_Playing = false;
        }

        private void Set(int id, object value) => m_Values[id] = value;
        /// <summary>
        /// A property that was never set, or was reset, gives default(T) here; Unity returns the
        /// value the asset's graph gives that exposed property.
        /// </summary>
        private T Get<T>(int id) => m_Values.TryGetValue(id, out var v) && v is T t ? t : default;
        /// <summary>
        /// True here only after a Set of that type and before ResetOverride; Unity reports whether
        /// the asset exposes a property of that name and type.
        /// </summary>
        private bool Has<T>(int id) => m_Values.TryGetValue(id, out var v) && v is T;

        /// <summary>
        /// Drops the stored value, so Get gives default(T) and Has gives false; Unity restores the
        /// value from the asset.
        /// </summary>
        public void ResetOverride(int nameID) => m_Values.Remove(nameID);
        public void ResetOverride(string name) => m_Values.Remove(Shader.PropertyToID(name));

        public void SetFloat(int nameID, float f) => Set(nameID, f);
        public void SetFloat(string name, float f) => Set(Shader.PropertyToID(name), f);
        public float GetFloat(int nameID) => Get<float>(nameID);
        public float GetFloat(string name) => Get<float>(Shader.PropertyToID(name));
        public bool HasFloat(int nameID) => Has<float>(nameID);
        public bool HasFloat(string name) => Has<float>(Shader.PropertyToID(name));
        public void SetInt(int nameID, int i) => Set(nameID, i);
        public void SetInt(string name, int i) => Set(Shader.PropertyToID(name), i);
        public int GetInt(int nameID) => Get<int>(nameID);
        public int GetInt(string name) => Get<int>(Shader.PropertyToID(name));
        public bool HasInt(int nameID) => Has<int>(nameID);
        public bool HasInt(string name) => Has<int>(Shader.PropertyToID(name));
        public void SetUInt(int nameID, uint i) => Set(nameID, i);
        public void SetUInt(string name, uint i) => Set(Shader.PropertyToID(name), i);
        public uint GetUInt(int nameID) => Get<uint>(nameID);
        public uint GetUInt(string name) => Get<uint>(Shader.PropertyToID(name));
        public bool HasUInt(int nameID) => Has<uint>(nameID);
        public bool HasUInt(string name) => Has<uint>(Shader.PropertyToID(name));
        public void SetBool(int nameID, bool b) => Set(nameID, b);
        public void SetBool(string name, bool b) => Set(Shader.PropertyToID(name), b);
        public bool GetBool(int nameID) => Get<bool>(nameID);
        public bool GetBool(string name) => Get<bool>(Shader.PropertyToID(name));
        public bool HasBool(int nameID) => Has<bool>(nameID);
        public bool HasBool(string name) => Has<bool>(Shader.PropertyToID(name));
        public void SetVector2(int nameID, Vector2 v) => Set(nameID, v);
        public void SetVector2(string name, Vector2 v) => Set(Shader.PropertyToID(name), v);
        public Vector2 GetVector2(int nameID) => Get<Vector2>(nameID);
        public Vector2 GetVector2(string name) => Get<Vector2>(Shader.PropertyToID(name));
        public bool HasVector2(int nameID) => Has<Vector2>(nameID);
        public bool HasVector2(string name) => Has<Vector2>(Shader.PropertyToID(name));
        public void SetVector3(int nameID, Vector3 v) => Set(nameID, v);
        public void SetVector3(string name, Vector3 v) => Set(Shader.PropertyToID(name), v);
        public Vector3 GetVector3(int nameID) => Get<Vector3>(nameID);
        public Vector3 GetVector3(string name) => Get<Vector3>(Shader.PropertyToID(name));
        public bool HasVector3(int nameID) => Has<Vector3>(nameID);
        public bool HasVector3(string name) => Has<Vector3>(Shader.PropertyToID(name));
        public void SetVector4(int nameID, Vector4 v) => Set(nameID, v);
        public void SetVector4(string name, Vector4 v) => Set(Shader.PropertyToID(name), v);
        public Vector4 GetVector4(int nameID) => Get<Vector4>(nameID);
        public Vector4 GetVector4(string name) => Get<Vector4>(Shader.PropertyToID(name));
        public bool HasVector4(int nameID) => Has<Vector4>(nameID);
        public bool HasVector4(string name) => Has<Vector4>(Shader.PropertyToID(name));
        public void SetMatrix4x4(int nameID, Matrix4x4 v) => Set(nameID, v);
        public void SetMatrix4x4(string name, Matrix4x4 v) => Set(Shader.PropertyToID(name), v);
        public Matrix4x4 GetMatrix4x4(int nameID) => Get<Matrix4x4>(nameID);
        public bool HasMatrix4x4(int nameID) => Has<Matrix4x4>(nameID);
        public void SetTexture(int nameID, Texture t) => Set(nameID, t);
        public void SetTexture(string name, Texture t) => Set(Shader.PropertyToID(name), t);
        public Texture GetTexture(int nameID) => Get<Texture>(nameID);
        public Texture GetTexture(string name) => Get<Texture>(Shader.PropertyToID(name));
        public bool HasTexture(int nameID) => Has<Texture>(nameID);
        public bool HasTexture(string name) => Has<Texture>(Shader.PropertyToID(name));
        public void SetMesh(int nameID, Mesh m) => Set(nameID, m);
        public void SetMesh(string name, Mesh m) => Set(Shader.PropertyToID(name), m);
        public Mesh GetMesh(int nameID) => Get<Mesh>(nameID);
        public bool HasMesh(int nameID) => Has<Mesh>(nameID);
        public void SetAnimationCurve(int nameID, AnimationCurve c) => Set(nameID, c);
        public void SetAnimationCurve(string name, AnimationCurve c) => Set(Shader.PropertyToID(name), c);
        public AnimationCurve GetAnimationCurve(int nameID) => Get<AnimationCurve>(nameID);
        public bool HasAnimationCurve(int nameID) => Has<AnimationCurve>(nameID);
        public void SetGraphicsBuffer(int nameID, GraphicsBuffer g) => Set(nameID, g);
        public void SetGraphicsBuffer(string name, GraphicsBuffer g) => Set(Shader.PropertyToID(name), g);
        public bool HasGraphicsBuffer(int nameID) => Has<GraphicsBuffer>(nameID);
        public bool HasGraphicsBuffer(string name) => Has<GraphicsBuffer>(Shader.PropertyToID(name));
    }
}
