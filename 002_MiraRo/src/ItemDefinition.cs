/*
 * Describes one kind of item as an editor asset: its naming, type and category, the prop prefab
 * used in the world, cost, weight, and the default property values that each new Item copies. Its
 * ID is the asset name, and the static Get resolves IDs through ItemRegistry. The ghost prefabs
 * are stripped clones of the prop prefab, built on first access and then cached on this asset.
 * RenderGhost draws ghost meshes directly, without any instance. Validate and DrawPrefabGizmo
 * check and preview the prop prefab.
 */
using System;
using System.Linq;

using UnityEngine;
using UnityEngine.Serialization;

using UnityEssentials;

namespace MiraRo
{
    [CreateAssetMenu(menuName = "Item Definition", order = 100)]
    public class ItemDefinition : ScriptableObject
    {
        public enum IconRenderOrientation
        {
            AngledAbove,
            AngledBelow,
            Front,
            AngledFront,
            Top,
            AngledTop
        }

        public enum PropHoldOrientation
        {
            Front,
            Wielded,
        }

        [Serializable]
        public class AdvancedAttributes
        {
            [Tooltip("The render orientation to use when generating an item icon.")]
            public IconRenderOrientation renderOrientation;

            [Tooltip("Determines how the prop will be held by the player.")]
            public PropHoldOrientation holdOrientation = PropHoldOrientation.Front;
        }

        [EnumButtonGroup] public ItemTier tier;


        /// <summary>
        /// FormerlySerializedAs lets data saved under itemName load into this field.
        /// </summary>
        [SerializeField, FormerlySerializedAs("itemName")]
        private string displayName = "Item Name";

        /// <summary>
        /// Falls back to the asset name when the display name is empty or whitespace. ID is always
        /// the asset name, so renaming the asset changes the ID that Get looks up.
        /// </summary>
        public string DisplayName => string.IsNullOrWhiteSpace(displayName) ? name : displayName;
        public string ID => name;

        public ItemType type = ItemType.Default;
        public ItemCategory Category => type.GetCategory();
        /// <summary>
        /// White when the registry holds no color for this item's category.
        /// </summary>
        public Color CategoryColor
        {
            get
            {
                if (ItemRegistry.Instance.categoryColors.TryGetValue(Category, out var color))
                    return color;
                return Color.white;
            }
        }

        public Sprite icon = null;

        [SerializeField]
        [Required(typeof(Prop), errorIfNull = false)]
        [FormerlySerializedAs("worldItemPrefab")]
        private GameObject propPrefab;
        /// <summary>
        /// Unity's bool conversion treats an unassigned or destroyed prefab as false, and the
        /// registry's fallback prefab is used then.
        /// </summary>
        public GameObject PropPrefab => propPrefab ? propPrefab : ItemRegistry.FallbackPropPrefab;

        [FormerlySerializedAs("value")]
        [Suffix("$")] public int cost = 10;
        [Suffix("kg")] public float weight = 1f;
        [ShowIf("type", ItemType.Battery)]
        public float energyCapacity = 20f;
        [ShowIf("type", ItemType.MusicDisc)]
        public FMODUnity.EventReference musicEvent;

        /// <summary>
        /// Copied into each new Item by its constructor, so later edits here do not reach items
        /// already built.
        /// </summary>
        [Expand(true)]
        public Item.PropertyCollection defaultProperties = new Item.PropertyCollection();

        [FormerlySerializedAs("advancedProperties")]
        [Expand(true)]
        public AdvancedAttributes advancedAttributes = new AdvancedAttributes();

        /// <summary>
        /// Private and without SerializeField, so Unity does not save it. The cache lives only in
        /// memory and is rebuilt on next access once lost.
        /// </summary>
        private GameObject ghostItemPrefab = null;
        /// <summary>
        /// The first access clones the prop prefab with the hover material. The null test uses
        /// Unity's equality, so a destroyed cache is also rebuilt.
        /// </summary>
        public GameObject GhostItemPrefab
        {
            get
            {
                if (ghostItemPrefab == null)
                    ghostItemPrefab = GenerateGhostItemPrefab(ItemRegistry.HoverGhostMaterial, "HoverGhost");
                return ghostItemPrefab;
            }
        }

