/*
 * Searches the map for a block path from a start to a target with A*. Every visited block is kept
 * in a dictionary of nodes, and the open node with the lowest cost plus distance is expanded next.
 * GetNeighbours decides the moves from a block, using IsPassable and IsStandable to test the
 * walker's body and its footing. The result is built by following parent links back from the node
 * closest to the target.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Tools.PathFinding
{
    /// <summary>
    /// A* search over the map's blocks for a walker of the given height: it walks to a neighbour
    /// block, jumps one block up, or drops up to three blocks down. When the target cannot be
    /// reached the path leads to the nearest block found.
    /// </summary>
    public class PathFinder
    {
        /// <summary>
        /// The search stops after 1000 expanded nodes, so a far or walled-off target ends with the
        /// nearest block found.
        /// </summary>
        private const int MaxNodes = 1000;
        private const int MaxDrop = 3;
        private static readonly Vector3i[] Sides = { new Vector3i(1, 0, 0), new Vector3i(-1, 0, 0), new Vector3i(0, 0, 1), new Vector3i(0, 0, -1) };

        private readonly global::Map _map;

        public PathFinder(global::Map map)
        {
            _map = map;
        }

        public int EntityHeight { get; set; }

        private global::Map Map
        {
            // With no map given, the finder uses Entity.Map instead.
            get { return _map != null ? _map : Entity.Map; }
        }

        public bool AvoidsWater { get; set; }

        public bool CanPassClosedWoodenDoors { get; set; }

        public PathEntity FindPath(Vector3i start, Vector3i target, float maxDistance)
        {
            var nodes = new Dictionary<Vector3i, Node>();
            var open = new List<Node>();
            var first = new Node(start, null, 0f, Distance(start, target));
            nodes[start] = first;
            open.Add(first);
            Node best = first;
            for (int expanded = 0; open.Count > 0 && expanded < MaxNodes; expanded++)
            {
                Node node = open[0];
                // This is a linear scan of the open list; on a tie, the node added earlier wins.
                foreach (Node candidate in open)
                {
                    if (candidate.G + candidate.H < node.G + node.H)
                    {
                        node = candidate;
                    }
                }
                open.Remove(node);
                node.Closed = true;
                // best holds the expanded node closest in a straight line to the target. That node
                // ends the path when the target is not reached.
                if (node.H < best.H)
                {
                    best = node;
                }
                if (node.Position == target)
                {
                    break;
                }
                foreach (Vector3i next in GetNeighbours(node.Position))
                {
                    // Blocks more than maxDistance from the start are never visited: with 16, a
                    // neighbour at squared distance 257 is skipped.
                    if (Vector3i.DistanceSquared(next, start) > maxDistance * maxDistance)
                    {
                        continue;
                    }
                    // A step on the same level costs 1; a jump up, or a drop of any height, costs
                    // 1.5.
                    float g = node.G + (next.y == node.Position.y ? 1f : 1.5f);
                    Node other;
                    if (!nodes.TryGetValue(next, out other))
                    {
                        other = new Node(next, node, g, Distance(next, target));
                        nodes[next] = other;
                        open.Add(other);
                    }
                    else if (!other.Closed && g < other.G)
                    {
                        // Closed nodes keep their cost, while an open node takes the cheaper
                        // route.
                        other.G = g;
                        other.Parent = node;
                    }
                }
            }
            // When no node came closer than the start, there is no path. This also happens when
            // the start is the target.
            if (best == first)
            {
                return null;
            }
            var points = new List<PathPoint>();
            for (Node node = best; node != null; node = node.Parent)
            {
                // Inserting at the front orders the points from the start, which is included, to
                // the end.
                points.Insert(0, new PathPoint(node.Position));
            }
            return new PathEntity(points.ToArray());
        }

        private IEnumerable<Vector3i> GetNeighbours(Vector3i position)
        {
            foreach (Vector3i side in Sides)
            {
                Vector3i next = position + side;
                if (IsPassable(next))
                {
                    // From an open side block, the walker falls to the first standable block at
                    // most three below. A blocked block on the way down ends that side with no
                    // move.
                    for (int drop = 0; drop <= MaxDrop; drop++)
                    {
                        Vector3i below = next + new Vector3i(0, -drop, 0);
                        if (drop > 0 && !IsPassable(below))
                        {
                            break;
                        }
                        if (IsStandable(below))
                        {
                            yield return below;
                            break;
                        }
                    }
                }
                else if (IsPassable(position + Vector3i.Up) && IsStandable(next + Vector3i.Up))
                {
                    // A blocked side is climbed when the walker's body fits one block higher where
                    // it stands and it can stand on top of the side block.
                    yield return next + Vector3i.Up;
                }
            }
        }

        private bool IsStandable(Vector3i position)
        {
            if (!IsPassable(position))
            {
                return false;
            }
            // Footing is a solid block underneath; water and ladders hold the walker without one.
            BlockData ground = Map.GetBlockData(position + Vector3i.Down);
            return ground.IsObstacle || IsWater(Map.GetBlockData(position)) || IsNamed(Map.GetBlockData(position), "Ladder");
        }

        /// <summary>
        /// Whether the walker's body fits in the block and those above it.
        /// </summary>
        private bool IsPassable(Vector3i position)
        {
            // Checks EntityHeight blocks from position upward. Any of these blocks it: a stub, a
            // block below y 1, water when water is avoided, or an obstacle other than a wooden
            // door the walker may pass.
            for (int i = 0; i < EntityHeight; i++)
            {
                BlockData data = Map.GetBlockData(position + new Vector3i(0, i, 0));
                if (data.IsStub || position.y + i < 1 || (AvoidsWater && IsWater(data)) ||
                    (data.IsObstacle && !(CanPassClosedWoodenDoors && IsNamed(data, "Wooden Door"))))
                {
                    return false;
                }
            }
            return true;
        }

        private static bool IsWater(BlockData data)
        {
            return IsNamed(data, "Water");
        }

        private static bool IsNamed(BlockData data, string name)
        {
            Block block = data.Block;
            return block != null && block.Name == name;
        }

        private static float Distance(Vector3i a, Vector3i b)
        {
            return Mathf.Sqrt(Vector3i.DistanceSquared(a, b));
        }

        private class Node
        {
            public Node(Vector3i position, Node parent, float g, float h)
            {
                Position = position;
                Parent = parent;
                G = g;
                H = h;
            }

            public Vector3i Position { get; private set; }

            public Node Parent { get; set; }

            public float G { get; set; }

            public float H { get; private set; }

            public bool Closed { get; set; }
        }
    }
}
