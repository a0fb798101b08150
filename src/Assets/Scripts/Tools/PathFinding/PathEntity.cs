/*
 * Holds the points of one found path and the index of the next point to reach. PathNavigate moves
 * Index forward as points are reached.
 */
namespace Assets.Scripts.Tools.PathFinding
{
    /// <summary>
    /// A found path and how far along it the entity is.
    /// </summary>
    public class PathEntity
    {
        private readonly PathPoint[] _points;

        public PathEntity(PathPoint[] points)
        {
            _points = points;
        }

        /// <summary>
        /// Index may reach Length, and IsFinished and CurrentPoint then treat the path as walked.
        /// </summary>
        public int Index { get; set; }

        public int Length
        {
            get { return _points.Length; }
        }

        public bool IsFinished
        {
            get { return Index >= _points.Length; }
        }

        public PathPoint FinalPathPoint
        {
            get { return _points.Length > 0 ? _points[_points.Length - 1] : null; }
        }

        public PathPoint CurrentPoint
        {
            get { return IsFinished ? null : _points[Index]; }
        }

        public PathPoint GetPoint(int index)
        {
            return _points[index];
        }

        /// <summary>
        /// Ends the path before the point.
        /// </summary>
        public PathEntity Truncate(int length)
        {
            // Keeps the first length points in a new path whose Index starts at 0. Truncate(0)
            // gives an empty path.
            var points = new PathPoint[length];
            System.Array.Copy(_points, points, length);
            return new PathEntity(points);
        }
    }
}
