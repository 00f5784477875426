/*
 * A graph node in the scene, with a short ID mirrored into its GameObject name and a serialized
 * list of neighbor nodes. Connections are stored per node, so a link is two-way only when both
 * lists hold it, which Connect ensures. Destroyed neighbors are purged whenever a scene loads or
 * unloads. Nodes are looked up by ID by scanning every PathNode in the scene.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEssentials;

namespace MiraRo
{
    public class PathNode : MonoBehaviour
    {
        [SerializeField, EnabledIf(nameof(useCustomName)), CharRestriction(CharRestrictionType.AlphanumericPlusSymbols)]
        private string nodeId;
        [SerializeField] private bool useCustomName;

        [SerializeField]
        public List<PathNode> connections = new();

        public WorldPos Position => new WorldPos(transform.position);
        public string NodeId => nodeId;

        public static PathNode Find(string id)
        {
            // Returns the first case-insensitive match in instance-ID order. It logs an error and
            // returns null when nothing matches.
            var nodes = FindObjectsByType<PathNode>(FindObjectsSortMode.InstanceID);
            foreach (var node in nodes)
                if (node.NodeId.Equals(id, System.StringComparison.OrdinalIgnoreCase))
                    return node;
            Debug.LogError($"Could not find PathNode with ID: {id}");
            return null;
        }

        public void InitializeConnections() // necessary to avoid null references
        {
            // Unity's == treats destroyed objects as null, so this also removes neighbors that
            // were destroyed but are still referenced.
            connections.RemoveAll(c => c == null);
        }
        
        private void Start()
        {
            // Static events, so OnDestroy must unsubscribe or they would keep calling this
            // destroyed component.
            SceneManager.sceneLoaded += OnSceneLoad;
            SceneManager.sceneUnloaded += OnSceneUnload;
        }
        
        private void OnDestroy()
        {
            SceneManager.sceneLoaded -= OnSceneLoad;
            SceneManager.sceneUnloaded -= OnSceneUnload;
        }
        
        private void OnSceneLoad(Scene arg0, LoadSceneMode arg1)
        {
            InitializeConnections();
        }
        
        private void OnSceneUnload(Scene arg0)
        {
            InitializeConnections();
        }

        protected void OnValidate()
        {
            // A blank ID gets a generated one whether or not useCustomName is set.
            if (string.IsNullOrWhiteSpace(nodeId))
                nodeId = GenerateRandomNodeName();
            if (name.Contains('(') && name.Contains(')'))
            {
                // if name has () pattern
                int indexStart = name.IndexOf('(');
                int indexEnd = name.IndexOf(')');
                // Reads the text between the first '(' and the first ')'.
                var idName = name.Substring(indexStart + 1, indexEnd - indexStart - 1);
                if (!idName.Equals(NodeId, System.StringComparison.OrdinalIgnoreCase))
                {
                    // if it was changed, update the name to match the new ID
                    name = name.Substring(0, indexStart) + $"({NodeId})";
                }
            }
            // need to add ID
            else name = $"{name} ({NodeId})";
        }

        protected virtual void OnDrawGizmos()
        {
            if (connections is null) return; // happens when loading scripts / code is updated / DLL is rebuilt
            bool isSelected = UnityEssentials.ComponentExtensions.IsSelectedInEditor(gameObject);
            Gizmos.color = Color.green;
            ExtraGizmos.DrawWireSphere(transform.position, 10f, 4, false, true);
            foreach (var connection in connections)
            {
                if (connection)
                    Gizmos.DrawLine(transform.position, connection.transform.position);
            }
        }

        /// <summary>
        /// Repeated calls are harmless. Returns true only if either list changed, e.g. false when
        /// both nodes already list each other.
        /// </summary>
        public bool Connect(PathNode other)
        {
            if (!other)
                return false;
            bool edited = false;
            if (!connections.Contains(other))
            {
                connections.Add(other);
                edited = true;
            }
            if (!other.connections.Contains(this))
            {
                other.connections.Add(this);
                edited = true;
            }
            return edited;
        }

        /// <summary>
        /// Checks only this node's list, so a link stored only on other returns false.
        /// </summary>
        public bool ConnectsTo(PathNode other)
        {
            if (!other)
                return false;
            if (connections is null)
                return false;
            return connections.Contains(other);
        }

        public static string GenerateRandomNodeName()
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            var result = new System.Text.StringBuilder();
            for (int i = 0; i < 5; i++)
            {
                // Random.Range with ints excludes the maximum, so every index is in 0..35. Five
                // characters give 36^5 possible IDs.
                result.Append(chars[Random.Range(0, chars.Length)]);
            }
            return result.ToString();
        }
    }
}
