/*
 * Tests ResUpdateMgr's download queue, its index file reading and writing, and the ResIdxToolkit
 * merge helpers. The queue test drives DownloadMgr through its own Update loop and records each
 * handler call as a string, so the order of events can be compared at the end. The other tests
 * write small text files under the TestGame root and compare the files' lines after each call.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Nova.Net;
using Xunit;

namespace Nova.Resource.Tests
{
    public class ResUpdateTests
    {
        /// <summary>
        /// The downloader is stepped every 10 ms for at most 500 rounds, about five seconds, or
        /// until done holds.
        /// </summary>
        private static void Frames(DownloadMgr downloader, System.Func<bool> done)
        {
            for (int i = 0; i < 500 && !done(); i++)
            {
                downloader.Update();
                Thread.Sleep(10);
            }
        }

        [Fact]
        public void DownloadsTheQueueInTurnAndGoesOnAfterAFailedFile()
        {
            using (TestGame game = new TestGame())
            {
                TestGame.Write(game.Served, "a.txt", "first");
                TestGame.Write(game.Served, "b.txt", "second");
                DownloadMgr downloader = new DownloadMgr();
                ResUpdateMgr update = new ResUpdateMgr();
                update.downloader = downloader;
                update.CacheFolder = game.Local;
                List<string> events = new List<string>();
                update.SetCompleteDownloadHandler(name => events.Add("done " + name));
                update.SetErrorDownloadHandler((name, e) => events.Add("error " + name));
                update.SetProgressHandler((name, progress) => events.Add(progress == 1f ? "full " + name : "part"));
                update.SetCompleteUpdateHandler(() => events.Add("all"));
                // c.txt is not on the server yet, so the third download fails and the test waits
                // for its error event.
                update.AddDownloadRes(new[] { game.Server.Url + "/a.txt", game.Server.Url + "/b.txt", game.Server.Url + "/c.txt" });
                update.StartUpdate();
                Assert.True(update.IsUpdating);
                Frames(downloader, () => events.Contains("error c.txt"));
                // After the failure, c.txt stays the current file. Rate counts two of three files
                // done (0.667 to three places), and the current file's progress reads 0.
                Assert.Equal("c.txt", update.CurrentFilename);
                Assert.Equal(2.0 / 3, update.Rate, 3);
                Assert.Equal(0f, update.GetProgress());

                // Once c.txt exists, ReStartUpdate is expected to resume at the failed file: a.txt
                // and b.txt appear only once in the final event list.
                TestGame.Write(game.Served, "c.txt", "third");
                update.ReStartUpdate();
                Frames(downloader, () => events.Contains("all"));
                // Partial progress events are dropped, so only full progress, done, error and the
                // final event are compared in order.
                Assert.Equal(new[] { "full a.txt", "done a.txt", "full b.txt", "done b.txt", "error c.txt", "full c.txt", "done c.txt", "all" }, events.FindAll(e => e != "part"));
                Assert.Equal("second", File.ReadAllText(Path.Combine(game.Local, "b.txt")));
                Assert.Equal("third", File.ReadAllText(Path.Combine(game.Local, "c.txt")));
                Assert.False(update.IsUpdating);
                Assert.True(update.IsDownloadFinish);
                Assert.Equal(1.0, update.Rate);

                // ClearUpdate is expected to empty the queue, including an entry added just before
                // it.
                update.AddDownloadRes(game.Server.Url + "/a.txt");
                update.ClearUpdate();
                Assert.False(update.IsNeedUpdate());
                Assert.Equal(0, update.TotalDownloadCount);
            }
        }

        [Fact]
        public void IndexFileRoundTrip()
        {
            using (TestGame game = new TestGame())
            {
                string list = Path.Combine(game.Root, "list.txt");
                string saved = Path.Combine(game.Root, "saved.txt");
                // Lines have four comma fields: URL, two middle fields and file name. The
                // two-field line is expected to be dropped and the middle fields written back
                // empty, so a second load and save reproduces the same lines.
                File.WriteAllText(list, "http://h/a.pck,1,2,a.pck\nshort,line\nhttp://h/b.pck,,,b.pck\n");
                ResUpdateMgr update = new ResUpdateMgr();
                Assert.True(update.LoadIndexFile(list));
                Assert.True(update.SaveIndexFile(saved));
                Assert.Equal(new[] { "http://h/a.pck,,,a.pck", "http://h/b.pck,,,b.pck" }, File.ReadAllLines(saved));
                ResUpdateMgr again = new ResUpdateMgr();
                Assert.True(again.LoadIndexFile(saved));
                Assert.True(again.SaveIndexFile(list));
                Assert.Equal(File.ReadAllLines(saved), File.ReadAllLines(list));
            }
        }

        [Fact]
        public void MergeReplacesEntriesWithTheSameKey()
        {
            using (TestGame game = new TestGame())
            {
                string a = Path.Combine(game.Root, "a.txt");
                string b = Path.Combine(game.Root, "b.txt");
                // Index lines are keyed by their first field: y from b replaces y from a in the
                // same position, and z is appended.
                File.WriteAllText(a, "x,1,false\ny,1,false\n");
                File.WriteAllText(b, "y,2,false\nz,3,true\n");
                Assert.True(ResIdxToolkit.MergeConfigIndexFile(a, b));
                Assert.Equal(new[] { "x,1,false", "y,2,false", "z,3,true" }, File.ReadAllLines(a));
                // Asset map lines are keyed by the text before the colon, so hero takes b's bundle
                // and ui stays.
                File.WriteAllText(a, "hero:one.bundle\nui:ui.bundle\n");
                File.WriteAllText(b, "hero:two.bundle\n");
                Assert.True(new ResUpdateMgr().MergeAssetMapFile(a, b));
                Assert.Equal(new[] { "hero:two.bundle", "ui:ui.bundle" }, File.ReadAllLines(a));
                // A missing second file makes the merge return false.
                Assert.False(ResIdxToolkit.MergeBundleMetFile(a, Path.Combine(game.Root, "none.txt")));
            }
        }

        [Fact]
        public void MergeAndUpdateMovesAnUnpackedUpdateIntoTheCache()
        {
            using (TestGame game = new TestGame())
            {
                string cache = Path.Combine(game.Root, "cache");
                string unpacked = Path.Combine(game.Root, "unpacked");
                // cache is never created elsewhere in this test, and the Write below needs it, so
                // CreateNewBlankFile has to create the folder too.
                ResIdxToolkit.CreateNewBlankFile(Path.Combine(cache, "index.txt"));
                Directory.CreateDirectory(unpacked);
                TestGame.Write(cache, "bundle_map.txt", "hero.bundle:common.bundle\n");
                TestGame.Write(unpacked, "index.txt", "hero.bundle,2,false\n");
                TestGame.Write(unpacked, "bundle_map.txt", "ui.bundle:common.bundle\n");
                TestGame.Write(unpacked, "asset_map.txt", "hero:hero.bundle\n");
                TestGame.Write(unpacked, "hero.bundle", "hero\nvillain\n");
                // Every file is expected to leave the unpacked folder. The cache index takes
                // hero.bundle's version 2 line and bundle_map gains ui.bundle. hero.bundle and
                // asset_map.txt arrive in the cache with their content unchanged.
                ResIdxToolkit.ResIdxFilesMergeAndUpdate(cache, unpacked, "index.txt", "asset_map.txt", "bundle_map.txt", "bundle_met.txt", "bundle_anim.txt");
                Assert.Empty(Directory.GetFiles(unpacked));
                Assert.Equal(new[] { "hero.bundle,2,false" }, File.ReadAllLines(Path.Combine(cache, "index.txt")));
                Assert.Equal(new[] { "hero.bundle:common.bundle", "ui.bundle:common.bundle" }, File.ReadAllLines(Path.Combine(cache, "bundle_map.txt")));
                Assert.Equal("hero\nvillain\n", File.ReadAllText(Path.Combine(cache, "hero.bundle")));
                Assert.Equal("hero:hero.bundle\n", File.ReadAllText(Path.Combine(cache, "asset_map.txt")));

                // A line for the local ui.bundle, keyed by its file name, is expected after the
                // existing entry. It carries the given second field and false as the third.
                ResIdxToolkit.SetConfigIndexLineWithFile(Path.Combine(cache, "index.txt"), Path.Combine(game.Local, "ui.bundle"));
                Assert.Equal("ui.bundle,ac36860c83202916bd9e8676118efcca,false", File.ReadAllLines(Path.Combine(cache, "index.txt"))[1]);
            }
        }
    }
}
