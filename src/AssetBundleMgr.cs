using System.Collections.Generic;
using UnityEngine;

namespace Nova.Resource
{
    /// <summary>
    /// Loads assets from the bundles that BundleMgr opens.
    /// </summary>
    public class AssetBundleMgr
    {
        private ResMgr resMgr;
        private List<(string name, AssetBundleRequest request, AssetLoadListener listener)> requests = new List<(string, AssetBundleRequest, AssetLoadListener)>();

        public AssetBundleMgr(ResMgr resMgr)
        {
            this.resMgr = resMgr;
        }

        public void Start()
        {
        }

        public void Shutdown()
        {
            requests.Clear();
        }

        /// <summary>
        /// The asset, or null when its bundle is not open by the time GetBundle returns or does
        /// not hold it.
        /// </summary>
        public AssetRef LoadAssetSync(string name)
        {
            AssetRef result = null;
            resMgr.BundleMgr.GetBundle(resMgr.ResIdxMap.GetBundle(name), delegate (string bundle, int errno)
            {
                Object asset = errno == 0 ? resMgr.BundleMgr.GetAssetBundle(bundle).LoadAsset(name, typeof(Object)) : null;
                if (asset != null)
                {
                    result = new AssetRef(name, asset);
                }
            });
            return result;
        }

        /// <summary>
        /// Starts the load from the asset's bundle, which ResMgr has opened (bundleLoaded). The
        /// listener is called from Update once the request is done.
        /// </summary>
        public void LoadAssetAsync(string name, AssetLoadListener listener, bool bundleLoaded)
        {
            AssetBundle bundle = resMgr.BundleMgr.GetAssetBundle(resMgr.ResIdxMap.GetBundle(name));
            if (bundle == null)
            {
                listener(new object[] { name, null, ResLoadStatus.ST_RES_NOT_EXIST });
                return;
            }
            requests.Add((name, bundle.LoadAssetAsync(name, typeof(Object)), listener));
        }

        public Object LoadLocalAssetDatabase(string name)
        {
            return UnityEditor.AssetDatabase.LoadAssetAtPath(name, typeof(Object));
        }

        public void Update()
        {
            var done = requests.FindAll(r => r.request.isDone);
            requests.RemoveAll(r => r.request.isDone);
            foreach (var r in done)
            {
                if (r.request.asset != null)
                {
                    r.listener(new object[] { r.name, new AssetRef(r.name, r.request.asset), 0 });
                }
                else
                {
                    r.listener(new object[] { r.name, null, ResLoadStatus.ST_RES_NOT_EXIST });
                }
            }
        }
    }
}
