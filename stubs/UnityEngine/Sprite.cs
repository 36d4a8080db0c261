// Stand-in for the Unity engine (not the engine itself).
namespace UnityEngine
{
    public class Sprite : Object
    {
    }
}
