// Stand-in for UnityEngine: Random (seeded game random numbers; thread-safe).
namespace UnityEngine
{
    public static class Random
    {
        private static readonly object Lock = new object();
        private static System.Random _rnd = new System.Random();
        private static int _seed;

        public static int seed
        {
            get { return _seed; }
            set { lock (Lock) { _seed = value; _rnd = new System.Random(value); } }
        }

        public static float value { get { lock (Lock) return (float)_rnd.NextDouble(); } }

        public static int Range(int min, int max)
        {
            lock (Lock)
                return max <= min ? min : _rnd.Next(min, max);
        }

        public static float Range(float min, float max)
        {
            lock (Lock)
                return min + (float)_rnd.NextDouble() * (max - min);
        }
    }
}
