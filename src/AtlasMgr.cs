using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Nova.Resource
{
    /// <summary>
    /// Loads a sprite from the bundle that the atlas map gives for an atlas type.
    /// </summary>
    public class AtlasMgr
    {
        private ResMgr resMgr;
        private List<(string name, Image image, string type, AtlasLoadListener listener)> requests = new List<(string, Image, string, AtlasLoadListener)>();

        public AtlasMgr(ResMgr resMgr)
        {
            this.resMgr = resMgr;
        }

        public void GetAtlas(string name, string type, AtlasLoadListener listener, bool isSynLoad)
        {
            GetAtlas(name, null, type, listener, isSynLoad);
        }

        /// <summary>
        /// The sprite goes to the listener if there is one, else onto the image. isSynLoad
        /// requests are served now, the others from Update.
        /// </summary>
        public void GetAtlas(string name, Image image, string type, AtlasLoadListener listener, bool isSynLoad)
        {
            if (isSynLoad)
            {
                Load(name, image, type, listener);
            }
            else
            {
                requests.Add((name, image, type, listener));
            }
        }

        public void Update()
        {
            var ready = requests;
            requests = new List<(string, Image, string, AtlasLoadListener)>();
            foreach (var r in ready)
            {
                Load(r.name, r.image, r.type, r.listener);
            }
        }

        private void Load(string name, Image image, string type, AtlasLoadListener listener)
        {
            resMgr.BundleMgr.GetBundle(resMgr.AtlasMap.GetBundle(type), delegate (string bundle, int errno)
            {
                Sprite sprite = errno == 0 ? resMgr.BundleMgr.GetAssetBundle(bundle).LoadAsset(name, typeof(Sprite)) as Sprite : null;
                if (listener != null)
                {
                    listener.Invoke(name, sprite, errno);
                }
                else if (image != null)
                {
                    image.sprite = sprite;
                }
            });
        }
    }
}
