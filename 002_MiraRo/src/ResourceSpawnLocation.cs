/*
 * Spawns pickup props here, either on Start when spawnOnStart is set or whenever Spawn is called.
 * Each prop gets an item definition drawn by weight from itemPool and a random yaw. Single mode
 * places one prop at the transform, while Multiple scatters a random number of props within
 * spawnRadius. Props are tracked until picked up or destroyed, and once none remain the MapMarker
 * on this object can be disabled.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEssentials;
using UnityEngine;

namespace MiraRo
{
    public class ResourceSpawnLocation : MonoBehaviour
    {
        [SerializeField] private WeightedItemDefinition[] itemPool = new WeightedItemDefinition[1];

        [SerializeField]
        private SpawnMode spawnMode = SpawnMode.Single;

        [SerializeField, ShowIf(nameof(spawnMode), SpawnMode.Multiple)]
        private IntRange spawnAmount = new IntRange(1, 3);

        [SerializeField] private float spawnRadius = 1f;
        [SerializeField] private bool removeMarkerOnPickup = true;
        [SerializeField] private bool spawnOnStart = false;

        private List<Prop> spawnedProps = new List<Prop>();

        private void Start()
        {
            if (spawnOnStart)
                Spawn();
        }

        public void Spawn()
        {
            switch (spawnMode)
            {
                case SpawnMode.Single:
                    CreateRandomItem();
                    Spawn(transform.position);
                    break;
                case SpawnMode.Multiple:
                    int count = spawnAmount.Random();
                    for (int i = 0; i < count; i++)
                    {
                        // The unit-disc point scaled by spawnRadius is turned into a Vector3 by
                        // XVY and added to the position.
                        Vector3 pos = transform.position + (Random.insideUnitCircle * spawnRadius).XVY();
                        Spawn(pos);
                    }
                    break;
            }
        }

        private void Spawn(Vector3 pos)
        {
            Item item = CreateRandomItem();
            // Random.Range with int arguments excludes the upper bound, so the yaw is a whole
            // degree from 0 to 359.
            Prop p = Prop.Spawn(item, pos, Quaternion.Euler(0f, Random.Range(0, 360), 0f), true);
            // Both events go to the same handler. List.Remove returns false for a prop that is
            // already gone, so a prop that is picked up and later destroyed is not counted twice.
            p.PickedUp += () => { OnPropPickup(p); };
            p.Destroyed += () => { OnPropPickup(p); };
            spawnedProps.Add(p);
        }

        private Item CreateRandomItem()
        {
            // Weights are passed in itemPool order, so the returned index points straight back
            // into itemPool.
            int randomIndex = RandomUtility.PickRandomWeighted(itemPool.Select(i => i.weight).ToArray());
            return new Item(itemPool[randomIndex].item, 1f);

        }

        private void OnPropPickup(Prop p)
        {
            spawnedProps.Remove(p);

            // The list holds props from every Spawn call, so the marker is turned off only after
            // all of them are gone.
            if (spawnedProps.Count == 0 &&
                removeMarkerOnPickup &&
                TryGetComponent(out Graphics2D.MapMarker marker))
            {
                marker.enabled = false;
            }
        }

        private void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.orangeRed;
            switch (spawnMode)
            {
                case SpawnMode.Single:
                    UnityEssentials.ExtraGizmos.DrawPoint(transform.position, .2f);
                    break;
                case SpawnMode.Multiple:
                    UnityEssentials.ExtraGizmos.DrawWireCircle(transform.position, Vector3.up, spawnRadius);
                    break;
            }
        }

        [System.Serializable]
        public class WeightedItemDefinition
        {
            public ItemDefinition item;
            public float weight = 1f;
        }

        public enum SpawnMode { Single, Multiple }
    }
}
