/*
 * Runs the resource layer end to end from the console, with args[0] as the port of a local HTTP
 * server. Each phase waits in Frames, which ticks ResMgr until a condition holds, so that queued
 * callbacks get their turn. The exit code is 0 only when both owed callbacks have run and the
 * update download has finished.
 */
using System;
using System.IO;
using System.Threading;
using Nova.Resource;
using UnityEngine.UI;

namespace Nova.Example
{
    /// <summary>
    /// Plays the game's part: starts ResMgr on data/local with the download server on the port
    /// given, ticks it each frame, asks for an asset, a scene, a sprite and a changed resource,
    /// then downloads an update.
    /// </summary>
    public class Program
    {
        /// <summary>
        /// Runs at most 500 ticks, 10 ms apart, so each wait gives up after roughly five seconds.
        /// The condition is checked before each tick, so a wait that is already met costs no tick.
        /// </summary>
        private static void Frames(Func<bool> done)
        {
            for (int i = 0; i < 500 && !done(); i++)
            {
                ResMgr.Instance.Update();
                Thread.Sleep(10);
            }
        }

        public static int Main(string[] args)
        {
            string serverUrl = "http://127.0.0.1:" + args[0];
            string cache = Path.Combine(Path.GetTempPath(), "nova-example-cache");
            // Removing the cache means nothing from an earlier run is found in it.
            if (Directory.Exists(cache))
            {
                Directory.Delete(cache, true);
            }
            ResMgrConfig config = new ResMgrConfig();
            config.loaderConf.local_res_url = Path.GetFullPath("data/local");
            config.loaderConf.cache_folder = cache;
            config.loaderConf.download_mgr_conf.server_url = serverUrl;
            config.asset_map_file = "asset_map.txt";
            config.bundle_map_file = "bundle_map.txt";
            config.bundle_met_file = "bundle_met.txt";
            config.atlas_met_file = "atlas_map.txt";
            ResMgr mgr = ResMgr.Instance;
            mgr.Start(config);
            // Waits until Status is zero or below; IsReady then decides whether to go on.
            Frames(() => mgr.Status <= 0);
            Console.WriteLine("status: " + mgr.Status);
            if (!mgr.IsReady)
            {
                return 1;
            }

            // Counts the callbacks still owed: the async asset below and the changed resource
            // later.
            int pending = 2;
            mgr.GetAssetAsync("hero", a => { Console.WriteLine("async asset: " + ((AssetRef)a[1]).asset.name); pending--; });
            Console.WriteLine("sync asset: " + mgr.LoadAsset("hero").asset.name);
            mgr.GetSceneAsync("battle", a => Console.WriteLine("scene loaded: " + a[0] + " " + a[1]), op => Console.WriteLine("scene load started"));
            mgr.OnLevelLoaded();
            Image image = new Image();
            mgr.GetImageAtlasAsync("shield", image, "icons");
            // A pending value of 1 means the async asset callback has run.
            Frames(() => pending == 1 && image.sprite != null);
            Console.WriteLine("image sprite: " + image.sprite.name);

            // Waits for index.txt to reach progress 1, then ticks once more, so work queued on its
            // finish runs before news.txt is asked for.
            Frames(() => mgr.Loader.Downloader.GetProgress("index.txt") == 1f);
            mgr.Update();
            mgr.Loader.LoadRes("news.txt", (name, st) => { Console.WriteLine("changed resource: " + File.ReadAllText(st.res_path).Trim()); pending--; });
            Frames(() => pending == 0);

            ResUpdateMgr update = ResUpdateMgr.Instance;
            // The updater shares the loader's downloader and writes into the same cache folder,
            // where the complete handler reads patch.txt.
            update.downloader = mgr.Loader.Downloader;
            update.CacheFolder = cache;
            update.SetProgressHandler((name, progress) => Console.WriteLine("update progress: " + name + " " + progress));
            update.SetCompleteDownloadHandler(name => Console.WriteLine("update downloaded: " + name));
            update.SetErrorDownloadHandler((name, e) => Console.WriteLine("update failed: " + name + " " + e.Message));
            update.SetCompleteUpdateHandler(() => Console.WriteLine("update complete: " + File.ReadAllText(Path.Combine(cache, "patch.txt")).Trim()));
            update.AddDownloadRes(serverUrl + "/update/patch.txt");
            update.StartUpdate();
            Frames(() => update.IsDownloadFinish);

            mgr.Shutdown();
            Console.WriteLine("shutdown");
            return pending == 0 && update.IsDownloadFinish ? 0 : 1;
        }
    }
}
