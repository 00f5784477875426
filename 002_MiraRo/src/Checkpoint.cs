/*
 * Controls one checkpoint's gates and signal lights from the vehicle's locked navigation path. It
 * registers itself with CheckpointNetwork, binds to the nearest CheckpointNode, and listens to
 * three vehicle detectors and the NavigationSystem's locked-path event. Each locked-path change is
 * mapped to one of three states: start of the path, destination, or locked. The state then decides
 * how gates and semaphores are set. Sensor events act only when a detector reports true, and their
 * effect depends on the state at that moment. Start needs Vehicle.Instance and its
 * NavigationSystem to already exist.
 */
using UnityEngine;

namespace MiraRo
{
    public class Checkpoint : MonoBehaviour
    {
        /// <summary>
        /// Found in Start, so any value serialized into this field is replaced. It stays null when
        /// no CheckpointNode lies within range.
        /// </summary>
        [field: SerializeField] public CheckpointNode Node { get; private set; }

        /// <summary>
        /// When set, all four semaphores are forced to true, and the entrance sensors set their
        /// gate to true in every state except PathStart.
        /// </summary>
        [SerializeField] private bool alwaysUnlocked;
        
        [SerializeField, Tooltip("The gate on the front side (-Z) of the checkpoint")]
        private Door frontGate;

        [SerializeField, Tooltip("The gate on the back side (+Z) of the checkpoint")]
        private Door backGate;

        [SerializeField] private Semaphore frontGateExtSemaphore;
        [SerializeField] private Semaphore frontGateIntSemaphore;
        [SerializeField] private Semaphore backGateExtSemaphore;
        [SerializeField] private Semaphore backGateIntSemaphore;

        [SerializeField, Tooltip("The vehicle detector used to control the front gate.")]
        private Detector frontEntranceSensor;

        [SerializeField, Tooltip("The vehicle detector used to control the back gate.")]
        private Detector backEntranceSensor;

        [SerializeField, Tooltip("The vehicle detector used to detect when a vehicle is inside the checkpoint and close both gates.")]
        private Detector interiorSensor;

        private State currentState;
        public State CurrentState
        {
            get => currentState;
            // Logs on every assignment, including when the value does not change.
            private set
            {
                Debug.Log($"Checkpoint state set to {value} for checkpoint {name}.", this);
                currentState = value;
            }
        }

        private void Start()
        {
            CheckpointNetwork.RegisterCheckpoint(this);

            // Binds to the nearest node strictly closer than 100 units. The node gets a
            // back-reference so that NavPath.StartCheckpoint and EndCheckpoint can resolve to this
            // component.
            Node = CheckpointNode.FindNearest(transform.position, 100);
            if (Node)
            {
                Node.Checkpoint = this;
            }
            else
            {
                Debug.LogWarning($"No CheckpointNode found for checkpoint {name}, make sure to place a CheckpointNode near the checkpoint.", this);
            }

            frontEntranceSensor.ValueChanged += OnFrontEntranceSensorChanged;
            backEntranceSensor.ValueChanged += OnBackEntranceSensorChanged;
            interiorSensor.ValueChanged += OnInteriorSensorChanged;

            var navigationSystem = Vehicle.Instance.GetModule<NavigationSystem>();
            navigationSystem.LockedPathChanged += OnLockedPathChanged;
            // Applies the path that is already locked, so a checkpoint created after locking
            // starts in the right state.
            UpdateState(navigationSystem.LockedPath);
        }

        private void OnDestroy()
        {
            // Skips unsubscribing when no vehicle instance is left during teardown.
            if (Vehicle.Instance)
                Vehicle.Instance.GetModule<NavigationSystem>().LockedPathChanged -= OnLockedPathChanged;
            CheckpointNetwork.UnregisterCheckpoint(this);
        }

        private void OnLockedPathChanged(NavPath path) => UpdateState(path);

