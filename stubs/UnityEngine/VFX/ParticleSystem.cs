// Stand-in for UnityEngine's ParticleSystem: play, pause and emission state and module settings kept; no particles are simulated.
using System;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }
    public enum ParticleSystemSimulationSpace { Local = 0, World = 1, Custom = 2 }
    public enum ParticleSystemCurveMode { Constant = 0, Curve = 1, TwoCurves = 2, TwoConstants = 3 }
    public enum ParticleSystemGradientMode { Color = 0, Gradient = 1, TwoColors = 2, TwoGradients = 3, RandomColor = 4 }

    public sealed class ParticleSystem : Component
    {
        [SerializeField] private float m_Duration = 5f;
        [SerializeField] private bool m_Loop = true;
        [SerializeField] private bool m_PlayOnAwake = true;
        [SerializeField] private MinMaxCurve m_StartDelay = 0f;
        [SerializeField] private MinMaxCurve m_StartLifetime = 5f;
        [SerializeField] private MinMaxCurve m_StartSpeed = 5f;
        [SerializeField] private MinMaxCurve m_StartSize = 1f;
        [SerializeField] private MinMaxCurve m_StartRotation = 0f;
        [SerializeField] private MinMaxGradient m_StartColor = new MinMaxGradient(Color.white);
        [SerializeField] private MinMaxCurve m_GravityModifier = 0f;
        [SerializeField] private float m_SimulationSpeed = 1f;
        [SerializeField] private ParticleSystemSimulationSpace m_SimulationSpace = ParticleSystemSimulationSpace.Local;
        [SerializeField] private int m_MaxParticles = 1000;
        [SerializeField] private bool m_EmissionEnabled = true;
        [SerializeField] private MinMaxCurve m_RateOverTime = 10f;
        [SerializeField] private MinMaxCurve m_RateOverDistance = 0f;
        [NonSerialized] private bool m_AwakeDone, m_Playing, m_Emitting, m_Paused;

        // The engine starts a play-on-awake system when its object becomes active; here that happens at the first look at its state.
        private void Awaken()
        {
            if (m_AwakeDone) return;
            m_AwakeDone = true;
            if (m_PlayOnAwake && gameObject.activeInHierarchy) m_Playing = m_Emitting = true;
        }

        public bool isPlaying { get { Awaken(); return m_Playing; } }
        public bool isEmitting { get { Awaken(); return m_Emitting; } }
        public bool isPaused { get { Awaken(); return m_Paused; } }
        public bool isStopped { get { Awaken(); return !m_Playing && !m_Paused; } }
        /// <summary>
        /// Fixed at 0 here; Unity reports the particles currently alive.
        /// </summary>
        public int particleCount => 0;
        public float time { get; set; }
        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);

        private void ForEach(bool withChildren, Action<ParticleSystem> action)
        {
            if (!withChildren) { action(this); return; }
            foreach (var ps in GetComponentsInChildren<ParticleSystem>()) action(ps);
        }

        public void Play(bool withChildren = true) => ForEach(withChildren, ps => { ps.Awaken(); ps.m_Playing = ps.m_Emitting = true; ps.m_Paused = false; });
        public void Pause(bool withChildren = true) => ForEach(withChildren, ps => { ps.Awaken(); if (ps.m_Playing) { ps.m_Playing = false; ps.m_Paused = true; } });
        // No live particles are simulated, so a system stops as soon as it stops emitting.
        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
            => ForEach(withChildren, ps => { ps.Awaken(); ps.m_Playing = ps.m_Emitting = ps.m_Paused = false; ps.time = 0; });
        public void Clear(bool withChildren = true) { }
        /// <summary>
        /// Does nothing here, unlike Unity, which spawns count particles at once, even on a stopped
        /// system.
        /// </summary>
        public void Emit(int count) { }
        /// <summary>
        /// fixedTimeStep is ignored; Unity splits t into fixed steps when it is set. As in Unity,
        /// the system is left paused.
        /// </summary>
        public void Simulate(float t, bool withChildren = true, bool restart = true, bool fixedTimeStep = true) => ForEach(withChildren, ps => { ps.Awaken(); ps.m_Paused = true; ps.m_Playing = false; ps.time = restart ? t : ps.time + t; });
        /// <summary>
        /// withChildren is ignored and only this system's play state counts; Unity also checks
        /// children and stays alive while particles remain after Stop.
        /// </summary>
        public bool IsAlive(bool withChildren = true) => isPlaying;

        public struct MainModule
        {
            private readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }

            public float duration { get => ps.m_Duration; set => ps.m_Duration = value; }
            public bool loop { get => ps.m_Loop; set => ps.m_Loop = value; }
            public bool playOnAwake { get => ps.m_PlayOnAwake; set => ps.m_PlayOnAwake = value; }
            public MinMaxCurve startDelay { get => ps.m_StartDelay; set => ps.m_StartDelay = value; }
            public MinMaxCurve startLifetime { get => ps.m_StartLifetime; set => ps.m_StartLifetime = value; }
            public MinMaxCurve startSpeed { get => ps.m_StartSpeed; set => ps.m_StartSpeed = value; }
            public MinMaxCurve startSize { get => ps.m_StartSize; set => ps.m_StartSize = value; }
            public MinMaxCurve startRotation { get => ps.m_StartRotation; set => ps.m_StartRotation = value; }
            public MinMaxGradient startColor { get => ps.m_StartColor; set => ps.m_StartColor = value; }
            public MinMaxCurve gravityModifier { get => ps.m_GravityModifier; set => ps.m_GravityModifier = value; }
            public float simulationSpeed { get => ps.m_SimulationSpeed; set => ps.m_SimulationSpeed = value; }
            public ParticleSystemSimulationSpace simulationSpace { get => ps.m_SimulationSpace; set => ps.m_SimulationSpace = value; }
            public int maxParticles { get => ps.m_MaxParticles; set => ps.m_MaxParticles = value; }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem ps;
            internal EmissionModule(ParticleSystem ps) { this.ps = ps; }

            public bool enabled { get => ps.m_EmissionEnabled; set => ps.m_EmissionEnabled = value; }
            public MinMaxCurve rateOverTime { get => ps.m_RateOverTime; set => ps.m_RateOverTime = value; }
            public MinMaxCurve rateOverDistance { get => ps.m_RateOverDistance; set => ps.m_RateOverDistance = value; }
        }

        [Serializable]
        public struct MinMaxCurve
        {
            [SerializeField] private ParticleSystemCurveMode m_Mode;
            [SerializeField] private float m_ConstantMin, m_ConstantMax, m_CurveMultiplier;
            [SerializeField] private AnimationCurve m_CurveMin, m_CurveMax;

            public MinMaxCurve(float constant) : this() { m_Mode = ParticleSystemCurveMode.Constant; m_ConstantMin = m_ConstantMax = constant; }
            public MinMaxCurve(float min, float max) : this() { m_Mode = ParticleSystemCurveMode.TwoConstants; m_ConstantMin = min; m_ConstantMax = max; }
            public MinMaxCurve(float multiplier, AnimationCurve curve) : this() { m_Mode = ParticleSystemCurveMode.Curve; m_CurveMultiplier = multiplier; m_CurveMax = curve; }

            public ParticleSystemCurveMode mode { get => m_Mode; set => m_Mode = value; }
            public float constant { get => m_ConstantMax; set => m_ConstantMax = value; }
            public float constantMin { get => m_ConstantMin; set => m_ConstantMin = value; }
            public float constantMax { get => m_ConstantMax; set => m_ConstantMax = value; }
            public float curveMultiplier { get => m_CurveMultiplier; set => m_CurveMultiplier = value; }
            public AnimationCurve curve { get => m_CurveMax; set => m_CurveMax = value; }
            public AnimationCurve curveMin { get => m_CurveMin; set => m_CurveMin = value; }
            public AnimationCurve curveMax { get => m_CurveMax; set => m_CurveMax = value; }

            public float Evaluate(float time, float lerpFactor = 0f) => m_Mode switch
            {
                ParticleSystemCurveMode.Constant => m_ConstantMax,
                ParticleSystemCurveMode.TwoConstants => Mathf.Lerp(m_ConstantMin, m_ConstantMax, lerpFactor),
                ParticleSystemCurveMode.Curve => m_CurveMax != null ? m_CurveMax.Evaluate(time) * m_CurveMultiplier : 0f,
                _ => m_CurveMin != null && m_CurveMax != null ? Mathf.Lerp(m_CurveMin.Evaluate(time), m_CurveMax.Evaluate(time), lerpFactor) * m_CurveMultiplier : 0f,
            };

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        [Serializable]
        public struct MinMaxGradient
        {
            [SerializeField] private ParticleSystemGradientMode m_Mode;
            [SerializeField] private Color m_ColorMin, m_ColorMax;

            public MinMaxGradient(Color color) : this() { m_Mode = ParticleSystemGradientMode.Color; m_ColorMin = m_ColorMax = color; }
            public MinMaxGradient(Color min, Color max) : this() { m_Mode = ParticleSystemGradientMode.TwoColors; m_ColorMin = min; m_ColorMax = max; }

            public ParticleSystemGradientMode mode { get => m_Mode; set => m_Mode = value; }
            public Color color { get => m_ColorMax; set => m_ColorMax = value; }
            public Color colorMin { get => m_ColorMin; set => m_ColorMin = value; }
            public Color colorMax { get => m_ColorMax; set => m_ColorMax = value; }

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }
    }
}
