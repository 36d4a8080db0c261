/*
 * Central resource service that starts a loader and a set of bundle, asset, scene, avatar and
 * atlas managers. Once the loader is ready it downloads and parses four index files, then reports
 * ready through Status. Update must be called every frame: it advances that status machine, ticks
 * the loader and the bundle, asset, atlas and avatar managers, and dispatches finished bundle
 * loads. Async asset and scene requests are grouped by the bundle that holds them, so one bundle
 * load answers all pending requests for it. Asset results are queued under a lock and handed out
 * in the next Update, while scene results are handed out as soon as the bundle callback runs.
 */
using Nova;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Nova.Resource
{
    public class ResMgr : Singleton<ResMgr>
    {
        /// <summary>
        /// These maps are filled by the parse callbacks from the downloaded index files; idxMap is
        /// how asset and scene names are turned into bundle names.
        /// </summary>
        private BundleDepMap depMap;
        private ResIdxMap idxMap;
        private ResIdxMap atlasMap;
        private ResMetMap metMap;
        private ResLoader loader;
        private BundleMgr bundleMgr;
        private AssetBundleMgr assetMgr;
        private SceneBundleMgr scnMgr;
        private AvatarBundleMgr avatarMgr;
        private AtlasMgr atlasMgr;
        /// <summary>
        /// Pending async asset requests, keyed by bundle name, then asset name, then the listeners
        /// waiting for that asset. An entry exists from the first request for a bundle until
        /// DispatchBundles hands out its result.
        /// </summary>
        private Dictionary<string, Dictionary<string, List<AssetLoadListener>>> asyncAssetMap = new Dictionary<string, Dictionary<string, List<AssetLoadListener>>>();
        /// <summary>
        /// Same grouping for async scene requests; OnLoadSceneBundle removes the entries.
        /// </summary>
        private Dictionary<string, Dictionary<string, List<SceneLoadListener>>> asyncSceneMap = new Dictionary<string, Dictionary<string, List<SceneLoadListener>>>();
        /// <summary>
        /// Set only by the GetSceneAsync call that starts a bundle load; this class only stores it
        /// and exposes it through AsyncLoadCallback.
        /// </summary>
        private System.Action<AsyncOperation> asyncLoadCallback;
        private Dictionary<string, bool> noAdditiveSceneDict = new Dictionary<string, bool>();
        private ResVersion ver;
        private long gc_timer;
        /// <summary>
        /// Each flag is set by its parse callback, or by Update when the matching file path is
        /// empty. All four must be true before Status becomes ready.
        /// </summary>
        private bool asset_map_loaded;
        private bool atlas_map_loaded;
        private bool bundle_map_loaded;
        private bool bundle_met_loaded;
        /// <summary>
        /// Guards loadedBundlesTemp and loadedBundles: OnLoadBundle appends under it and
        /// DispatchBundles drains under it.
        /// </summary>
        private object loadBundleSyncRoot = new object();
        private List<LoadedBundleInfo> loadedBundles = new List<LoadedBundleInfo>();
        /// <summary>
        /// Inbox for bundle results from OnLoadBundle; its items move to loadedBundles before they
        /// are dispatched.
        /// </summary>
        private List<LoadedBundleInfo> loadedBundlesTemp = new List<LoadedBundleInfo>();
        private string asset_map_file = "";
        private string atlas_map_file = "";
        private string bundle_map_file = "";
        private string bundle_met_file = "";

        public Action<AsyncOperation> AsyncLoadCallback
        {
            get
            {
                return this.asyncLoadCallback;
            }
            set
            {
                this.asyncLoadCallback = value;
            }
        }

        public Dictionary<string, bool> NoAdditiveSceneDict
        {
            get
            {
                return this.noAdditiveSceneDict;
            }
            set
            {
                this.noAdditiveSceneDict = value;
            }
        }

        public ResVersion Ver => this.ver;

        public BundleDepMap BundleDepMap => this.depMap;

        public ResIdxMap ResIdxMap => this.idxMap;

        public ResIdxMap AtlasMap => this.atlasMap;

        public ResMetMap ResMetMap => this.metMap;

        public ResLoader Loader => this.loader;

        public BundleMgr BundleMgr => this.bundleMgr;

        public AssetBundleMgr AssetBundleMgr => this.assetMgr;

        public SceneBundleMgr SceneBundleMgr => this.scnMgr;

        public AvatarBundleMgr AvatarBundleMgr => this.avatarMgr;

        public AtlasMgr AtlasMgr => this.atlasMgr;

        /// <summary>
        /// Start sets it to waiting, Update moves it to downloading and then ready, and the loader
        /// check or a failing parse callback sets a negative code.
        /// </summary>
        public int Status { get; private set; }

        public bool IsReady => this.Status == ResMgrStatus.ST_READY;

        /// <summary>
        /// Waiting and downloading are positive values, so during startup IsReady and IsError are
        /// both false.
        /// </summary>
        public bool IsError => this.Status < ResMgrStatus.ST_READY;

        /// <summary>
        /// Shared by every timing block in Update, so each block resets it before starting.
        /// </summary>
        private System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();

        /// <summary>
        /// The five managers are built with this instance as their owner; the maps stay empty until
        /// the index files are parsed.
        /// </summary>
        public ResMgr()
        {
            this.ver = new ResVersion();
            this.depMap = new BundleDepMap();
            this.idxMap = new ResIdxMap();
            this.atlasMap = new ResIdxMap();
            this.metMap = new ResMetMap();
            this.loader = new ResLoader();
            this.bundleMgr = new BundleMgr(this);
            this.assetMgr = new AssetBundleMgr(this);
            this.scnMgr = new SceneBundleMgr(this);
            this.avatarMgr = new AvatarBundleMgr(this);
            this.atlasMgr = new AtlasMgr(this);
        }

        /// <summary>
        /// A null config only logs and leaves Status and all subsystems untouched. Otherwise it
        /// records the four index paths, with the config's atlas_met_file becoming the atlas map
        /// path. It then enters the waiting state and starts the loader, both index maps and four
        /// of the managers. The files themselves are requested later, by Update.
        /// </summary>
        public void Start(ResMgrConfig conf)
        {
            if (conf == null)
            {
                HDebug.LogError("res mgr config is null");
            }
            else
            {
                this.asset_map_file = conf.asset_map_file;
                this.bundle_map_file = conf.bundle_map_file;
                this.bundle_met_file = conf.bundle_met_file;
                this.atlas_map_file = conf.atlas_met_file;
                this.Status = ResMgrStatus.ST_WAITING;
                this.loader.Start(conf.loaderConf);
                this.idxMap.Start();
                this.atlasMap.Start();
                this.bundleMgr.Start();
                this.assetMgr.Start();
                this.scnMgr.Start();
                this.avatarMgr.Start();
            }
        }

        /// <summary>
        /// Drops pending async requests, so their listeners are never called. It then clears the
        /// maps and shuts down the managers, with the loader last.
        /// </summary>
        public void Shutdown()
        {
            this.asyncAssetMap.Clear();
            this.asyncSceneMap.Clear();
            this.idxMap.Clear();
            this.atlasMap.Clear();
            this.depMap.Clear();
            this.bundleMgr.Shutdown();
            this.assetMgr.Shutdown();
            this.scnMgr.Shutdown();
            this.avatarMgr.Shutdown();
            this.loader.Shutdown();
        }

        /// <summary>
        /// Clears the loader, reloads its cache index, then requests the four index files again.
        /// Each callback parses into the same maps and sets its loaded flag.
        /// </summary>
        public void ReloadResIdx()
        {
            this.loader.Clear();
            this.loader.LoadCacheIndex();
            this.LoadIdxFile(this.bundle_map_file, new ResLoadCallback(this.OnLoadBundleMap));
            this.LoadIdxFile(this.asset_map_file, new ResLoadCallback(this.OnLoadAssetMap));
            this.LoadIdxFile(this.bundle_met_file, new ResLoadCallback(this.OnLoadBundleMet));
            this.LoadIdxFile(this.atlas_map_file, new ResLoadCallback(this.OnLoadAtlasMap));
        }

        /// <summary>
        /// Per-frame tick. The waiting state lasts until the loader is ready or in error; the
        /// downloading state ends once all four flags are set. After the state check, each
        /// subsystem Update runs inside its own try/catch, so an exception in one is logged and the
        /// rest still run. Any step slower than 60 ms is logged. DispatchBundles runs last and
        /// outside any try.
        /// </summary>
        public void Update()
        {
            if (this.Status == ResMgrStatus.ST_WAITING)
            {
                if (this.loader.IsReady)
                {
                    // An empty path means that index is not used, so it counts as loaded. Example:
                    // with only asset_map_file set, three flags are true here, the else branch
                    // runs, and only the asset map is requested because LoadIdxFile skips empty
                    // paths.
                    if (string.IsNullOrEmpty(this.asset_map_file))
                    {
                        this.asset_map_loaded = true;
                    }
                    if (string.IsNullOrEmpty(this.bundle_map_file))
                    {
                        this.bundle_map_loaded = true;
                    }
                    if (string.IsNullOrEmpty(this.bundle_met_file))
                    {
                        this.bundle_met_loaded = true;
                    }
                    if (string.IsNullOrEmpty(this.atlas_map_file))
                    {
                        this.atlas_map_loaded = true;
                    }
                    // With all four paths empty, this goes straight from waiting to ready without
                    // any download.
                    if (this.asset_map_loaded && this.bundle_map_loaded && this.bundle_met_loaded && this.atlas_map_loaded)
                    {
                        this.Status = ResMgrStatus.ST_READY;
                    }
                    else
                    {
                        // State 2 waits for the four parse callbacks. A failing callback sets a
                        // negative Status instead, so this state can also end in an error. It is
                        // set first, since the loader answers cache and local files at once.
                        this.Status = ResMgrStatus.ST_DOWNLOADING_MAP;
                        this.LoadIdxFile(this.bundle_map_file, new ResLoadCallback(this.OnLoadBundleMap));
                        this.LoadIdxFile(this.asset_map_file, new ResLoadCallback(this.OnLoadAssetMap));
                        this.LoadIdxFile(this.bundle_met_file, new ResLoadCallback(this.OnLoadBundleMet));
                        this.LoadIdxFile(this.atlas_map_file, new ResLoadCallback(this.OnLoadAtlasMap));
                    }
                }
                else if (this.loader.IsError)
                {
                    this.Status = ResMgrStatus.ST_RES_LOADER_ERROR;
                }
            }
            else if (this.Status == ResMgrStatus.ST_DOWNLOADING_MAP && this.asset_map_loaded && this.bundle_map_loaded && this.bundle_met_loaded && this.atlas_map_loaded)
            {
                this.Status = ResMgrStatus.ST_READY;
            }
            this.GC_Res();
            try
            {
                this.sw.Reset();
                this.sw.Start();
                this.loader.Update();
                this.sw.Stop();
                if (this.sw.ElapsedMilliseconds > 60)
                {
                    Debug.Log("loader time: " + sw.ElapsedMilliseconds.ToString());
                }
            }
            catch (System.Exception e)
            {
                Debug.LogError("loader.Update execption: " + e.Message);
            }

            try
            {
                this.sw.Reset();
                this.sw.Start();
                this.bundleMgr.Update();
                this.sw.Stop();
                if (this.sw.ElapsedMilliseconds > 60)
                {
                    Debug.Log("bundle mgr time: " + sw.ElapsedMilliseconds.ToString());
                }
            }
            catch(System.Exception e)
            {
                Debug.LogError("bundleMgr.Update execption : " + e.Message);
            }

            try
            {
                this.sw.Reset();
                this.sw.Start();
                this.assetMgr.Update();
                this.sw.Stop();
                if (this.sw.ElapsedMilliseconds > 60)
                {
                    Debug.Log("asset mgr time: " + sw.ElapsedMilliseconds.ToString());
                }
            }
            catch (System.Exception e)
            {
                Debug.LogError("assetMgr.Update execption : " + e.Message);
            }

            try
            {
                this.sw.Reset();
                this.sw.Start();
                this.atlasMgr.Update();
                this.sw.Stop();
                if (this.sw.ElapsedMilliseconds > 60)
                {
                    Debug.Log("atlas mgr time: " + sw.ElapsedMilliseconds.ToString());
                }
            }
            catch (System.Exception e)
            {
                Debug.LogError("atlasMgr.Update execption : " + e.Message);
            }

            try
            {
                this.sw.Reset();
                this.sw.Start();
                this.avatarMgr.Update();
                this.sw.Stop();
                if (this.sw.ElapsedMilliseconds > 60)
                {
                    Debug.Log("asset mgr time: " + sw.ElapsedMilliseconds.ToString());
                }
            }
            catch (System.Exception e)
            {
                Debug.LogError("avatarMgr.Update execption : " + e.Message);
            }

            this.sw.Reset();
            this.sw.Start();
            this.DispatchBundles();
            this.sw.Stop();
            if (this.sw.ElapsedMilliseconds > 60)
            {
                Debug.Log("dispatch bundle time: " + sw.ElapsedMilliseconds.ToString());
            }
        }

        /// <summary>
        /// Checks only that the asset index names a bundle for this asset; nothing is loaded.
        /// </summary>
        public bool IsContainBundle(string name)
        {
            var bundle = this.ResIdxMap.GetBundle(name);
            if (string.IsNullOrEmpty(bundle))
            {
                Debug.LogWarning("no bundle for asset: " + name);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Before ready the request is dropped and the listener is never called.
        /// </summary>
        public void GetBundle(string name, BundleLoadListener listener)
        {
            if (!this.IsReady)
            {
                return;
            }
            this.bundleMgr.GetBundle(name, listener);
        }

        /// <summary>
        /// Only the first request for a bundle starts a load; later requests for the same asset or
        /// another asset in that bundle are appended and answered together. Example: assets A and B
        /// in bundle X, both requested before X arrives, give one GetBundle(X) and the entry X to
        /// {A:[l1], B:[l2]}. When not ready, for an empty name or for an unmapped asset it returns
        /// without calling the listener.
        /// </summary>
        public void GetAssetAsync(string name, AssetLoadListener listener)
        {
            if (!this.IsReady)
            {
                return;
            }
            if (string.IsNullOrEmpty(name))
            {
                Debug.LogWarning("invalid asset name" + name);
                return;
            }
            var bundle = this.ResIdxMap.GetBundle(name);
            if (string.IsNullOrEmpty(bundle))
            {
                Debug.LogWarning("no bundle for asset: " + name);
                return;
            }
            if (this.asyncAssetMap.ContainsKey(bundle))
            {
                var data = this.asyncAssetMap[bundle];
                if (data.ContainsKey(name))
                {
                    data[name].Add(listener);
                }
                else
                {
                    var l = new List<AssetLoadListener>();
                    l.Add(listener);
                    data.Add(name, l);
                }
            }
            else
            {
                var l = new List<AssetLoadListener>();
                l.Add(listener);
                var d = new Dictionary<string, List<AssetLoadListener>>();
                d.Add(name, l);
                this.asyncAssetMap.Add(bundle, d);
                this.bundleMgr.GetBundle(bundle, new BundleLoadListener(this.OnLoadBundle));
            }
        }

        /// <summary>
        /// Skips the ready check and the bundle index, going straight to the asset manager's local
        /// asset database lookup.
        /// </summary>
        public UnityEngine.Object LoadFromLocalAssetDatabase(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                UnityEngine.Debug.LogWarning("invalid asset name" + name);
                return null;
            }
            return this.assetMgr.LoadLocalAssetDatabase(name);
        }

        /// <summary>
        /// Synchronous form of GetAssetAsync. It returns null when not ready, for an empty name or
        /// for an asset with no bundle; otherwise it returns whatever the asset manager returns.
        /// </summary>
        public AssetRef LoadAsset(string name)
        {
            if (!this.IsReady)
            {
                return null;
            }
            if (string.IsNullOrEmpty(name))
            {
                Debug.LogWarning("invalid asset name" + name);
                return null;
            }
            var bundle = this.ResIdxMap.GetBundle(name);
            if (string.IsNullOrEmpty(bundle))
            {
                Debug.LogWarning("no bundle for asset: " + name);
                return null;
            }
            return this.assetMgr.LoadAssetSync(name);
        }

        /// <summary>
        /// Iterator method that yields one frame at a time until ready and then forwards the
        /// request, so it has an effect only when something iterates it, such as StartCoroutine.
        /// </summary>
        public System.Collections.IEnumerator GetAtlasAsync(string name, string type, AtlasLoadListener listener, bool isSynLoad = false)
        {
            while (!this.IsReady)
            {
                yield return 0;
            }
            this.atlasMgr.GetAtlas(name, type, listener, isSynLoad);
        }

        /// <summary>
        /// Forwards without a ready check; GetAtlasAsync is the variant that waits.
        /// </summary>
        public void GetAtlasAsyncReady(string name, string type, AtlasLoadListener listener, bool isSynLoad = false)
        {
            this.atlasMgr.GetAtlas(name, type, listener, isSynLoad);
        }

        /// <summary>
        /// The synchronous path passes no listener. The async path hides the image while loading;
        /// the callback then restores its earlier enabled state and assigns the result as a Sprite,
        /// which is null when the loaded object is not a Sprite.
        /// </summary>
        public void GetImageAtlasAsync(string name, UnityEngine.UI.Image image, string type, bool isSynLoad = false)
        {
            if (isSynLoad)
            {
                this.atlasMgr.GetAtlas(name, image, type, null, isSynLoad);
            }
            else {
                bool isEnable = image.enabled;
                image.enabled = false;
                this.atlasMgr.GetAtlas(name, image, type, new AtlasLoadListener(OnAssetLoaded, delegate (string callbackname, UnityEngine.Object spriteAsset, int error)
                {
                    image.enabled = isEnable;
                    image.sprite = spriteAsset as Sprite;
                }), isSynLoad);
            }
        }

        private void OnAssetLoaded(string name, UnityEngine.Object spriteAsset, int error)
        {
        }

        /// <summary>
        /// Grouped like GetAssetAsync but keyed on the scene's bundle. Only the call that starts
        /// the bundle load stores asyncOpCallBack, replacing the shared field; callers that join a
        /// pending load leave it unchanged.
        /// </summary>
        public void GetSceneAsync(string name, SceneLoadListener listener, System.Action<AsyncOperation> asyncOpCallBack = null)
        {
            if (!this.IsReady)
            {
                return;
            }
            if (string.IsNullOrEmpty(name))
            {
                UnityEngine.Debug.LogWarning("invalid scene name");
                return;
            }
            var bundle = this.ResIdxMap.GetBundle(name);
            if (string.IsNullOrEmpty(bundle))
            {
                UnityEngine.Debug.LogWarning("no bundle for scene: " + name);
                return;
            }
            if (this.asyncSceneMap.ContainsKey(bundle))
            {
                var data = this.asyncSceneMap[bundle];
                if (data.ContainsKey(name))
                {
                    data[name].Add(listener);
                }
                else
                {
                    var l = new List<SceneLoadListener>();
                    l.Add(listener);
                    data.Add(name, l);
                }
            }
            else
            {
                var l = new List<SceneLoadListener>();
                l.Add(listener);
                var d = new Dictionary<string, List<SceneLoadListener>>();
                d.Add(name, l);
                this.asyncSceneMap.Add(bundle, d);
                this.asyncLoadCallback = asyncOpCallBack;
                this.bundleMgr.GetBundle(bundle, new BundleLoadListener(this.OnLoadSceneBundle));
            }
        }

        /// <summary>
        /// Goes straight to the scene manager, without the bundle grouping of GetSceneAsync.
        /// </summary>
        public void GetScene(string name, SceneLoadListener listener)
        {
            if (!this.IsReady)
            {
                return;
            }
            this.scnMgr.GetScene(name, listener);
        }

        public void OnLevelLoaded()
        {
            this.scnMgr.OnLevelLoaded();
        }

        /// <summary>
        /// Same forwarding as OnLevelLoaded, exposed only within the assembly.
        /// </summary>
        internal void OnLevelLoadFinish()
        {
            this.scnMgr.OnLevelLoaded();
        }

        /// <summary>
        /// Only records the result under the lock; the listeners are served by DispatchBundles in
        /// the next Update.
        /// </summary>
        private void OnLoadBundle(string name, int errno)
        {
            lock (this.loadBundleSyncRoot)
            {
                this.loadedBundlesTemp.Add(new LoadedBundleInfo(name, errno));
            }
        }

        /// <summary>
        /// Unlike asset results, this is served at once, without the lock or queue. On success each
        /// waiting listener is passed to the scene manager with its scene name; on failure each
        /// gets an array of the bundle name and error code. The entry is removed afterwards, so a
        /// later request starts a fresh bundle load.
        /// </summary>
        private void OnLoadSceneBundle(string name, int errno)
        {
            if (!this.asyncSceneMap.ContainsKey(name))
            {
                HDebug.LogError("unknown bundle: " + name);
                return;
            }
            var d = this.asyncSceneMap[name];
            foreach (var key in d.Keys)
            {
                var l = d[key];
                foreach (var listener in l)
                {
                    if (errno == 0)
                    {
                        this.scnMgr.GetScene(key, listener);
                    }
                    else
                    {
                        listener(new object[] { name, errno });
                    }
                }
            }
            this.asyncSceneMap.Remove(name);
        }

        /// <summary>
        /// Requests one index file. An empty path means the file is not used, so it is skipped.
        /// </summary>
        private void LoadIdxFile(string file, ResLoadCallback callback)
        {
            if (!string.IsNullOrEmpty(file))
            {
                this.loader.LoadRes(file, callback);
            }
        }

        private void GC_Res()
        {
            this.gc_timer += (long)(Time.deltaTime * 1000);
            if (this.gc_timer > 600000)
            {
                this.gc_timer = 0;
            }
        }

        /// <summary>
        /// On success the downloaded file at st.res_path is read synchronously and parsed, and the
        /// flag lets Update reach ready. On failure Status turns negative, which blocks the move to
        /// ready. The other three parse callbacks follow the same pattern.
        /// </summary>
        private void OnLoadBundleMap(string name, ResLoadStatus st)
        {
            if (st.status == ResLoadStatus.ST_OK)
            {
                var text = System.IO.File.ReadAllText(st.res_path);
                this.depMap.Parse(text);
                this.bundle_map_loaded = true;
            }
            else
            {
                this.Status = ResMgrStatus.ST_LOAD_BUNDLE_MAP_ERROR;
            }
        }

        private void OnLoadAssetMap(string name, ResLoadStatus st)
        {
            if (st.status == ResLoadStatus.ST_OK)
            {
                var text = System.IO.File.ReadAllText(st.res_path);
                this.idxMap.Parse(text);
                this.asset_map_loaded = true;
            }
            else
            {
                this.Status = ResMgrStatus.ST_LOAD_ASSET_MAP_ERROR;
            }
        }

        private void OnLoadAtlasMap(string name, ResLoadStatus st)
        {
            if (st.status == ResLoadStatus.ST_OK)
            {
                var text = System.IO.File.ReadAllText(st.res_path);
                this.atlasMap.Parse(text);
                this.atlas_map_loaded = true;
            }
            else
            {
                this.Status = ResMgrStatus.ST_LOAD_ATLAS_MAP_ERROR;
            }
        }

        private void OnLoadBundleMet(string name, ResLoadStatus st)
        {
            if (st.status == ResLoadStatus.ST_OK)
            {
                var text = System.IO.File.ReadAllText(st.res_path);
                this.metMap.Parse(text);
                this.bundle_met_loaded = true;
            }
            else
            {
                this.Status = -2;
            }
        }

        /// <summary>
        /// Moves queued results from the inbox into loadedBundles, then serves the listeners
        /// waiting on each bundle. A listener gets the asset loaded through the asset manager only
        /// when the bundle reported error 0 and the loader is ready. Otherwise it gets an array of
        /// the bundle name, null and the error code. The bundle's entry is then removed.
        /// </summary>
        private void DispatchBundles()
        {
            lock (this.loadBundleSyncRoot)
            {
                if (this.loadedBundlesTemp.Count != 0)
                {
                    for (int i = 0; i < this.loadedBundlesTemp.Count; i++)
                    {
                        this.loadedBundles.Add(this.loadedBundlesTemp[i]);
                    }
                    this.loadedBundlesTemp.Clear();
                }
                for (int i = 0; i < this.loadedBundles.Count; i++)
                {
                    var name = this.loadedBundles[i].name;
                    var errno = this.loadedBundles[i].errno;
                    if (!this.asyncAssetMap.ContainsKey(name))
                    {
                        return;
                    }
                    var d = this.asyncAssetMap[name];
                    foreach (var key in d.Keys)
                    {
                        var l = d[key];
                        for (int j = 0; j < l.Count; j++)
                        {
                            AssetLoadListener listener = l[j];
                            if (errno == 0 && this.loader.LoadStatus == ResLoaderStatus.ST_READY)
                            {
                                this.assetMgr.LoadAssetAsync(key, listener, true);
                            }
                            else
                            {
                                listener(new object[] { name, null, errno });
                            }
                        }
                    }
                    this.asyncAssetMap.Remove(name);
                }
                this.loadedBundles.Clear();
            }
        }

        /// <summary>
        /// Pairs a bundle name with the error code from its load; DispatchBundles treats 0 as
        /// success.
        /// </summary>
        private class LoadedBundleInfo
        {
            public string name;
            public int errno;

            public LoadedBundleInfo(string name, int errno)
            {
                this.name = name;
                this.errno = errno;
            }
        }
    }
}
