// Stand-in for Unity's UnityEngine.Random: uniform random numbers with Unity's inclusive float
// range and exclusive int maximum.
using System;

namespace UnityEngine
{
    public sealed class Random
    {
        static System.Random generator = new System.Random();

        internal static void Reseed(int seed) { generator = new System.Random(seed); }

        /// <summary>A number in [0, 1], both ends included.</summary>
        public static float value { get { return (float)(generator.Next(0, 16777217) / 16777216.0); } }

        public static float Range(float min, float max) { return min + (max - min) * value; }

        /// <summary>An int in [min, max); min when max is not greater.</summary>
        public static int Range(int min, int max)
        {
            if (max <= min) return min;
            return generator.Next(min, max);
        }

        public static Vector3 insideUnitSphere
        {
            get
            {
                while (true)
                {
                    Vector3 v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                    if (v.sqrMagnitude <= 1f) return v;
                }
            }
        }
    }
}
