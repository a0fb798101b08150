using UnityEngine;

namespace Assets.Scripts.Tools.PathFinding
{
    /// <summary>
    /// Picks places for creatures to walk to: the best of ten random blocks around them by the
    /// creature's liking of the block.
    /// </summary>
    public static class RandomPositionGenerator
    {
        public static Vector3i FindRandomTarget(LivingEntity entity, int horizontalRange, int verticalRange)
        {
            return Find(entity, horizontalRange, verticalRange, Vector3.zero);
        }

        /// <summary>
        /// Only blocks on the side of the given Unity position.
        /// </summary>
        public static Vector3i FindRandomTargetTowards(LivingEntity entity, int horizontalRange, int verticalRange, Vector3 target)
        {
            return Find(entity, horizontalRange, verticalRange, target - entity.Position);
        }

        /// <summary>
        /// Only blocks that satisfy the condition; null when none of the ten does.
        /// </summary>
        public static Vector3i? FindRandomTarget(LivingEntity entity, int horizontalRange, int verticalRange, System.Predicate<Vector3i> condition)
        {
            for (int i = 0; i < 10; i++)
            {
                Vector3i position = Find(entity, horizontalRange, verticalRange, Vector3.zero);
                if (condition(position))
                {
                    return position;
                }
            }
            return null;
        }

        private static Vector3i Find(LivingEntity entity, int horizontalRange, int verticalRange, Vector3 direction)
        {
            Vector3i origin = entity.Position3i;
            Vector3i best = origin;
            float bestWeight = float.MinValue;
            for (int i = 0; i < 10; i++)
            {
                var offset = new Vector3i(Random.Range(-horizontalRange, horizontalRange + 1),
                    Random.Range(-verticalRange, verticalRange + 1), Random.Range(-horizontalRange, horizontalRange + 1));
                if (-offset.x * direction.x + offset.z * direction.z < 0)
                {
                    continue;
                }
                Vector3i position = origin + offset;
                float weight = entity.GetBlockPathWeight(position);
                if (weight > bestWeight)
                {
                    bestWeight = weight;
                    best = position;
                }
            }
            return best;
        }
    }
}
