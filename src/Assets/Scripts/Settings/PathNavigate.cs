/*
 * Plans block paths for one creature with a PathFinder and, each tick, walks it along the current
 * one by handing the next point to its move helper. A path is set by TryMoveToXYZ, TryMoveToEntity
 * or SetPath. OnUpdateNavigation then passes the points already reached and drops the path when
 * the creature is stuck. The tick count and the last checked position link SetPath to that stuck
 * check.
 */
using Assets.Scripts.Tools.PathFinding;
using UnityEngine;

namespace Assets.Scripts.Settings
{
    /// <summary>
    /// Finds paths for a creature within its search range and walks it along the current one. A
    /// creature that has not moved 1.5 blocks in 100 ticks gives the path up.
    /// </summary>
    public class PathNavigate
    {
        private readonly Mob _mob;
        private readonly float _searchRange;
        private readonly PathFinder _finder;
        private float _speed;
        private int _ticks;
        private int _lastCheckTick;
        private Vector3 _lastCheckPosition;

        public PathNavigate(Mob mob, global::Map map, float searchRange)
        {
            _mob = mob;
            _searchRange = searchRange;
            _finder = new PathFinder(map);
        }

        public bool AvoidsWater { get; set; }

        public bool CanPassClosedWoodenDoors { get; set; }

        /// <summary>
        /// Paths stop before the first block under the open sky.
        /// </summary>
        public bool AvoidSun { get; set; }

        public PathEntity CurrentPath { get; private set; }

        public bool NoPath
        {
            get { return CurrentPath == null || CurrentPath.IsFinished; }
        }

        public PathEntity GetPathToXYZ(Vector3i target)
        {
            // The finder needs whole blocks of headroom: a height of 1.8 becomes 2, and any height
            // up to 1 becomes 1.
            _finder.EntityHeight = Mathf.Max(1, Mathf.CeilToInt(_mob.Height));
            _finder.AvoidsWater = AvoidsWater;
            _finder.CanPassClosedWoodenDoors = CanPassClosedWoodenDoors;
            return _finder.FindPath(_mob.Position3i, target, _searchRange);
        }

        public PathEntity GetPathToEntity(Entity entity)
        {
            return GetPathToXYZ(entity.Position3i);
        }

        public bool TryMoveToXYZ(Vector3i target, float speed)
        {
            return SetPath(GetPathToXYZ(target), speed);
        }

        public bool TryMoveToEntity(Entity entity, float speed)
        {
            return SetPath(GetPathToEntity(entity), speed);
        }

        public bool SetPath(PathEntity path, float speed)
        {
            if (path != null && AvoidSun)
            {
                path = RemoveSunnyPath(path);
            }
            // An empty path counts as none, and the method then returns false. A path that
            // RemoveSunnyPath cut at its first point ends up this way.
            CurrentPath = path != null && path.Length > 0 ? path : null;
            _speed = speed;
            // Restarting the stuck check here gives a new path a full 100 ticks before it can be
            // dropped.
            _lastCheckTick = _ticks;
            _lastCheckPosition = _mob.Position;
            return CurrentPath != null;
        }

        public void ClearPathEntity()
        {
            CurrentPath = null;
        }

        public void OnUpdateNavigation()
        {
            _ticks++;
            if (NoPath)
            {
                return;
            }
            FollowPath();
            if (!NoPath)
            {
                // The move helper clears its target after one update, so the target is set again
                // on every tick that a path remains.
                _mob.MoveHelper.SetMoveTo(CurrentPath.CurrentPoint.FeetVec, _speed);
            }
        }

        /// <summary>
        /// Passes the points on the creature's level that it has reached.
        /// </summary>
        private void FollowPath()
        {
            Vector3 position = _mob.Position;
            int level = _mob.Position3i.y;
            // The reach is compared with a squared horizontal distance: it is the squared width,
            // but never below 0.25, which is within half a block. A width of 0.6 gives 0.36, and a
            // width of 0.3 gives 0.25.
            float reach = Mathf.Max(_mob.Width * _mob.Width, 0.25f);
            for (int i = CurrentPath.Index; i < CurrentPath.Length; i++)
            {
                PathPoint point = CurrentPath.GetPoint(i);
                // The scan stops at the first point off the creature's level, so a climb or a drop
                // is walked to rather than skipped. A later point on the same level that has been
                // reached moves Index past the earlier ones.
                if (point.Position.y != level)
                {
                    break;
                }
                Vector3 delta = point.PointVec - position;
                if (delta.x * delta.x + delta.z * delta.z < reach)
                {
                    CurrentPath.Index = i + 1;
                }
            }
            if (_ticks - _lastCheckTick > 100)
            {
                // 2.25 is 1.5 squared: covering less than 1.5 blocks since the last check clears
                // the path.
                if ((position - _lastCheckPosition).sqrMagnitude < 2.25f)
                {
                    ClearPathEntity();
                }
                _lastCheckTick = _ticks;
                _lastCheckPosition = position;
            }
        }

        private PathEntity RemoveSunnyPath(PathEntity path)
        {
            // A creature already standing under the open sky keeps its whole path.
            if (Entity.Map.GetBlockData(_mob.Position3i).SkyLight == LightComputer.MaxLight)
            {
                return path;
            }
            for (int i = 0; i < path.Length; i++)
            {
                if (Entity.Map.GetBlockData(path.GetPoint(i).Position).SkyLight == LightComputer.MaxLight)
                {
                    return path.Truncate(i);
                }
            }
            return path;
        }
    }
}
