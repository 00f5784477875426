// Stand-in for the Kinematic Character Controller library's KinematicCharacterSystem (runs every mover and motor once per fixed step).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.StandIn;

namespace KinematicCharacterController
{
    /// <summary>
    /// Holds the enabled motors and movers and simulates them after each fixed step's physics and
    /// FixedUpdate: movers take their goal poses, motors start their update, movers move, then
    /// motors move (riding on the movers they stand on).
    /// </summary>
    public static class KinematicCharacterSystem
    {
        public static readonly List<KinematicCharacterMotor> CharacterMotors = new List<KinematicCharacterMotor>();
        public static readonly List<PhysicsMover> PhysicsMovers = new List<PhysicsMover>();

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void Initialize()
        {
            CharacterMotors.Clear();
            PhysicsMovers.Clear();
            EngineRuntime.AfterFixedUpdate += FixedStep;
        }

        public static void RegisterCharacterMotor(KinematicCharacterMotor motor)
        {
            if (!CharacterMotors.Contains(motor))
                CharacterMotors.Add(motor);
        }

        public static void UnregisterCharacterMotor(KinematicCharacterMotor motor) => CharacterMotors.Remove(motor);

        public static void RegisterPhysicsMover(PhysicsMover mover)
        {
            if (!PhysicsMovers.Contains(mover))
                PhysicsMovers.Add(mover);
        }

        public static void UnregisterPhysicsMover(PhysicsMover mover) => PhysicsMovers.Remove(mover);

        private static void FixedStep()
        {
            float deltaTime = Time.deltaTime;
            if (deltaTime > 0f)
                Simulate(deltaTime, CharacterMotors, PhysicsMovers);
        }

        /// <summary>
        /// One simulation step. A motor or mover that throws is logged and the others go on.
        /// </summary>
        public static void Simulate(float deltaTime, IList<KinematicCharacterMotor> motors, IList<PhysicsMover> movers)
        {
            // Copies, so that callbacks may enable or disable motors and movers.
            var motorList = new List<KinematicCharacterMotor>(motors);
            var moverList = new List<PhysicsMover>(movers);

            foreach (PhysicsMover mover in moverList)
                Run(mover, () => mover.VelocityUpdate(deltaTime));
            foreach (KinematicCharacterMotor motor in motorList)
                Run(motor, () => motor.UpdatePhase1(deltaTime));
            foreach (PhysicsMover mover in moverList)
                Run(mover, () => mover.MoveToTransientPose());
            foreach (KinematicCharacterMotor motor in motorList)
                Run(motor, () => motor.UpdatePhase2(deltaTime));
        }

        private static void Run(Behaviour behaviour, Action step)
        {
            if (behaviour == null || !behaviour.isActiveAndEnabled)
                return;
            try { step(); }
            catch (Exception e) { Debug.LogException(e, behaviour); }
        }
    }
}
