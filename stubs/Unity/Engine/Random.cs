// Stand-in for Unity (UnityEngine.Random), written from its callers.
namespace UnityEngine
{
    public static class Random
    {
        private static readonly System.Random Rng = new System.Random();

        public static int Range(int min, int max)
        {
            lock (Rng)
            {
                return max <= min ? min : Rng.Next(min, max);
            }
        }

        public static float Range(float min, float max)
        {
            lock (Rng)
            {
                // Excludes max here; Unity's float Range includes it.
                return min + (float)Rng.NextDouble() * (max - min);
            }
        }
    }
}
