// Stand-in for the Unity engine (not Unity's code): Random, the engine's shared random numbers.
namespace UnityEngine
{
    public static class Random
    {
        private static readonly System.Random rng = new System.Random();

        // A float in [min, max], both ends included.
        public static float Range(float min, float max)
        {
            const int steps = 1 << 24;
            return min + (max - min) * (rng.Next(steps + 1) / (float)steps);
        }

        // An int in [min, max), max excluded; min when the two are equal. Swapped bounds give (max, min].
        public static int Range(int min, int max)
        {
            if (min < max)
            {
                return rng.Next(min, max);
            }
            return min == max ? min : max + 1 + rng.Next(min - max);
        }
    }
}
