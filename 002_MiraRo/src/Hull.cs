/*
 * Tracks hull damage as a set of HullFracture objects found under the vehicle interior at Start,
 * inactive ones included. Fractures are switched on or off one at a time through
 * SetFractureActive, and the count of active ones sets durability on each low-rate tick. Save
 * writes the active fractures as comma-separated indices into the fracture array, and Load
 * reactivates exactly those. The indices therefore line up only while the interior's child order
 * stays the same.
 */
using System.Linq;
using UnityEngine;
using MiraRo.Serialization;
using UnityEssentials;

namespace MiraRo
{
    public class Hull : VehicleModule
    {
        
        /// <summary>
        /// Placeholder field that carries inspector buttons for spawning and clearing a random
        /// fracture.
        /// </summary>
        [SerializeField, Button(nameof(SpawnFracture), nameof(ClearRandomFracture))]
        private Null _;
        
        [SerializeField] private bool hideAllFracturesOnStart = true;

        [SerializeField, Tooltip("Maximum number of leaks where the hull is considered to have zero insulation")]
        private int maxHullFractureCount = 5;

        #region Unity Methods

        private HullFracture[] fracturePoints;

        /// <summary>
        /// Zero until Start has gathered the fracture points.
        /// </summary>
        public int ActiveFractureCount => fracturePoints?.Count(p => p.isActiveAndEnabled) ?? 0;
        public bool HasDamage => ActiveFractureCount > 0;

        protected override void Start()
        {
            base.Start();
            
            fracturePoints = Vehicle.Interior.GetComponentsInChildren<HullFracture>(true);

            if (hideAllFracturesOnStart)
            {
                foreach (var fracturePoint in fracturePoints)
                    fracturePoint.SetActive(false);
            }
        }
        
        protected override void LowTickUpdate()
        {
            // Durability falls linearly with active fractures: 2 of 5 gives 1 - 0.4 = 0.6, and 5
            // or more gives 0.
            this.durability = 1f - Mathf.Clamp01((float)ActiveFractureCount / maxHullFractureCount);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Activates one random inactive fracture unless the cap is reached or none is left.
        /// </summary>
        public void SpawnFracture()
        {
            if (ActiveFractureCount >= maxHullFractureCount)
                return;

            var masked = fracturePoints.Where(p => p.isActiveAndEnabled == false).ToArray();

            if (masked.Length <= 0)
                return;

            int randomFracture = UnityEngine.Random.Range(0, masked.Length);
            
            SetFractureActive(masked[randomFracture], true);
        }

        /// <summary>
        /// Deactivates one random active fracture and does nothing when none is active.
        /// </summary>
        public void ClearRandomFracture()
        {
            var masked = fracturePoints.Where(p => p.isActiveAndEnabled == true).ToArray();

            if (masked.Length <= 0)
                return;

            int randomFracture = UnityEngine.Random.Range(0, masked.Length);
            
            SetFractureActive(masked[randomFracture], false);
        }

        /// <summary>
        /// Deactivates every active fracture; HullFracture.SetActive also resets each one's repair
        /// progress.
        /// </summary>
        public void RepairAll()
        {
            var masked = fracturePoints.Where(p => p.isActiveAndEnabled == true).ToArray();

            // Fix all fractures
            for (int i = 0; i < masked.Length; i++)
            {
                SetFractureActive(masked[i], false);
            }
        }

        #endregion

        public override void Save(DataContainer data)
        {
            base.Save(data);
            
            // Construct indices list of with activated points
            var activeFractureIndices = new System.Collections.Generic.List<int>();
            for (int i = 0; i < fracturePoints.Length; i++)
            {
                if (fracturePoints[i].isActiveAndEnabled)
                    activeFractureIndices.Add(i);
            }
            
            // Active indices 0 and 3 are stored as "0,3"; no active fractures store an empty
            // string.
            data.Add("activeFractures", string.Join<int>(',', activeFractureIndices));
        }

        public override void Load(DataContainer data)
        {
            base.Load(data);

            if (data.TryGet("activeFractures", out string input))
            {
                // Empty entries are dropped, so an empty string restores no fractures; a
                // non-integer entry makes int.Parse throw.
                var indices = input.Split(',', System.StringSplitOptions.RemoveEmptyEntries)
                    .Select(int.Parse).ToArray();
                
                // Activate only the saved fractures
                for (int i = 0; i < fracturePoints.Length; i++)
                {
                    SetFractureActive(fracturePoints[i], indices.Contains(i));
                }
            }
            else
            {
                // With no saved entry, every fracture is switched off.
                Debug.LogWarning("Couldn't find active fracture points array");
                // Disable all
                for (int i = 0; i < fracturePoints.Length; i++)
                    SetFractureActive(fracturePoints[i], false);
            }
        }

        /// <summary>
        /// Skips fractures that are missing or destroyed.
        /// </summary>
        private void SetFractureActive(HullFracture f, bool active)
        {
            if (f)
                f.SetActive(active);
        }
    }
}
