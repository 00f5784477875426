/*
 * Base for behaviours whose volume is the union of every AreaBox on the same GameObject; the boxes
 * are collected in Awake and again in OnValidate for edit-time use.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MiraRo
{
    [RequireComponent(typeof(AreaBox))]
    public abstract class AreaComponent : MonoBehaviour
    {
        protected AreaBox[] Areas { get; private set; }

        public bool IsPointInside(Vector3 point)
        {
            foreach (var area in Areas)
                if (area.IsPointInside(point))
                    return true;
            return false;
        }

        /// <summary>
        /// Takes the smallest distance to any box's closest point, which is 0 when the point is
        /// inside one; with no boxes the result stays float.MaxValue.
        /// </summary>
        public float GetDistance(Vector3 point)
        {
            float distance = float.MaxValue;
            foreach (var area in Areas)
                distance = Mathf.Min(distance, Vector3.Distance(point, area.GetClosestPoint(point)));
            return distance;
        }

        public IEnumerable<AreaBox> GetAreas()
        {
            return Areas;
        }

        protected void Awake()
        {
            Areas = GetComponents<AreaBox>();
            if (Areas == null || Areas.Length == 0)
                Debug.LogError($"No AreaBox component found on {gameObject.name}.", this);
        }

        protected void OnValidate()
        {
            Areas = GetComponents<AreaBox>();
        }
    }
}