        private GameObject proximityGhostItemPrefab = null;
        public GameObject ProximityGhostItemPrefab
        {
            get
            {
                if (proximityGhostItemPrefab == null)
                    proximityGhostItemPrefab = GenerateGhostItemPrefab(ItemRegistry.ProximityGhostMaterial, "ProximityGhost");
                return proximityGhostItemPrefab;
            }
        }

        /// <summary>
        /// Null or empty IDs return null without logging. Unknown IDs log a warning and return
        /// null.
        /// </summary>
        public static ItemDefinition Get(string id)
        {
            if (string.IsNullOrEmpty(id))
                return null;

            if (ItemRegistry.Definitions.TryGetValue(id, out var definition))
                return definition;

            Debug.LogWarning($"ItemDefinition with ID '{id}' not found.");
            return null;
        }

        /// <summary>
        /// Clones the prop and strips it down to a visual shell. Scripts other than text go first
        /// so nothing depends on components removed afterwards. Renderers keep their slot count
        /// but every slot gets the ghost material. Text components are removed together with their
        /// renderer so no text mesh is drawn with the ghost material.
        /// </summary>
        private GameObject GenerateGhostItemPrefab(Material ghostMaterial, string nameAttachment)
        {
            GameObject instance = RuntimePrefabUtility.Clone(PropPrefab, $"{PropPrefab.name}({nameAttachment})");

            // Passing true includes inactive children, so disabled parts are stripped too.
            Component[] monos = instance.GetComponentsInChildren<MonoBehaviour>(true);
            foreach (var mono in monos)
                if (mono is not TMPro.TMP_Text)
                    GameObject.DestroyImmediate(mono);

            // Fetched again after the scripts are gone, so destroyed ones are not in the list.
            Component[] components = instance.GetComponentsInChildren<Component>(true);
            foreach (var component in components)
            {
                if (component is MeshRenderer renderer)
                {
                    // Keeps the slot count so each submesh still has a material: a renderer with 3
                    // slots gets 3 copies of the ghost material.
                    renderer.sharedMaterials =
                        Enumerable.Repeat(ghostMaterial, renderer.sharedMaterials.Length)
                                  .ToArray();
                }
                else if (component is Transform)
                {
                    continue;
                }
                else if (component is MeshFilter)
                {
                    // Transforms and mesh filters stay, so the shell keeps its shape and the
                    // renderers keep their meshes.
                    continue;
                }
                else if (component is TMPro.TMP_Text)
                {
                    var go = component.gameObject;
                    GameObject.DestroyImmediate(component);
                    GameObject.DestroyImmediate(go.GetComponent<MeshRenderer>());
                }
                else
                {
                    // Anything else, such as colliders or renderers that are not MeshRenderer, is
                    // removed.
                    GameObject.DestroyImmediate(component);
                }
            }

            Transform[] transforms = instance.GetComponentsInChildren<Transform>(true);
            foreach (var t in transforms)
            {
                // A transform with no children and no component besides itself is an empty leaf
                // and is deleted.
                if (t.childCount == 0 && t.GetComponents<Component>().Length == 1)
                    GameObject.DestroyImmediate(t.gameObject);
            }

            return instance;
        }

        /// <summary>
        /// Graphics.DrawMesh draws only for the current frame, so this must be called every frame
        /// the ghost should show. PropPrefab must carry a Prop component.
        /// </summary>
        public void RenderGhost(Matrix4x4 matrix, bool hover)
        {
            if (PropPrefab)
            {
                foreach (var renderer in PropPrefab.GetComponent<Prop>().Renderers)
                {
                    var meshFilter = renderer.meshFilter;
                    if (!meshFilter)
                        continue;
                    
                    var mesh = meshFilter.sharedMesh;
                    if (!mesh)
                        continue;

                    // Places each mesh by its transform in the prefab asset, then by the caller's
                    // matrix.
                    Matrix4x4 childMatrix = matrix * meshFilter.transform.localToWorldMatrix;
                    Material ghostMaterial = hover ? ItemRegistry.HoverGhostMaterial : ItemRegistry.ProximityGhostMaterial;

                    for (int i = 0; i < mesh.subMeshCount; i++)
                        Graphics.DrawMesh(mesh, childMatrix, ghostMaterial, 0, null, i);
                    Color outlineColor = hover ? OutlineRenderSettings.HoverGhostLineColor : OutlineRenderSettings.ProximityGhostLineColor;
                    // After the submesh draws, each renderer's mesh is outlined once in the hover
                    // or proximity color.
                    OutlineRenderer.Render(childMatrix, mesh, outlineColor);
                }
            }
        }

