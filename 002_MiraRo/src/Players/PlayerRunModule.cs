/*
 * Blends the player's movement speeds toward run speeds while the run button is held. OnUpdate
 * moves a 0–1 run state toward 1 or 0, and OnPreMove lerps the forward, sideways and backwards
 * speeds by it.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace MiraRo.Players
{
    public class PlayerRunModule : PlayerModule
    {
        [SerializeField] private MovementSpeed runMovementSpeed = new(5, 5, 5);

        [SerializeField, Min(0.1f)] private float stateChangeSpeed = 2f;

        private float runState = 0;

        public override void OnUpdate()
        {
            bool isRunning = player.InputComponent.RunInput.pressed;

            // With stateChangeSpeed 2, a full switch takes 0.5 s. The inspector minimum of 0.1
            // caps it at 10 s.
            runState = Mathf.MoveTowards(runState, isRunning ? 1 : 0, Time.deltaTime * stateChangeSpeed);
        }

        public override void OnPreMove(PlayerPreMoveEventArgs args)
        {
            args.movementSpeed.forward = Mathf.Lerp(args.movementSpeed.forward, runMovementSpeed.forward, runState);
            args.movementSpeed.sideways = Mathf.Lerp(args.movementSpeed.sideways, runMovementSpeed.sideways, runState);
            args.movementSpeed.backwards = Mathf.Lerp(args.movementSpeed.backwards, runMovementSpeed.backwards, runState);
        }
    }
}
