// Stand-in for the Unity engine (not the engine itself).
namespace UnityEngine
{
    public class Random
    {
        private static System.Random random = new System.Random();

        /// <summary>
        /// The integer form: max is exclusive.
        /// </summary>
        public static int Range(int min, int max)
        {
            return random.Next(min, max);
        }
    }
}
