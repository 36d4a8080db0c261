using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Nova.Resource
{
    /// <summary>
    /// Opens a scene's bundle, starts the scene load and serves the listeners once the engine
    /// reports the level loaded.
    /// </summary>
    public class SceneBundleMgr
    {
        private ResMgr resMgr;
        private List<(string name, SceneLoadListener listener)> waiting = new List<(string, SceneLoadListener)>();

        public SceneBundleMgr(ResMgr resMgr)
        {
            this.resMgr = resMgr;
        }

        public void Start()
        {
        }

        public void Shutdown()
        {
            waiting.Clear();
        }

        /// <summary>
        /// A failed bundle calls listener with {bundle name, errno}. Otherwise the load starts,
        /// Single where NoAdditiveSceneDict holds true for the scene, else Additive, and the
        /// operation goes to ResMgr.AsyncLoadCallback.
        /// </summary>
        public void GetScene(string name, SceneLoadListener listener)
        {
            resMgr.BundleMgr.GetBundle(resMgr.ResIdxMap.GetBundle(name), delegate (string bundle, int errno)
            {
                if (errno != 0)
                {
                    listener(new object[] { bundle, errno });
                    return;
                }
                bool single;
                resMgr.NoAdditiveSceneDict.TryGetValue(name, out single);
                waiting.Add((name, listener));
                AsyncOperation op = SceneManager.LoadSceneAsync(name, single ? LoadSceneMode.Single : LoadSceneMode.Additive);
                resMgr.AsyncLoadCallback?.Invoke(op);
            });
        }

        public void OnLevelLoaded()
        {
            var loaded = new List<(string name, SceneLoadListener listener)>(waiting);
            waiting.Clear();
            foreach (var w in loaded)
            {
                w.listener(new object[] { w.name, 0 });
            }
        }
    }
}
