// Stand-in for the Unity editor (not the editor itself): an asset is the file at that path.
using System;
using System.IO;

namespace UnityEditor
{
    public class AssetDatabase
    {
        public static UnityEngine.Object LoadAssetAtPath(string assetPath, Type type)
        {
            if (!File.Exists(assetPath))
            {
                return null;
            }
            UnityEngine.Object asset = (UnityEngine.Object)Activator.CreateInstance(type);
            asset.name = Path.GetFileNameWithoutExtension(assetPath);
            return asset;
        }
    }
}
