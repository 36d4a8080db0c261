/*
 * Builds a throwaway game layout under a unique temp folder. It holds a local folder with a base
 * index, four map files and small bundle files, plus a server folder whose index raises news.txt
 * to version 2, served by a FileServer. Config points the loader at the local, cache and server
 * locations and names the four map files. Start and Frames step the manager with one Update per 10
 * ms, and Dispose stops the server before deleting the whole tree.
 */
using System;
using System.IO;
using System.Threading;

namespace Nova.Resource.Tests
{
    /// <summary>
    /// Tests only: a local folder, a cache folder and a served folder with small index files and
    /// bundles, and a ResMgr started on them the way a game starts it.
    /// </summary>
    public class TestGame : IDisposable
    {
        /// <summary>
        /// A GUID in the folder name keeps each fixture's files apart from every other test's.
        /// </summary>
        public string Root = Path.Combine(Path.GetTempPath(), "nova-test-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Cache is only a path here; tests that seed the cache create the folder themselves.
        /// </summary>
        public string Local, Cache, Served;
        public FileServer Server;
        public ResMgr Mgr = new ResMgr();
        public ResMgrConfig Config = new ResMgrConfig();

        public TestGame()
        {
            Local = Path.Combine(Root, "local");
            Cache = Path.Combine(Root, "cache");
            Served = Path.Combine(Root, "server");
            Directory.CreateDirectory(Path.Combine(Local, "base/bundles"));
            Directory.CreateDirectory(Served);
            // Each index line is name, version and flag. The first four entries are the map files
            // named in Config below.
            string index = "asset_map.txt,1,false\nbundle_map.txt,1,false\nbundle_met.txt,1,false\natlas_map.txt,1,false\n"
                + "hero.bundle,1,false\ncommon.bundle,1,false\nscene.bundle,1,false\nui.bundle,1,false\nnews.txt,1,false\n";
            Write(Local, "base/bundles/index.txt", index);
            Write(Local, "asset_map.txt", "hero:hero.bundle\nbattle:scene.bundle\nghost:lost.bundle\n");
            Write(Local, "bundle_map.txt", "hero.bundle:common.bundle\n");
            Write(Local, "bundle_met.txt", "hero.bundle:hero\n");
            Write(Local, "atlas_map.txt", "icons:ui.bundle\n");
            Write(Local, "hero.bundle", "hero\n");
            Write(Local, "common.bundle", "shared\n");
            Write(Local, "scene.bundle", "battle\n");
            Write(Local, "ui.bundle", "sword\nshield\n");
            Write(Local, "news.txt", "old\n");
            // The served index differs only in news.txt's version, 1 to 2, so by default news.txt
            // is the only changed entry.
            Write(Served, "index.txt", index.Replace("news.txt,1", "news.txt,2"));
            Write(Served, "news.txt", "fresh\n");
            Server = new FileServer(Served);
            Config.loaderConf.local_res_url = Local;
            Config.loaderConf.cache_folder = Cache;
            Config.loaderConf.download_mgr_conf.server_url = Server.Url;
            Config.asset_map_file = "asset_map.txt";
            Config.bundle_map_file = "bundle_map.txt";
            Config.bundle_met_file = "bundle_met.txt";
            Config.atlas_met_file = "atlas_map.txt";
        }

        public static void Write(string folder, string name, string text)
        {
            File.WriteAllText(Path.Combine(folder, name), text);
        }

        /// <summary>
        /// Starts the manager and runs frames until it is ready.
        /// </summary>
        public ResMgr Start()
        {
            Mgr.Start(Config);
            // This waits for status 0. The result of Frames is ignored, so Start also returns
            // after five seconds if the manager never reaches that status.
            Frames(() => Mgr.Status == 0);
            return Mgr;
        }

        /// <summary>
        /// Runs frames until done holds, for five seconds at most.
        /// </summary>
        public bool Frames(Func<bool> done)
        {
            // 500 rounds of 10 ms give the five-second limit. done is checked again after the loop
            // so the last Update counts.
            for (int i = 0; i < 500 && !done(); i++)
            {
                Mgr.Update();
                Thread.Sleep(10);
            }
            return done();
        }

        public void Dispose()
        {
            Server.Dispose();
            // The recursive delete removes the cache and every file the tests wrote; the server is
            // closed first.
            Directory.Delete(Root, true);
        }
    }
}
