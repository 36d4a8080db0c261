// Stand-in for the Unity engine (not the engine itself).
namespace UnityEngine
{
    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset;
    }
}
