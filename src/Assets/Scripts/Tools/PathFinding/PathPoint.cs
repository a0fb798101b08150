using UnityEngine;

namespace Assets.Scripts.Tools.PathFinding
{
    /// <summary>
    /// A block of a path, in map coordinates.
    /// </summary>
    public class PathPoint
    {
        public PathPoint(Vector3i position)
        {
            Position = position;
        }

        public Vector3i Position { get; private set; }

        /// <summary>
        /// The centre of the block in Unity coordinates.
        /// </summary>
        public Vector3 PointVec
        {
            get { return Vector3i.Map2UnityPosition(Position); }
        }

        /// <summary>
        /// Where the feet of an entity standing in the block are.
        /// </summary>
        public Vector3 FeetVec
        {
            get { return PointVec - new Vector3(0f, 0.5f, 0f); }
        }
    }
}
