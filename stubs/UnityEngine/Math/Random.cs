// Stand-in for UnityEngine.Random (Unity engine, absent here); backed by System.Random with a settable seed.
namespace UnityEngine
{
    public static class Random
    {
        static int s_Seed = System.Environment.TickCount;
        static System.Random s_Rng = new System.Random(s_Seed);

        public static int seed
        {
            get { return s_Seed; }
            set
            {
                s_Seed = value;
                s_Rng = new System.Random(value);
            }
        }

        // 0..1, both inclusive.
        public static float value { get { return (float)(s_Rng.Next() / (double)(int.MaxValue - 1)); } }

        // min and max inclusive.
        public static float Range(float min, float max) { return min + (max - min) * value; }
    }
}
