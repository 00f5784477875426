using System.Collections.Generic;
using UnityEngine;

namespace MiraRo
{
    /// <summary>
    /// Area that works on the items whose props lie inside it, such as an oven heating them or a
    /// cold store cooling them: one item property moves towards a target value at a fixed rate
    /// for as long as the prop stays in the area.
    /// </summary>
    public class ItemZone : AreaComponent
    {
        [SerializeField]
        [Tooltip("The item property this zone changes.")]
        private string property = ItemPropertyNames.temperature;

        [SerializeField]
        [Tooltip("The value the property moves towards while the item is inside.")]
        private float targetValue;

        [SerializeField, Min(0)]
        [Tooltip("How much the property changes per second. A missing property starts at 0.")]
        private float changePerSecond = 1f;

        private static readonly List<ItemZone> zones = new();

        private void OnEnable() => zones.Add(this);
        private void OnDisable() => zones.Remove(this);

        /// <summary>
        /// Enabled zones containing the item's prop. An item without a prop in the world is in no
        /// zone.
        /// </summary>
        public static IEnumerable<ItemZone> EnumerateZonesContainingItem(Item item)
        {
            if (!Prop.TryFind(item, out var prop))
                yield break;

            Vector3 position = prop.transform.position;
            foreach (var zone in zones)
            {
                if (zone.IsPointInside(position))
                    yield return zone;
            }
        }

        public void ApplyZoneEffects(Item item, float deltaTime)
        {
            item.properties.MutateFloat(property, value => Mathf.MoveTowards(value, targetValue, changePerSecond * deltaTime));
        }
    }
}
