/*
 * A hull leak marker that hides itself once enough repair has been applied; in the editor it draws
 * a red circle and arrow.
 */
using UnityEngine;
using UnityEssentials;

namespace MiraRo
{
    public class HullFracture : MonoBehaviour, IRepairable
    {
        [SerializeField, Tooltip("Amount of hitpoints to repair until the fracture is fixed (repair rate x 100)")]
        private float maxRepairPoints = 30;

        private float repairPoints;

        public void SetActive(bool active)
        {
            gameObject.SetActive(active);
            repairPoints = 0;
        }

        private void OnDrawGizmos()
        {
            Gizmos.color = Color.red;
            Gizmos.matrix = transform.localToWorldMatrix;

            ExtraGizmos.DrawWireCircle(Vector3.zero, Vector3.forward, 0.25f);
            ExtraGizmos.DrawArrow(Vector3.zero, Vector3.back, 0.2f);
        }


        /// <summary>
        /// Each call adds repairAmount × 100 points and returns true. With 0.1 per call and the
        /// default 30, the fourth call passes 30 and hides the fracture; reaching exactly 30 is not
        /// enough.
        /// </summary>
        public bool OnRepair(float repairAmount)
        {
            repairPoints += repairAmount * 100;

            if (repairPoints > maxRepairPoints)
                SetActive(false);
            return true;
        }
    }
}
