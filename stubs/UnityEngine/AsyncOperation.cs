// Stand-in for the Unity engine (not the engine itself): operations finish as soon as they start.
namespace UnityEngine
{
    public class AsyncOperation
    {
        public bool isDone = true;
    }
}
