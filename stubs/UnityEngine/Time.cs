// Stand-in for the Unity engine (not the engine itself): a fixed frame time.
namespace UnityEngine
{
    public class Time
    {
        public static float deltaTime = 0.016f;
    }
}
