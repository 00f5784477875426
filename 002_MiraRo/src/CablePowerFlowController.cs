/*
 * Turns emission on or off on a set of cable meshes from one boolean. In Manual mode the boolean
 * is set by hand. In the other modes it is read each late tick from the enclosing vehicle's power
 * manager, generator or storage module. Start resolves those modules, subscribes to
 * TickSystem.LateTick and writes the initial materials. After that, each tick re-reads the state
 * and rewrites the renderers' _EmissionMultiplier only when the state differs from the last one
 * written.
 */
using UnityEngine;
using UnityEssentials;

namespace MiraRo
{
    public class CablePowerFlowController : MonoBehaviour
    {
        /// <summary>
        /// In Manual mode UpdateState leaves the serialized state untouched, so changes made in the
        /// inspector are applied on the next tick.
        /// </summary>
        public enum ControlMode { Manual, PowerGrid, PowerGenerator, PowerStorage }

        [SerializeField] private ControlMode controlMode;

        [SerializeField, ShowIf(nameof(controlMode), ControlMode.Manual)]
        private bool state;

        [SerializeField, ShowIf(nameof(controlMode), ControlMode.PowerGrid)]
        private PowerGridType gridType;

        [SerializeField, EditorButton(nameof(FindRenderer), nameof(FindRenderersInChildren), Below = true)]
        private Null _;

        [SerializeField] private MeshRenderer[] cableRenderers;

        private bool lastState;
        private PowerManager powerManager;
        private PowerGenerator powerGenerator;
        private PowerStorage powerStorage;

        private MaterialPropertyBlock propertyBlock;

        private void Start()
        {
            this.propertyBlock = new MaterialPropertyBlock();

            if (this.controlMode == ControlMode.PowerGrid
                || this.controlMode == ControlMode.PowerGenerator
                || this.controlMode == ControlMode.PowerStorage)
            {
                // Find the vehicle the power manager belongs to
                var vehicle = this.GetComponentInParent<VehicleInterior>()?.Vehicle;
                // Returning here skips the LateTick subscription, so this component never updates
                // and its materials are never written.
                if (vehicle == null)
                {
                    Debug.LogError("No vehicle found in parent hierarchy for CablePowerFlowController.");
                    return;
                }

                // All three modules are fetched whatever the mode; only the one matching
                // controlMode is ever read.
                this.powerManager = vehicle.GetModule<PowerManager>();
                this.powerGenerator = vehicle.GetModule<PowerGenerator>();
                this.powerStorage = vehicle.GetModule<PowerStorage>();
            }

            TickSystem.LateTick += this.LateTick;
            // Materials are written here regardless of lastState. Because lastState stays false, a
            // true state is written again on the first tick.
            this.UpdateState();
            this.UpdateMaterials();
        }

        private void OnDestroy()
        {
            // The subscription is removed only on destroy, so ticks keep running while the
            // component is disabled.
            TickSystem.LateTick -= this.LateTick;
        }

        private void LateTick()
        {
            this.UpdateState();

            if (this.state != this.lastState)
            {
                this.UpdateMaterials();
                this.lastState = this.state;
            }
        }

        private void UpdateState()
        {
            if (this.controlMode == ControlMode.PowerGrid)
            {
                // A missing module logs an error on every tick and leaves state at its previous
                // value.
                if (this.powerManager == null)
                {
                    Debug.LogError("PowerManager reference is missing for CablePowerFlowController.");
                    return;
                }
                this.state = this.powerManager.HasPower(this.gridType);
            }
            else if (this.controlMode == ControlMode.PowerGenerator)
            {
                if (this.powerGenerator == null)
                {
                    Debug.LogError("PowerGenerator reference is missing for CablePowerFlowController.");
                    return;
                }

                this.state = this.powerGenerator.GeneratesEnergy;
            }
            else if (this.controlMode == ControlMode.PowerStorage)
            {
                if (this.powerStorage == null)
                {
                    Debug.LogError("PowerStorage reference is missing for CablePowerFlowController.");
                    return;
                }

                this.state = this.powerStorage.HasStoredPower;
            }
        }

        private void UpdateMaterials()
        {
            if (this.propertyBlock == null)
            {
                this.propertyBlock = new MaterialPropertyBlock();
            }

            if (this.cableRenderers == null)
                return;

            foreach (var renderer in this.cableRenderers)
            {
                // Unassigned or destroyed entries in the array are skipped.
                if (renderer)
                {
                    // The renderer's current block is read first, so properties that others set on
                    // it survive. Only _EmissionMultiplier is overwritten, with 1 or 0.
                    renderer.GetPropertyBlock(this.propertyBlock);
                    this.propertyBlock.SetFloat("_EmissionMultiplier", this.state ? 1 : 0);
                    renderer.SetPropertyBlock(this.propertyBlock);
                }
            }
        }

        /// <summary>
        /// Used by the editor buttons. The children variant also includes renderers on this object
        /// itself.
        /// </summary>
        private void FindRenderer() =>
            this.cableRenderers = this.GetComponents<MeshRenderer>();

        private void FindRenderersInChildren() =>
            this.cableRenderers = this.GetComponentsInChildren<MeshRenderer>();
    }
}