        private void OnFrontEntranceSensorChanged(ControlValue v)
        {
            if ((bool)v is false)
                return;
            // The PathStart check runs second. So in PathStart the gate ends false even when
            // alwaysUnlocked has just set it true.
            if (CurrentState == State.PathDestination || alwaysUnlocked)
                frontGate.SetState(true);
            if (CurrentState == State.PathStart)
                frontGate.SetState(false);
        }

        private void OnBackEntranceSensorChanged(ControlValue v)
        {
            if ((bool)v is false)
                return;
            if (CurrentState == State.PathDestination || alwaysUnlocked)
                backGate.SetState(true);
            if (CurrentState == State.PathStart)
                backGate.SetState(false);
        }

        private void OnInteriorSensorChanged(ControlValue v)
        {
            if ((bool)v is false)
                return;
            // Both gates are set false once a vehicle is inside, except in PathStart, where the
            // interior sensor changes nothing.
            if (CurrentState == State.PathDestination || CurrentState == State.Locked)
            {
                frontGate.SetState(false);
                backGate.SetState(false);
            }
        }

        /// <summary>
        /// Leaves the gates as they are; only the state and the semaphores change.
        /// </summary>
        public void ClearPathState()
        {
            CurrentState = State.Locked;
            SetSemaphoreStates(false, false, false, false);
        }

        public bool IsStartOfLockedPath(NavPath path)
        {
            // StartCheckpoint is null when the path's first node is not a bound CheckpointNode, so
            // this is false for such paths.
            return path.StartCheckpoint == this;
        }

        public bool IsDestinationOfLockedPath(NavPath path)
        {
            return path.EndCheckpoint == this;
        }
     
        public void UpdateState(NavPath lockedPath)
        {
            if (lockedPath is not null)
            {
                // The start check comes first, so a path that starts and ends here is treated as a
                // start.
                if (IsStartOfLockedPath(lockedPath))
                {
                    SetAsStart(lockedPath);
                    return;
                }
                else if (IsDestinationOfLockedPath(lockedPath))
                {
                    SetAsDestination(lockedPath);
                    return;
                }
                else
                {
                    ClearPathState();
                    return;
                }
            }
            else 
            {
                ClearPathState();
            }
        }
        
        public void SetAsStart(NavPath path)
        {
            CurrentState = State.PathStart;
			// Needs a path of at least two nodes and a bound Node, because path[1] and Node are
			// read without checks. A negative dot means the next node lies on the -Z side.
			// Example: forward (0,0,1) and diff (0,0,-20) give dot -20, so the front gate and
			// front interior semaphore are set true.
			var diff = path[1].transform.position - Node.transform.position;
			var dot = Vector3.Dot(diff, transform.forward);
			if (dot < 0)
			{
				frontGate.SetState(true);
				backGate.SetState(false);
				SetSemaphoreStates(frontExt: false, frontInt: true, backExt: false, backInt: false);
			}
			else
			{
				frontGate.SetState(false);
				backGate.SetState(true);
				SetSemaphoreStates(frontExt: false, frontInt: false, backExt: false, backInt: true);
			}
        }

        public void SetAsDestination(NavPath path)
        {
            CurrentState = State.PathDestination;
            // Only the two exterior semaphores are set true.
            SetSemaphoreStates(true, false, true, false);
        }

        private void SetSemaphoreStates(bool frontExt, bool frontInt, bool backExt, bool backInt)
        {
            // The forced values override whatever the caller passed.
            if (alwaysUnlocked)
            {
                frontExt = true;
                frontInt = true;
                backExt = true;
                backInt = true;
            }
            // Each semaphore is optional; an unassigned one is skipped.
            if (frontGateExtSemaphore)
                frontGateExtSemaphore.SetState(frontExt);
            if (frontGateIntSemaphore)
                frontGateIntSemaphore.SetState(frontInt);
            if (backGateExtSemaphore)
                backGateExtSemaphore.SetState(backExt);
            if (backGateIntSemaphore)
                backGateIntSemaphore.SetState(backInt);
        }

        public enum State
        {
            Locked,
            PathStart,
            PathDestination,
        }
    }
}
