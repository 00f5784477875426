/*
 * Tracks player health driven by temperature. Each update samples the world temperature at the
 * player and adds insulation; below zero this drains health, above zero it slowly restores it, and
 * at zero health the player dies. The same values drive post-process volume weights, a low-health
 * movement and camera modifier, head-camera noise and a breath particle effect. OnInit must run
 * before OnUpdate, since it creates the modifier the update writes to. Death raises the static
 * Died event and shows the death screen three seconds later.
 */
using FMODUnity;
using MiraRo.Players;
using MiraRo.Serialization;
using System;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Serialization;
using UnityEssentials;
using UnityEngine.VFX;

namespace MiraRo
{
    [AddComponentMenu("Player/Player Stats")]
    public class PlayerStatsModule : PlayerModule, ISerializable
    {
        [SerializeField, Persistent]
        private bool isAlive = true;
        [Header("Temperature")]
        [SerializeField, Persistent]
        private float health = 100;
        [SerializeField]
        private float maxHealth = 100;
        [SerializeField, Persistent, Suffix("°C")]
        private float insulation = 20;
        [SerializeField, Suffix("H/°C"), FormerlySerializedAs("healthDecreaseRate")]
        private float freezeHealthDecreaseRate = .15f;
        [SerializeField, Suffix("°C")]
        private float startBreathEffect = 0;
        [SerializeField, Suffix("H/°C"), FormerlySerializedAs("healthIncreaseRate")]
        private float temperatureHealthIncreaseRate = 0.01f;
        [SerializeField, Suffix("H/°C")]
        private float temperatureHealthIncreaseRateLimit = 0.02f;
        [SerializeField]
        private float foodHealthRestoreAmount = 30f;

        [SerializeField]
        private AnimationCurve breathOpacityCurve = AnimationCurve.Linear(0, 0.1f, 1, 1);
        [SerializeField, CurveUsage(0, 0, 1, 1, CurveColor.Blue)]
        private AnimationCurve freezeEffectResponse = AnimationCurve.Linear(0, 0, 1, 1);
        [SerializeField]
        private float maxFreezeEffectTemperatureDelta = 50;
        [SerializeField]
        private float freezeEffectLerpSpeed = 1;

        [SerializeField, CurveUsage(0, 0, 1, 1, CurveColor.Red)]
        private AnimationCurve lowHealthEffectResponse = AnimationCurve.Linear(0, 0, 1, 1);
        [SerializeField]
        private float lowHealthEffectLerpSpeed = 1;

        [SerializeField, CurveUsage(0, 0, 1, 1, CurveColor.Magenta)]
        private AnimationCurve unconsciousEffectResponse = AnimationCurve.Linear(0, 0, 1, 1);

        [Header("Low Health Modifiers")]
        [SerializeField, CurveUsage(0, 0, 1, 1, CurveColor.Red)]
        private AnimationCurve effectWeight = AnimationCurve.Linear(0, 0, 1, 1);
        [SerializeField]
        private float movementAccelerationMultiplier = 0.5f, movementSpeedMultiplier = 0.5f;
        [SerializeField]
        private float cameraSmoothingRate = 0.7f;
        [SerializeField, CurveUsage(0, 0, 1, 1, CurveColor.Magenta)]
        private AnimationCurve cameraNoiseModifier = AnimationCurve.EaseInOut(0, .1f, 1, 1);

        [Header("Misc")]
        [SerializeField, Range(0, 1)]
        private float sleepLevel = 0f;

        private PlayerModifier lowHealthModifier;

        private int BREATH_PARTICLE_AMOUNT_ID = Shader.PropertyToID("ParticleAmount");
        private int BREATH_OPACITY_ID = Shader.PropertyToID("Opacity");
        private int BREATH_INHERIT_VELOCITY_ID = Shader.PropertyToID("InheritVelocity");
        private int BREATH_POS_DELTA_ID = Shader.PropertyToID("PositionDelta");

        [SerializeField]
        private VisualEffect breathEffect;

        public float EnvironmentTemperature { get; private set; }
        public float PlayerTemperature { get; private set; }
        public float TemperatureDelta { get; private set; }
        public float Health => health;
        /// <summary>
        /// E.g. 25 of 100 gives 0.25; the effects below use 1 minus this as the damage level.
        /// </summary>
        public float NormalizedHealth => health / maxHealth;
        public bool Invincible { get; set; }
        public bool IsAlive => isAlive;

        /// <summary>
        /// How far the insulated temperature is below zero; 0 at or above zero.
        /// </summary>
        public float Coldness => Mathf.Max(-PlayerTemperature, 0);

        #region Events

        public enum DeathCause { Freezing, NoFuel }
        public static event Action<PlayerStatsModule, DeathCause> Died;

        #endregion

        #region PlayerModule

        public override void OnInit()
        {
            base.OnInit();

            player.aliveStateProvider = GetAliveState;
            // Starts at weight 0, so it has no effect until OnUpdate sets the weight from health.
            lowHealthModifier = new PlayerModifier("LowHealth") { weight = 0 };
            player.AddModifier(lowHealthModifier);
        }

        void OnDestroy()
        {
            // Resets the global FMOD Studio parameter IsCold to 0 when this module is destroyed.
            RuntimeManager.StudioSystem.setParameterByName("IsCold", 0);
        }

