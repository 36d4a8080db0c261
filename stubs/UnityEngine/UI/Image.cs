// Stand-in for the Unity engine (not the engine itself): nothing is drawn.
namespace UnityEngine.UI
{
    public class Image
    {
        public bool enabled = true;
        public Sprite sprite;
    }
}
