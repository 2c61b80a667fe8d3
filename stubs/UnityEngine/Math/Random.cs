// Stand-in for the engine's Random (UnityEngine.Random): seeded pseudo-random numbers (fixed seed 0, so runs repeat exactly).
using System;

namespace UnityEngine
{
    public static class Random
    {
        static System.Random rng = new System.Random(0);

        /// <summary>
        /// InitState swaps in a new System.Random, so a given seed yields other numbers here than
        /// the same seed gives in Unity, whose generator is a different algorithm.
        /// </summary>
        public static void InitState(int seed) { rng = new System.Random(seed); }

        // 0..1 inclusive of both ends.
        public static float value { get { return rng.Next(0x1000001) / 16777216f; } }

        // Inclusive of both ends.
        public static float Range(float min, float max)
        {
            float t = value;
            return t * max + (1f - t) * min;
        }

        // Excludes max; returns min when max <= min.
        public static int Range(int min, int max) { return max > min ? rng.Next(min, max) : min; }

        public static Vector3 onUnitSphere
        {
            get
            {
                double z = 2.0 * rng.NextDouble() - 1.0, phi = 2.0 * Math.PI * rng.NextDouble(), r = Math.Sqrt(1.0 - z * z);
                return new Vector3((float)(r * Math.Cos(phi)), (float)(r * Math.Sin(phi)), (float)z);
            }
        }

        public static Vector3 insideUnitSphere { get { Vector3 d = onUnitSphere; return d * (float)Math.Pow(rng.NextDouble(), 1.0 / 3.0); } }

        public static Vector2 insideUnitCircle
        {
            get
            {
                double r = Math.Sqrt(rng.NextDouble()), phi = 2.0 * Math.PI * rng.NextDouble();
                return new Vector2((float)(r * Math.Cos(phi)), (float)(r * Math.Sin(phi)));
            }
        }

        public static Quaternion rotation { get { return rotationUniform; } }

        // Uniformly distributed rotation (Shoemake's method).
        public static Quaternion rotationUniform
        {
            get
            {
                double u1 = rng.NextDouble(), u2 = 2.0 * Math.PI * rng.NextDouble(), u3 = 2.0 * Math.PI * rng.NextDouble();
                double a = Math.Sqrt(1.0 - u1), b = Math.Sqrt(u1);
                return new Quaternion((float)(a * Math.Sin(u2)), (float)(a * Math.Cos(u2)), (float)(b * Math.Sin(u3)), (float)(b * Math.Cos(u3)));
            }
        }

        public static Color ColorHSV() { return ColorHSV(0f, 1f, 0f, 1f, 0f, 1f); }

        public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax, float valueMin, float valueMax)
        {
            float h = Mathf.Lerp(hueMin, hueMax, value), s = Mathf.Lerp(saturationMin, saturationMax, value), v = Mathf.Lerp(valueMin, valueMax, value);
            return Color.HSVToRGB(h, s, v);
        }
    }
}