        public override void OnUpdate()
        {
            // Health and temperatures stop changing when dead or in noclip; the effect updates
            // below still run on the last values.
            if (isAlive && !player.NoClip)
            {
                EnvironmentTemperature = World.GetTemperatureAt(player.CenterPoint);
                PlayerTemperature = EnvironmentTemperature + insulation;

                // Below zero the loss scales with the cold: -10 °C times 0.15 gives -1.5 health
                // per second. Above zero, 10 × 0.01 = 0.1 is clamped to the 0.02 limit, so healing
                // is at most 0.02 per second.
                TemperatureDelta = PlayerTemperature < 0 ? PlayerTemperature * freezeHealthDecreaseRate : Mathf.Clamp(PlayerTemperature * temperatureHealthIncreaseRate, 0, temperatureHealthIncreaseRateLimit);
                health += TemperatureDelta * Time.deltaTime;

                health = Mathf.Clamp(health, 0, maxHealth);

                // Invincible still lets health reach 0 but prevents death; Kill clears isAlive, so
                // it runs only once.
                if (health <= 0 && !Invincible)
                    Kill();
            }

            if (VolumeSingleton.TryGet(VolumeSingleton.Type.FreezeEffect, out var freezeEffectVolume))
            {
                // 0 at or above zero degrees, 1 at -maxFreezeEffectTemperatureDelta or colder;
                // e.g. -25 with the default 50 gives 0.5.
                var t = Mathf.Clamp01(-PlayerTemperature / maxFreezeEffectTemperatureDelta);
                // Lerping by deltaTime × speed eases the weight toward the curve value instead of
                // snapping to it.
                freezeEffectVolume.weight = Mathf.Lerp(freezeEffectVolume.weight, freezeEffectResponse.Evaluate(t), Time.deltaTime * freezeEffectLerpSpeed);
            }

            if (VolumeSingleton.TryGet(VolumeSingleton.Type.LowHealthEffect, out var lowHealthEffectVolume))
                lowHealthEffectVolume.weight = Mathf.Lerp(lowHealthEffectVolume.weight, lowHealthEffectResponse.Evaluate(1 - NormalizedHealth), Time.deltaTime * lowHealthEffectLerpSpeed);

            if (VolumeSingleton.TryGet(VolumeSingleton.Type.SleepEffect, out var sleepEffectVolume))
            {
                // sleepLevel acts as a floor, so the unconscious effect shows at least that much
                // even at full health.
                var unconsciousEffectWeight = Mathf.Max(sleepLevel, unconsciousEffectResponse.Evaluate(1 - NormalizedHealth));
                sleepEffectVolume.weight = unconsciousEffectWeight;
            }

            // Modifier strength grows with damage; the multipliers are written again every update.
            lowHealthModifier.weight = effectWeight.Evaluate(1 - NormalizedHealth);
            lowHealthModifier.movementSpeedMult.Value = movementSpeedMultiplier;
            lowHealthModifier.lookSmoothing.Value = cameraSmoothingRate;
            lowHealthModifier.accelerationRateMult.Value = movementAccelerationMultiplier;
            lowHealthModifier.decelerationRateMult.Value = movementAccelerationMultiplier;
        }

        void LateUpdate ()
        {
            if (breathEffect)
            {
                var vehicle = Vehicle.Instance;

                var posDelta = Vector3.zero;
                // Inside the vehicle interior, the interior's world position delta goes to the
                // effect; everywhere else it stays zero.
                if (vehicle && vehicle.Interior.IsInside(player.Camera.transform.position))
                    posDelta = vehicle.Interior.WorldPositionDelta;

                // Particles spawn only while the environment is colder than startBreathEffect.
                breathEffect.SetFloat(BREATH_PARTICLE_AMOUNT_ID, EnvironmentTemperature < startBreathEffect ? 1 : 0 );
                // Opacity input goes from 0 at startBreathEffect to 1 at startBreathEffect minus
                // insulation; with defaults 0 and 20, -10 °C gives 0.5 before the curve.
                breathEffect.SetFloat(BREATH_OPACITY_ID, breathOpacityCurve.Evaluate(Mathf.InverseLerp(startBreathEffect, startBreathEffect - insulation, EnvironmentTemperature)));
                breathEffect.SetVector3(BREATH_POS_DELTA_ID, posDelta);
            }
        }

        public override void OnPreMove(PlayerPreMoveEventArgs args)
        {
            if (player.NoClip)
                return;

            // Camera noise follows the larger of damage and sleep level.
            var noiseIntensity = cameraNoiseModifier.Evaluate(Mathf.Max(1 - NormalizedHealth, sleepLevel));
            var animatorModule = player.GetModule<PlayerHeadAnimatorModule>();
            // Eases the head animator's noise toward the target, scaled by the move step's delta
            // time.
            animatorModule.NoiseIntensity = Mathf.Lerp(animatorModule.NoiseIntensity, noiseIntensity, args.DeltaTime * 1f);
        }

        #endregion

        public void Eat(float restoreMultiplier)
        {
            // E.g. a multiplier of 0.5 with the default 30 restores 15 health.
            Heal(foodHealthRestoreAmount * restoreMultiplier);
        }

        public void Heal(float amount)
        {
            health += amount;
            // Clamped like the update, so health never exceeds maxHealth; a negative amount can
            // drop it to 0, and the next update then kills.
            health = Mathf.Clamp(health, 0, maxHealth);
        }

        void Kill()
        {
            isAlive = false;

            // Always reports Freezing as the cause.
            Died?.Invoke(this, DeathCause.Freezing);
            Debug.Log("Froze to death");

            this.InvokeDelayed(Delay.Seconds(3), () => {
                UserInterface.Instance.DeathScreen.Show();
            });
        }

        private bool GetAliveState() => isAlive;

        #region Serialization

        /// <summary>
        /// This module writes and reads nothing itself.
        /// </summary>
        public void Save(DataContainer data) { }
        public void Load(DataContainer data) { }

        #endregion
    }
}
