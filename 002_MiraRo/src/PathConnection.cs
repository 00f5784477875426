using System;
using System.Collections.Generic;
using UnityEngine;

namespace MiraRo
{
    /// <summary>
    /// Represents a unique connection between two PathNodes.
    /// </summary>
    public readonly struct PathConnection : IEquatable<PathConnection>
    {
        public readonly PathNode a;
        public readonly PathNode b;
        public readonly int connectionHash;

        public PathConnection(PathNode a, PathNode b)
        {
            this.a = a;
            this.b = b;
            // Hashed once here, so a and b must be non-null when the connection is built.
            connectionHash = GetConnectionHash(a, b);
        }

        public override int GetHashCode()
        {
            return connectionHash;
        }

        /// <summary>
        /// Gets all the unique connections in the provided set of nodes.
        /// </summary>
        /// <param name="nodes">The set of PathNodes to check for connections.</param>
        /// <returns>A list of unique PathConnections.</returns>
        public static List<PathConnection> GetUniqueConnections(List<PathNode> nodes)
        {
            List<PathConnection> uniqueConnections = new List<PathConnection>();

            foreach (PathNode node in nodes)
            {
                // Null nodes and null neighbours are skipped rather than producing connections.
                if (node != null)
                {
                    foreach (PathNode connectedNode in node.connections)
                    {
                        if (connectedNode != null)
                        {
                            // Create a PathConnection for this node and its connection
                            PathConnection connection = new PathConnection(node, connectedNode);

                            // If this connection is unique (not already added in the reverse order), add it to the list
                            if (!uniqueConnections.Contains(connection))
                            {
                                uniqueConnections.Add(connection);
                            }
                        }
                    }
                }
            }

            return uniqueConnections;
        }

        public static int GetConnectionHash(PathNode a, PathNode b)
        {
            int idA = a.GetInstanceID();
            int idB = b.GetInstanceID();
            // Ordering the two IDs makes a-b and b-a hash alike, which keeps the hash consistent
            // with Matches treating either order as equal.
            return idA < idB ? HashCode.Combine(idA, idB) : HashCode.Combine(idB, idA);
        }

        public bool Matches(PathNode a, PathNode b)
        {
            return (this.a == a && this.b == b) || (this.a == b && this.b == a);
        }

        public bool Equals(PathConnection other)
        {
            // Equality ignores end order, matching GetConnectionHash.
            return Matches(other.a, other.b);
        }

        public override bool Equals(object obj)
        {
            if (obj is PathConnection connection)
            {
                return Equals(connection);
            }

            return false;
        }
    }
}
