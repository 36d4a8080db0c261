// Stand-in for the Unity engine (not the engine itself): a bundle file is plain text naming its
// assets one a line, and an asset is an object of the asked type named after it.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        private HashSet<string> assets = new HashSet<string>();

        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path))
            {
                return null;
            }
            AssetBundle bundle = new AssetBundle();
            bundle.name = Path.GetFileName(path);
            foreach (string line in File.ReadAllLines(path))
            {
                bundle.assets.Add(line.Trim());
            }
            return bundle;
        }

        public Object LoadAsset(string name, Type type)
        {
            if (!assets.Contains(name))
            {
                return null;
            }
            Object asset = (Object)Activator.CreateInstance(type);
            asset.name = name;
            return asset;
        }

        public AssetBundleRequest LoadAssetAsync(string name, Type type)
        {
            AssetBundleRequest request = new AssetBundleRequest();
            request.asset = LoadAsset(name, type);
            return request;
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            assets.Clear();
        }
    }
}
