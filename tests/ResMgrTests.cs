/*
 * Drives ResMgr and its loader on TestGame fixtures, stepping frames with Update until a condition
 * holds. The tests cover the startup states and the four index files, refreshing changed entries
 * from the local file server, the loader's error codes, bundle dependencies, asynchronous asset,
 * scene and atlas requests, and how Shutdown writes the cache index. Callbacks are recorded into
 * lists or dictionaries and checked after the frames they are expected on.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Nova.Resource.Tests
{
    public class ResMgrTests
    {
        [Fact]
        public void StartReadsTheFourIndexFilesThenIsReady()
        {
            using (TestGame game = new TestGame())
            {
                // Start alone only reaches ST_WAITING. The first Update moves to
                // ST_DOWNLOADING_MAP, and the second is expected to have read all four maps into
                // ST_READY.
                game.Mgr.Start(game.Config);
                Assert.Equal(ResMgrStatus.ST_WAITING, game.Mgr.Status);
                game.Mgr.Update();
                Assert.Equal(ResMgrStatus.ST_DOWNLOADING_MAP, game.Mgr.Status);
                game.Mgr.Update();
                Assert.Equal(ResMgrStatus.ST_READY, game.Mgr.Status);
                Assert.Equal("hero.bundle", game.Mgr.ResIdxMap.GetBundle("hero"));
                Assert.Equal("ui.bundle", game.Mgr.AtlasMap.GetBundle("icons"));
                Assert.Equal("hero.bundle", game.Mgr.ResMetMap.GetRes("hero"));
                // The fixture's bundle_map.txt gives hero.bundle the single dependency
                // common.bundle.
                Assert.Equal(new[] { "common.bundle" }, game.Mgr.BundleDepMap.GetDeps("hero.bundle"));
            }
        }

        [Fact]
        public void StartWithAFailingIndexFileOrNullConfig()
        {
            using (TestGame game = new TestGame())
            {
                // Both the asset map and the atlas file name are broken, and the expected status
                // names the asset map.
                game.Config.asset_map_file = "missing.txt";
                game.Config.atlas_met_file = "";
                game.Mgr.Start(game.Config);
                Assert.True(game.Frames(() => game.Mgr.IsError));
                Assert.Equal(ResMgrStatus.ST_LOAD_ASSET_MAP_ERROR, game.Mgr.Status);
                // A null config is expected to leave the earlier error status in place.
                game.Mgr.Start(null);
                Assert.Equal(ResMgrStatus.ST_LOAD_ASSET_MAP_ERROR, game.Mgr.Status);
            }
        }

        [Fact]
        public void ChangedServerEntryIsFetchedIntoTheCache()
        {
            using (TestGame game = new TestGame())
            {
                // The served index gains extra/patch.txt, which exists on the server, and
                // gone.txt, which does not. This tests a fetch into a subfolder and a failed
                // fetch.
                File.AppendAllText(Path.Combine(game.Served, "index.txt"), "extra/patch.txt,1,true\ngone.txt,1,false\n");
                Directory.CreateDirectory(Path.Combine(game.Served, "extra"));
                TestGame.Write(game.Served, "extra/patch.txt", "patch\n");
                ResMgr mgr = game.Start();
                // The test waits until the served index.txt is fully downloaded. One more Update
                // follows so the first LoadRes comes after the index is taken in.
                game.Frames(() => mgr.Loader.Downloader.GetProgress("index.txt") == 1f);
                mgr.Update();
                ResLoadStatus result = null;
                // news.txt is version 2 on the server and 1 locally. It is expected to be fetched
                // into the cache, with the cache index recording version 2.
                mgr.Loader.LoadRes("news.txt", (name, st) => result = st);
                Assert.True(game.Frames(() => result != null));
                Assert.Equal(ResLoadStatus.ST_OK, result.status);
                Assert.Equal("fresh\n", File.ReadAllText(Path.Combine(game.Cache, "news.txt")));
                Assert.Contains("news.txt,2,false", File.ReadAllText(Path.Combine(game.Cache, "index.txt")));
                Assert.True(mgr.Loader.IsResCached("news.txt"));

                result = null;
                mgr.Loader.LoadRes("extra/patch.txt", (name, st) => result = st);
                Assert.True(game.Frames(() => result != null));
                Assert.Equal("patch\n", File.ReadAllText(result.res_path));

                // Two requests for gone.txt are made before it resolves, and the counter checks
                // that the first callback runs exactly once. A third request after the failure
                // still reports ST_DOWNLOAD_ERROR.
                int firstCalls = 0;
                result = null;
                mgr.Loader.LoadRes("gone.txt", (name, st) => firstCalls++);
                mgr.Loader.LoadRes("gone.txt", (name, st) => result = st);
                Assert.True(game.Frames(() => result != null));
                result = null;
                mgr.Loader.LoadRes("gone.txt", (name, st) => result = st);
                Assert.True(game.Frames(() => result != null));
                Assert.Equal(ResLoadStatus.ST_DOWNLOAD_ERROR, result.status);
                Assert.Equal(1, firstCalls);
            }
        }

        [Fact]
        public void FailedIndexDownloadPutsTheLoaderInError()
        {
            using (TestGame game = new TestGame())
            {
                // The server URL points at a path with no files, so the index download gets a 404.
                game.Config.loaderConf.download_mgr_conf.server_url = game.Server.Url + "/nothing";
                game.Mgr.Start(game.Config);
                Assert.True(game.Frames(() => game.Mgr.Loader.IsError));
                Assert.Equal(ResLoaderStatus.ST_ERROR_DOWNLOAD_INDEX_FAILED, game.Mgr.Loader.Status);
                ResLoadStatus result = null;
                game.Mgr.Loader.LoadRes("hero.bundle", (name, st) => result = st);
                // result is read without running frames, so a loader in error is expected to
                // answer synchronously with ST_RESLOADER_NOT_READY.
                Assert.Equal(ResLoadStatus.ST_RESLOADER_NOT_READY, result.status);
            }
        }

        [Fact]
        public void LoadResFromCacheFromLocalAndItsErrorCodes()
        {
            using (TestGame game = new TestGame())
            {
                Directory.CreateDirectory(game.Cache);
                // The seeded cache index lists scene.bundle, so its cached copy is expected to be
                // returned instead of the local one.
                TestGame.Write(game.Cache, "index.txt", "scene.bundle,1,false\n");
                TestGame.Write(game.Cache, "scene.bundle", "cached\n");
                // A nested name in the local index checks that names with a slash resolve to
                // subfolders.
                File.AppendAllText(Path.Combine(game.Local, "base/bundles/index.txt"), "sub/deep.txt,1,false\n");
                Directory.CreateDirectory(Path.Combine(game.Local, "sub"));
                TestGame.Write(game.Local, "sub/deep.txt", "deep\n");
                ResLoader loader = game.Start().Loader;
                Dictionary<string, ResLoadStatus> results = new Dictionary<string, ResLoadStatus>();
                // results is read right after the loop, so all five loads are expected to answer
                // without further frames. The empty name gives ST_ILLEAGAL_NAME and the unindexed
                // one ST_UNKNOWN_RES.
                foreach (string name in new[] { "scene.bundle", "hero.bundle", "sub/deep.txt", "nothing", "" })
                {
                    // Since C# 5, a foreach variable is captured per iteration, so each callback
                    // writes its own key.
                    loader.LoadRes(name, (n, st) => results[name] = st);
                }
                Assert.Equal(Path.Combine(game.Cache, "scene.bundle"), results["scene.bundle"].res_path);
                Assert.Equal("cached\n", File.ReadAllText(results["scene.bundle"].res_path));
                Assert.Equal(ResLoadStatus.ST_OK, results["hero.bundle"].status);
                // Loading hero.bundle from the local folder is expected to copy it into the cache,
                // which IsResCached then reports. ui.bundle was never loaded, yet GetAssetPath
                // still returns its cache path.
                Assert.Equal("hero\n", File.ReadAllText(Path.Combine(game.Cache, "hero.bundle")));
                Assert.Equal("deep\n", File.ReadAllText(results["sub/deep.txt"].res_path));
                Assert.Equal(ResLoadStatus.ST_UNKNOWN_RES, results["nothing"].status);
                Assert.Equal(ResLoadStatus.ST_ILLEAGAL_NAME, results[""].status);
                Assert.True(loader.IsResCached("hero.bundle"));
                Assert.False(loader.IsResCached("ui.bundle"));
                Assert.Equal(Path.Combine(game.Cache, "ui.bundle"), loader.GetAssetPath("ui.bundle"));
            }
        }

        [Fact]
        public void GetBundleOpensItsDepsFirstAndReportsAMissingBundle()
        {
            using (TestGame game = new TestGame())
            {
                ResMgr mgr = game.Start();
                List<string> calls = new List<string>();
                // Both callbacks are expected before the calls return, with errno 0 for success.
                // common.bundle is expected to be opened as hero's dependency.
                mgr.GetBundle("hero.bundle", (name, errno) => calls.Add(name + ":" + errno));
                mgr.GetBundle("lost.bundle", (name, errno) => calls.Add(name + ":" + errno));
                Assert.Equal(new[] { "hero.bundle:0", "lost.bundle:" + ResLoadStatus.ST_UNKNOWN_RES }, calls);
                Assert.NotNull(mgr.BundleMgr.GetAssetBundle("common.bundle"));
                // Shutdown is expected to release the opened bundles.
                mgr.Shutdown();
                Assert.Null(mgr.BundleMgr.GetAssetBundle("hero.bundle"));
            }
        }

        [Fact]
        public void GetAssetAsyncCallsEveryListenerOnALaterFrame()
        {
            using (TestGame game = new TestGame())
            {
                ResMgr mgr = game.Start();
                List<object[]> results = new List<object[]>();
                // ghost maps to lost.bundle, which no index lists, and nothing has no mapping at
                // all. No callback may arrive during the calls themselves.
                mgr.GetAssetAsync("hero", args => results.Add(args));
                mgr.GetAssetAsync("hero", args => results.Add(args));
                mgr.GetAssetAsync("ghost", args => results.Add(args));
                mgr.GetAssetAsync("nothing", args => results.Add(args));
                Assert.Empty(results);
                // Three results are expected: two hero assets and the ghost error, with no
                // callback for nothing. The extra Update checks that no late fourth result
                // arrives.
                game.Frames(() => results.Count >= 3);
                mgr.Update();
                Assert.Equal(3, results.Count);
                // Each args array holds a name, the AssetRef or null, and the status code.
                Assert.Equal(new object[] { "lost.bundle", null, ResLoadStatus.ST_UNKNOWN_RES }, results.Find(r => r[1] == null));
                foreach (object[] r in results.FindAll(r => r[1] != null))
                {
                    Assert.Equal("hero", ((AssetRef)r[1]).asset.name);
                    Assert.Equal(0, r[2]);
                }
            }
        }

        [Fact]
        public void LoadAssetAnswersAtOnce()
        {
            using (TestGame game = new TestGame())
            {
                ResMgr mgr = game.Start();
                // LoadAsset answers synchronously. An empty name, an unmapped name, or a name
                // mapped to an unindexed bundle all give null.
                Assert.Equal("hero", mgr.LoadAsset("hero").asset.name);
                Assert.Null(mgr.LoadAsset(""));
                Assert.Null(mgr.LoadAsset("nothing"));
                Assert.Null(mgr.LoadAsset("ghost"));
            }
        }

        [Fact]
        public void GetSceneAsyncStartsTheLoadAndAnswersOnLevelLoaded()
        {
            using (TestGame game = new TestGame())
            {
                ResMgr mgr = game.Start();
                List<object[]> results = new List<object[]>();
                AsyncOperation op = null;
                mgr.NoAdditiveSceneDict["battle"] = true;
                // The operation callback runs during GetSceneAsync. The result listener waits
                // until OnLevelLoaded, which is called directly here.
                mgr.GetSceneAsync("battle", args => results.Add(args), o => op = o);
                Assert.NotNull(op);
                Assert.Empty(results);
                mgr.OnLevelLoaded();
                Assert.Equal(new object[] { "battle", 0 }, results[0]);
                // GetScene reports a scene whose bundle is missing from the index by that bundle's
                // name with ST_UNKNOWN_RES.
                mgr.GetScene("ghost", args => results.Add(args));
                Assert.Equal(new object[] { "lost.bundle", ResLoadStatus.ST_UNKNOWN_RES }, results[1]);
            }
        }

        [Fact]
        public void AtlasSpritesGoToTheListenerOrTheImage()
        {
            using (TestGame game = new TestGame())
            {
                ResMgr mgr = game.Start();
                Image now = new Image();
                // With the last argument true, the sprite is set before the call returns. Without
                // it, the image stays disabled until a later Update delivers the sprite.
                mgr.GetImageAtlasAsync("sword", now, "icons", true);
                Assert.Equal("sword", now.sprite.name);

                Image later = new Image();
                mgr.GetImageAtlasAsync("shield", later, "icons");
                Assert.False(later.enabled);
                string got = null;
                // Running the coroutine to its end still yields no callback. The listener and the
                // pending image are expected on the next Update, where got becomes the sprite name
                // plus errno 0.
                System.Collections.IEnumerator routine = mgr.GetAtlasAsync("sword", "icons", new AtlasLoadListener(null, (name, sprite, errno) => got = sprite.name + errno));
                while (routine.MoveNext())
                {
                }
                Assert.Null(got);
                mgr.Update();
                Assert.True(later.enabled);
                Assert.Equal("shield", later.sprite.name);
                Assert.Equal("sword0", got);
            }
        }

        [Fact]
        public void LoadFromLocalAssetDatabase()
        {
            using (TestGame game = new TestGame())
            {
                ResMgr mgr = game.Start();
                // This call takes a full file path rather than an index name; an empty path gives
                // null.
                Assert.Equal("hero", mgr.LoadFromLocalAssetDatabase(Path.Combine(game.Local, "hero.bundle")).name);
                Assert.Null(mgr.LoadFromLocalAssetDatabase(""));
            }
        }

        [Fact]
        public void ReloadResIdxReadsTheUpdatedIndexes()
        {
            using (TestGame game = new TestGame())
            {
                ResMgr mgr = game.Start();
                Assert.False(mgr.IsContainBundle("villain"));
                // The cache index now lists asset_map.txt at version 2, and its cached copy maps
                // villain. After ReloadResIdx, both villain and the earlier hero are expected to
                // resolve.
                TestGame.Write(game.Cache, "index.txt", "asset_map.txt,2,false\nbundle_map.txt,1,false\nbundle_met.txt,1,false\natlas_map.txt,1,false\n");
                TestGame.Write(game.Cache, "asset_map.txt", "villain:hero.bundle\n");
                mgr.ReloadResIdx();
                Assert.True(mgr.IsContainBundle("villain"));
                Assert.True(mgr.IsContainBundle("hero"));
            }
        }

        [Fact]
        public void ShutdownSavesTheCacheIndex()
        {
            using (TestGame game = new TestGame())
            {
                // The cache index written by Shutdown is expected to hold the hero.bundle line at
                // version 1.
                game.Start().Shutdown();
                Assert.Contains("hero.bundle,1,false", File.ReadAllLines(Path.Combine(game.Cache, "index.txt")));
                // With the mobile flag set, a second loader Shutdown is expected to rewrite the
                // index, keeping the map files but dropping hero.bundle. The finally resets the
                // static flag so later tests see the default.
                Application.isMobilePlatform = true;
                try
                {
                    game.Mgr.Loader.Shutdown();
                }
                finally
                {
                    Application.isMobilePlatform = false;
                }
                string[] lines = File.ReadAllLines(Path.Combine(game.Cache, "index.txt"));
                Assert.Contains("asset_map.txt,1,false", lines);
                Assert.DoesNotContain("hero.bundle,1,false", lines);
            }
        }
    }
}
