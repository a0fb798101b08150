using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Settings
{
    /// <summary>
    /// What a creature sees: a clear line through transparent blocks from its eyes to the other
    /// entity's eyes, remembered for the current tick.
    /// </summary>
    public class EntitySenses
    {
        private readonly Mob _mob;
        private readonly HashSet<Entity> _seen = new HashSet<Entity>();
        private readonly HashSet<Entity> _unseen = new HashSet<Entity>();

        public EntitySenses(Mob mob)
        {
            _mob = mob;
        }

        public void ClearSensingCache()
        {
            _seen.Clear();
            _unseen.Clear();
        }

        /// <summary>
        /// Whether the entity is in sight; with limitToSearchRange it must also be within the
        /// creature's search range.
        /// </summary>
        public bool CanSee(Entity entity, bool limitToSearchRange)
        {
            if (limitToSearchRange && (entity.Position - _mob.Position).sqrMagnitude > _mob.SearchRange * _mob.SearchRange)
            {
                return false;
            }
            if (_seen.Contains(entity))
            {
                return true;
            }
            if (_unseen.Contains(entity))
            {
                return false;
            }
            bool seen = HasLineOfSight(entity);
            (seen ? _seen : _unseen).Add(entity);
            return seen;
        }

        private bool HasLineOfSight(Entity entity)
        {
            Vector3 from = _mob.Position + new Vector3(0f, _mob.EyeHeight, 0f);
            Vector3 to = entity.Position + new Vector3(0f, entity.EyeHeight, 0f);
            int steps = Mathf.CeilToInt((to - from).magnitude * 4f);
            for (int i = 1; i < steps; i++)
            {
                if (!Entity.Map.GetBlockData(Vector3i.Unity2MapPosition(Vector3.Lerp(from, to, (float)i / steps))).IsTransparent)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
