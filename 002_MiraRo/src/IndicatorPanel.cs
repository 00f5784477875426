/*
 * Packs up to eight boolean states into two shader vectors and applies them to a mesh renderer
 * through a MaterialPropertyBlock. This happens on every LateTick while the component is enabled
 * and whenever it is edited in the inspector. The test flag forces every slot to 1.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace MiraRo
{
    [ExecuteAlways]
    public class IndicatorPanel : MonoBehaviour
    {
        [System.Serializable]
        public class State
        {
            public ExposedVarRef reference;
            public bool invert;

            public float GetValue()
            {
                int value = reference.Get().Bool ? 1 : 0;
                // For example, a true variable with invert set yields 0.
                return invert ? 1 - value : value;
            }
        }

        [SerializeField]
        private State[] states = new State[4];

        [SerializeField]
        private bool test;

        [SerializeField]
        private bool updateInEditMode;

        [FormerlySerializedAs("renderer")]
        [SerializeField]
        private MeshRenderer panelRenderer;

        private MaterialPropertyBlock block;

        #region Lifecycle
        void OnEnable() => TickSystem.LateTick += UpdateIndicators;

        void OnDisable() => TickSystem.LateTick -= UpdateIndicators;
        #endregion

        private static readonly int INPUT_STATES0_ID = Shader.PropertyToID("_InputStates0");
        private static readonly int INPUT_STATES1_ID = Shader.PropertyToID("_InputStates1");

        /// <summary>
        /// Slots past the end of the array read 0, so a panel with four states sends an all-zero
        /// second vector.
        /// </summary>
        private float Read(int i)
        {
            if (test) return 1f;
            if (i >= states.Length) return 0f;
            return states[i].GetValue();

        }

        private void UpdateIndicators()
        {
            if (!panelRenderer) return;

            // The block is created on first use, whether that comes from a tick or from
            // OnValidate.
            block ??= new MaterialPropertyBlock();

            // Slots 0 to 3 fill the first vector's x, y, z and w, and slots 4 to 7 fill the
            // second.
            Vector4 group0 = new Vector4(Read(0), Read(1), Read(2), Read(3));
            Vector4 group1 = new Vector4(Read(4), Read(5), Read(6), Read(7));

            block.SetVector(INPUT_STATES0_ID, group0);
            block.SetVector(INPUT_STATES1_ID, group1);

            panelRenderer.SetPropertyBlock(block);
        }

        private void OnValidate()
        {
            UpdateIndicators();

            // Read never asks for an index above 7, so the resize only trims entries that would be
            // ignored anyway.
            if (states.Length > 8)
            {
                Debug.LogWarning("IndicatorPanel only supports up to 8 states, extra states will be ignored.", this);
                System.Array.Resize(ref states, 8);
            }
        }
    }
}
