// Stand-in for the Unity engine: Random, the global random number source.
namespace UnityEngine
{
    public static class Random
    {
        static System.Random rng = new System.Random();

        // Restarts the sequence from a seed (tests use it for repeatable runs).
        public static void InitState(int seed)
        {
            rng = new System.Random(seed);
        }

        // 0..1, both ends included.
        public static float value
        {
            get { return (float)(rng.Next(0, (1 << 24) + 1) / (double)(1 << 24)); }
        }

        // min..max, both ends included.
        public static float Range(float min, float max)
        {
            return min + (max - min) * value;
        }

        // min..max-1; min when the range is empty.
        public static int Range(int min, int max)
        {
            return max > min ? rng.Next(min, max) : min;
        }
    }
}
