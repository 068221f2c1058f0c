// Stand-in for UnityEngine.Random (Unity 4 engine): pseudo-random numbers.
namespace UnityEngine
{
    public sealed class Random
    {
        static System.Random s_Rng = new System.Random();
        public static float value => (float)s_Rng.NextDouble();
        /// <summary>
        /// Never returns max; Unity's float Range can return max.
        /// </summary>
        public static float Range(float min, float max) => min + (max - min) * (float)s_Rng.NextDouble();
        public static int Range(int min, int max) => max <= min ? min : s_Rng.Next(min, max);
        public static Vector3 insideUnitSphere
        {
            get { Vector3 v; do v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f)); while (v.sqrMagnitude > 1f); return v; }
        }
    }
}
