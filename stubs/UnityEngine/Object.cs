// Stand-in for the Unity engine (not the engine itself): an asset is only its name.
namespace UnityEngine
{
    public class Object
    {
        public string name = "";
    }
}
