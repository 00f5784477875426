/*
 * Plays player footstep, jump and landing sounds as FMOD events at the player's bottom point. A
 * Material parameter is chosen by mapping the ground collider's physics material to a
 * GroundMaterial. Footsteps come from the rig animator's FootStepped event and use the collider
 * that step hit. Jump and land sounds use the last collider touched on the ground side, which
 * collisions keep up to date.
 */
using System.Runtime.InteropServices;
using FMOD.Studio;
using FMODUnity;
using MiraRo.Animation.Characters;
using UnityEngine;
using UnityEssentials;
using UnityEssentials.Collections;

namespace MiraRo.Players
{
    [AddComponentMenu("Player/Player Audio")]
    public class PlayerAudioModule : PlayerModule
    {
        [SerializeField]
        private SerializedDictionary<PhysicsMaterial, GroundMaterial> materialMappings = new SerializedDictionary<PhysicsMaterial, GroundMaterial>();
        [SerializeField]
        private GroundMaterial fallbackMaterial = GroundMaterial.Concrete;

        [SerializeField, Suffix("s")]
        private float minStepInterval = 0.2f;
        [SerializeField, Suffix("S")]
        private float minAirTimeForLandSound = 0.2f;

        private float lastStepTime;
        private Collider lastGroundCollider;

        public enum GroundMaterial
        {
            Metal,
            Concrete,
            Snow
        }

        public override void OnInit()
        {
            // Footstep sounds arrive only through this subscription to the rig animator.
            player.GetModule<PlayerRigAnimatorModule>().FootStepped += OnPlayerStepped;
        }

        public override void OnLeftGround(PlayerLeftGroundEventArgs args)
        {
            // Walking off a ledge plays nothing; only jumps do.
            if (!args.Jumped)
                return;

            var groundMaterial = GetGroundMaterial(lastGroundCollider);
            PlayStepSound("event:/Shots/PLStepsJump", groundMaterial);
        }

        public override void OnLand(PlayerLandEventArgs args)
        {
            // Drops with air time at or under minAirTimeForLandSound are silent, e.g. 0.15 s with
            // the default 0.2.
            if (args.AirTime <= minAirTimeForLandSound)
                return;

            var groundMaterial = GetGroundMaterial(lastGroundCollider);
            PlayStepSound("event:/Shots/PLStepsLand", groundMaterial);
        }

        private void OnPlayerStepped(RaycastHit hit, Vector3 position, CharacterAnimationController.Stance stance)
        {
            // Rate limit: with 0.2 s, a step 0.1 s after the last one is dropped, and a dropped
            // step doesn't restart the timer.
            if (Time.time - lastStepTime < minStepInterval)
                return;

            lastStepTime = Time.time;

            // Any other stance uses the walk event.
            string eventName = stance switch
            {
                CharacterAnimationController.Stance.Walk => "event:/Shots/PLStepsWalk",
                CharacterAnimationController.Stance.Run => "event:/Shots/PLStepsRun",
                CharacterAnimationController.Stance.Crouch => "event:/Shots/PLStepsCrouch",
                _ => "event:/Shots/PLStepsWalk"
            };

            var groundMaterial = GetGroundMaterial(hit.collider);
            PlayStepSound(eventName, groundMaterial);
        }

        private GroundMaterial GetGroundMaterial(Collider collider)
        {
            // A missing collider, a missing physics material or an unmapped one all give
            // fallbackMaterial.
            var groundMaterial = fallbackMaterial;

            if (collider && collider.sharedMaterial != null && materialMappings.TryGetValue(collider.sharedMaterial, out GroundMaterial foundMat))
                groundMaterial = foundMat;

            return groundMaterial;
        }

        public override void OnCollision(PlayerCollisionEventArgs args)
        {
            // Only ground-side contacts update it, so touching walls doesn't change the jump and
            // land material.
            if (args.Side.HasFlag(CollisionSide.Ground))
                lastGroundCollider = args.Collider;
        }

        private void PlayStepSound(string eventName, GroundMaterial material)
        {
            var instance = RuntimeManager.CreateInstance(eventName);
            instance.set3DAttributes(RuntimeUtils.To3DAttributes(player.BottomPoint));
            // Sends the enum's integer value (Metal 0, Concrete 1, Snow 2), so reordering the enum
            // changes which sound plays.
            instance.setParameterByName("Material", (float)material);
            instance.start();
            // Releasing right after start lets FMOD free the instance once it has finished
            // playing.
            instance.release();
        }
    }
}