        /// <summary>
        /// Reads the assigned prefab directly, so nothing is drawn when it is unset, and the
        /// fallback prefab is not used.
        /// </summary>
        public void DrawPrefabGizmo(Matrix4x4? matrix = null, bool grounded = false)
        {
            if (!propPrefab)
                return;

            var prop = propPrefab.GetComponent<Prop>();
            if (!prop)
                return;

            Matrix4x4 original = Gizmos.matrix;
            if (matrix.HasValue)
                Gizmos.matrix *= matrix.Value;
            // Lifts the prop so its lowest bound sits at origin height: a bounds minimum y of
            // -0.25 shifts it up 0.25.
            if (grounded)
                Gizmos.matrix *= Matrix4x4.Translate(Vector3.up * -prop.Bounds.min.y);

            var prefab = propPrefab;

            if (prefab)
            {
                var filters = prefab.GetComponentsInChildren<MeshFilter>();

                // Root position and rotation without scale. The inverse expresses each filter
                // relative to the root, so the prefab's stored position does not offset the gizmo.
                var objectToWorld = Matrix4x4.TRS(prefab.transform.position, prefab.transform.rotation, Vector3.one);
                var worldToObject = objectToWorld.inverse;

                foreach (var filter in filters)
                {
                    if (filter.sharedMesh == null) continue;

                    Matrix4x4 localToObject = worldToObject * filter.transform.localToWorldMatrix;
                    Gizmos.DrawWireMesh(filter.sharedMesh, localToObject.GetPosition(), localToObject.rotation, localToObject.lossyScale);
                }

                Color prevColor = Gizmos.color;
                // The second pass draws the solid meshes fully transparent, so only the wireframe
                // shows. The previous color is restored afterward.
                Gizmos.color = Color.clear;
                foreach (var filter in filters)
                {
                    if (filter.sharedMesh == null) continue;

                    Matrix4x4 localToObject = worldToObject * filter.transform.localToWorldMatrix;
                    Gizmos.DrawMesh(filter.sharedMesh, localToObject.GetPosition(), localToObject.rotation, localToObject.lossyScale);
                }
                Gizmos.color = prevColor;
            }

            // Restores the caller's gizmo matrix, undoing the multiplications above.
            Gizmos.matrix = original;
        }

        /// <summary>
        /// A missing prefab only logs a warning. A prefab without a Prop logs an error and returns
        /// at once, so the remaining checks are skipped.
        /// </summary>
        public void Validate(out bool hasWarnings, out bool hasErrors)
        {
            hasWarnings = false;
            hasErrors = false;

            if (!propPrefab)
                Debug.LogWarning($"ItemDefinition '{ID}' does not have a Prop Prefab.", this);

            if (propPrefab)
            {
                var prop = propPrefab.GetComponent<Prop>();
                if (!prop)
                {
                    Debug.LogError($"ItemDefinition '{ID}' Prop Prefab does not have a Prop component.", this);
                    hasErrors = true;
                    return;
                }

                // A prop that already names another definition is an error. The message is logged
                // only in play mode, but the flag is set either way.
                if (prop.Item != null && prop.Item.definition && prop.Item.definition != this)
                {
                    if (Application.isPlaying)
                        Debug.LogError($"ItemDefinition '{ID}' Prop Prefab has a different Item assigned: {prop.Item.definition}", this);
                    hasErrors = true;
                }

                // The prop's object name must match the asset name, which is also the ID.
                if (name != prop.name)
                {
                    if (Application.isPlaying)
                        Debug.LogWarning($"ItemDefinition '{ID}' Prop Prefab name does not match the ItemDefinition name. ItemDefinition name: {name}, Prop Prefab name: {prop.name}", this);
                    hasWarnings = true;
                }
            }
        }

        public override string ToString()
        {
            // Uses the raw display name, so a blank one prints as empty parentheses rather than
            // the asset name.
            return $"({displayName})";
        }
    }
}
