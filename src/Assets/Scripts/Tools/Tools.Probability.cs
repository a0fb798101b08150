/*
 * Draws a yes-or-no result that is true with a given probability, using one shared System.Random
 * that every caller locks.
 */
namespace Assets.Scripts.Tools
{
    public static partial class Tools
    {
        /// <summary>
        /// System.Random is not thread-safe, so each draw takes a lock on this instance.
        /// </summary>
        private static readonly System.Random ProbabilityRandom = new System.Random();

        /// <summary>
        /// True with the given probability (0..1).
        /// </summary>
        public static bool GetBoolWithProbability(float probability)
        {
            // NextDouble returns a value in [0, 1), so a probability of 0 never gives true and 1
            // always does.
            lock (ProbabilityRandom)
                return ProbabilityRandom.NextDouble() < probability;
        }
    }
}
