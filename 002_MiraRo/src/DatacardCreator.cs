/*
 * Spawns a datacard prop at this object's position and rotation when the scene starts. It stamps
 * the prop with the indices of the configured checkpoints and, when one is assigned, the index of
 * the source checkpoint.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MiraRo
{
    public class DatacardCreator : MonoBehaviour
    {
        [SerializeField] private CheckpointNode sourceCheckpoint;
        [SerializeField] private List<CheckpointNode> checkpointNodes = new();
        [SerializeField] private ItemDefinition datacardItem;

        /// <summary>
        /// Joins the indices of the non-null checkpoints with commas, so nodes with indices 3 and 7
        /// give "3,7". A null list gives an empty string.
        /// </summary>
        private string CreateStringProperty()
        {
            if (checkpointNodes == null) return "";

            return string.Join(",", checkpointNodes
                .Where(cp => cp != null)
                .Select(cp => cp.Index));
        }

        void Start()
        {
            if (checkpointNodes.Count == 0)
            {
                Debug.LogWarning("Keine Checkpoints definiert!");
                return;
            }

            var propertyString = CreateStringProperty();

            var instance = Instantiate(datacardItem.PropPrefab, transform.position, transform.rotation);
            var prop = instance.GetComponent<Prop>();

            prop.Item.properties.SetString("availableCheckpoints", propertyString);

            if (sourceCheckpoint)
                prop.Item.properties.SetInt("sourceCheckpoint", sourceCheckpoint.Index);
        }
    }
}
