/*
 * Keeps one open AssetBundle per name and opens a bundle only once all its dependencies are open.
 * GetBundle recurses over the dependency map and counts outstanding replies. After the last reply
 * it asks the loader for the file, and OpenBundle opens it from the loader's path. Shutdown
 * unloads every bundle and empties the map.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Nova.Resource
{
    /// <summary>
    /// Opens bundles through the loader, their dependencies first, and keeps each one open.
    /// </summary>
    public class BundleMgr
    {
        private ResMgr resMgr;
        /// <summary>
        /// Holds the bundles opened so far, keyed by name; an entry stays until Shutdown.
        /// </summary>
        private Dictionary<string, AssetBundle> bundles = new Dictionary<string, AssetBundle>();

        public BundleMgr(ResMgr resMgr)
        {
            this.resMgr = resMgr;
        }

        public void Start()
        {
        }

        public void Update()
        {
        }

        public void Shutdown()
        {
            foreach (AssetBundle bundle in bundles.Values)
            {
                bundle.Unload(true);
            }
            bundles.Clear();
        }

        /// <summary>
        /// The open bundle, or null.
        /// </summary>
        public AssetBundle GetAssetBundle(string name)
        {
            AssetBundle bundle;
            bundles.TryGetValue(name, out bundle);
            return bundle;
        }

        /// <summary>
        /// Calls listener with 0 once the bundle and its dependencies are open, else with the
        /// first error. Cache and local files are answered before the call returns.
        /// </summary>
        public void GetBundle(string name, BundleLoadListener listener)
        {
            if (string.IsNullOrEmpty(name))
            {
                listener(name, ResLoadStatus.ST_ILLEAGAL_NAME);
                return;
            }
            if (bundles.ContainsKey(name))
            {
                listener(name, 0);
                return;
            }
            string[] deps = resMgr.BundleDepMap.GetDeps(name);
            // Holds one count per dependency plus one for the bundle itself, which the call after
            // the loop releases. The file load therefore cannot start before every dependency has
            // answered, even when all answer synchronously. Example: two deps give 3; the dep
            // replies take it to 2 and then 1, and the final call takes it to 0.
            int pending = deps.Length + 1;
            int depErrno = 0;
            BundleLoadListener onDep = delegate (string dep, int errno)
            {
                if (errno != 0)
                {
                    // Later errors overwrite earlier ones, and any error at all stops the bundle's
                    // own file from being loaded.
                    depErrno = errno;
                }
                if (--pending == 0)
                {
                    if (depErrno != 0)
                    {
                        listener(name, depErrno);
                    }
                    else
                    {
                        resMgr.Loader.LoadRes(name, (res, st) => OpenBundle(name, st, listener));
                    }
                }
            };
            foreach (string dep in deps)
            {
                GetBundle(dep, onDep);
            }
            onDep(name, 0);
        }

        private void OpenBundle(string name, ResLoadStatus st, BundleLoadListener listener)
        {
            if (st.status != ResLoadStatus.ST_OK)
            {
                listener(name, st.status);
                return;
            }
            // Another request may have opened this bundle while the load was pending, so it is not
            // opened twice.
            if (!bundles.ContainsKey(name))
            {
                AssetBundle bundle = AssetBundle.LoadFromFile(resMgr.Loader.GetAssetPath(name));
                if (bundle == null)
                {
                    Debug.LogError("load bundle failed: " + name);
                    listener(name, ResLoadStatus.ST_RES_NOT_EXIST);
                    return;
                }
                bundles.Add(name, bundle);
            }
            listener(name, 0);
        }
    }
}
