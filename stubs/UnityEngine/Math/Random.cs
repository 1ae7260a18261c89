// Stands in for UnityEngine.Random (Unity engine): random numbers, working replacement.
using System;

namespace UnityEngine
{
    public static class Random
    {
        // Uniform in [0, 1], both ends included as in Unity.
        public static float value
        {
            get { return System.Random.Shared.Next(0, 0x1000001) / 16777216f; }
        }

        // min included, max included.
        public static float Range(float minInclusive, float maxInclusive)
        {
            return minInclusive + (maxInclusive - minInclusive) * value;
        }

        // min included, max excluded; equal bounds give min; reversed bounds give (max, min].
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive < maxExclusive)
                return (int)(minInclusive + System.Random.Shared.NextInt64((long)maxExclusive - minInclusive));
            if (minInclusive > maxExclusive)
                return (int)(minInclusive - System.Random.Shared.NextInt64((long)minInclusive - maxExclusive));
            return minInclusive;
        }
    }
}
