// Stand-in for the Unity engine (not the engine itself): the paths and platform as plain values.
using System.IO;

namespace UnityEngine
{
    public class Application
    {
        public static string streamingAssetsPath = Path.Combine(Directory.GetCurrentDirectory(), "StreamingAssets");
        public static string persistentDataPath = Path.Combine(Directory.GetCurrentDirectory(), "PersistentData");
        public static bool isMobilePlatform = false;
    }
}
