/*
 * Single registry asset listing every ItemDefinition, together with a shared fallback prefab,
 * ghost materials, raycast mask and ghost distance. Initialize is invoked through the
 * RegistryObject base; it builds a static name-to-definition dictionary, validates each
 * definition, and copies the prefab and ghost materials into static properties. The remaining
 * settings are read live through Instance. The static properties hold nothing until Initialize has
 * run.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEssentials;
using UnityEssentials.Collections;

namespace MiraRo
{
    [CreateAssetMenu(menuName = "Item Registry", order = 100)]
    public class ItemRegistry : RegistryObject<ItemRegistry>
    {
        [HelpBox("This list is automatically populated with ItemDefinitions found in the project when entering play mode. To add new items, create a new ItemDefinition asset in the 'Assets/Contents/Items/Definitions/' folder.", HelpBoxType.Info)]
        [SerializeField, ReadOnly]
        private List<ItemDefinition> definitions = new();

        public static Dictionary<string, ItemDefinition> Definitions { get; private set; }
        public static ItemMaterial DefaultItemMaterial { get; private set; }
        public static GameObject FallbackPropPrefab { get; private set; }

        public static Material HoverGhostMaterial { get; private set; }
        public static Material ProximityGhostMaterial { get; private set; }
        public static float DefaultProximityGhostDistance => Instance.defaultProximityGhostDistance;
        public static LayerMask PropRaycastLayerMask => Instance.propRaycastLayerMask;
        public static ItemDefinition ItemCheatMenu => Instance.itemCheatMenu;

        [SerializeField]
        private float defaultProximityGhostDistance = 2;
        [SerializeField]
        private LayerMask propRaycastLayerMask = Physics.DefaultRaycastLayers;

        [SerializeField, Required]
        private GameObject fallbackPropPrefab;
        [SerializeField, Required]
        private Material hoverGhostMaterial;
        [SerializeField, Required]
        private Material proximityGhostMaterial;

        [SerializeField]
        private ItemDefinition itemCheatMenu;

        /// <summary>
        /// Public per-category color table that is serialized with the asset.
        /// </summary>
        public SerializedDictionary<ItemCategory, Color> categoryColors;

        /// <summary>
        /// Lazy iterator over the serialized list in its stored order; a null predicate yields
        /// every entry, null entries included. Because it yields, the list is only read when the
        /// result is enumerated.
        /// </summary>
        public static IEnumerable<ItemDefinition> Enumerate(System.Func<ItemDefinition, bool> predicate)
        {
            if (predicate == null)
                foreach (var definition in Instance.definitions)
                    yield return definition;

            else
                foreach (var definition in Instance.definitions)
                    if (predicate(definition))
                        yield return definition;
        }

        /// <summary>
        /// Keys are asset names. The first definition with a given name wins, and later ones are
        /// logged and skipped; null entries are dropped. The dictionary is replaced on each call
        /// rather than cleared.
        /// </summary>
        protected override void Initialize(bool editor)
        {
            // Initialize the dictionary of items.
            Definitions = new Dictionary<string, ItemDefinition>();

            foreach (var item in definitions)
            {
                if (item == null)
                    continue;

                if (Definitions.ContainsKey(item.name))
                {
                    Debug.LogWarning($"Duplicate ItemDefinition found: {item.name}, skipping.");
                    continue;
                }

                Definitions[item.name] = item;
            }

            // Validation only logs; the static assignments below do not depend on its result.
            PerformValidation();

            FallbackPropPrefab = fallbackPropPrefab;
            HoverGhostMaterial = hoverGhostMaterial;
            ProximityGhostMaterial = proximityGhostMaterial;
        }

        /// <summary>
        /// Counts assets, not messages, so a definition with both warnings and errors raises both
        /// counts. Returns true only when nothing was reported; the summary is only logged in play
        /// mode.
        /// </summary>
        private bool PerformValidation()
        {
            int errorAssetCount = 0;
            int warningAssetCount = 0;

            foreach (var item in definitions)
            {
                // Null entries are skipped, as in the loop above.
                if (item == null)
                    continue;
                item.Validate(out var warnings, out var errors);
                if (errors)
                    errorAssetCount++;
                if (warnings)
                    warningAssetCount++;
            }

            if (errorAssetCount > 0 || warningAssetCount > 0)
            {
                if (Application.isPlaying)
                    Debug.Log($"ItemDefinition validation found {errorAssetCount} assets with errors and {warningAssetCount} assets with warnings.");
                return false;
            }
            else
                return true;
        }
    }
}
