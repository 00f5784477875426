/*
 * On each low tick while enabled, checks the registered precision mode triggers against the
 * trigger point (or this object's position) and this object's forward direction. It hands the
 * first match to the map as its precision override, or null when none matches.
 */
using MiraRo.Graphics2D;
using UnityEngine;

namespace MiraRo
{
    public class MapPrecisionModeController : MonoBehaviour
    {
        [SerializeField] private Transform triggerPoint;
        [SerializeField] private WorldMapRenderer map;

        void OnEnable()
        {
            TickSystem.LowTick += LowTick;
        }

        private void OnDisable()
        {
            TickSystem.LowTick -= LowTick;
        }

        private void LowTick()
        {
            Vector3 position = triggerPoint ? triggerPoint.position : transform.position;

            PrecisionModeTrigger bestTrigger = null;

            foreach (var trigger in PrecisionModeTrigger.Instances)
            {
                if (trigger.Matches(position, transform.forward))
                {
                    bestTrigger = trigger;
                    break;
                }
            }

            map.PrecisionModeOverride = bestTrigger;
        }
    }
}
