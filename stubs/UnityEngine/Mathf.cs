// Stand-in for the Unity engine (not the engine itself).
namespace UnityEngine
{
    public class Mathf
    {
        public static int Clamp(int value, int min, int max)
        {
            return System.Math.Clamp(value, min, max);
        }

        public static int Abs(int value)
        {
            return System.Math.Abs(value);
        }
    }
}
