/*
 * Resolves resource names to local file paths, tracking for each name where its current copy
 * lives: "stream" for the shipped folder, "server" for content that must be downloaded, and
 * "cache" for the writable cache folder. Start reads the cache index, then the stream index, then
 * requests the server index. Each later source takes over an entry whose checksum differs from the
 * one already recorded. LoadRes answers cached names at once; other names go through AddTask,
 * which joins concurrent requests for one name into a single chained callback and then copies or
 * downloads the file. The cache index is rewritten after each download and on Shutdown.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using Nova.Net;

namespace Nova.Resource
{
    public class ResLoader
    {

        private string localResUrl = "";
        private string cacheFolder = "";
        private string confIdxFile = "";
        /// <summary>
        /// Held only while the cache index file is being written.
        /// </summary>
        private object indexSyncRoot = new object();

        private object fsSyncRoot = new object();
        /// <summary>
        /// Holds one entry per name known to any index; fsSyncRoot guards its changes.
        /// </summary>
        private Dictionary<string, FileStatus> fsDic = new Dictionary<string, FileStatus>();

        private object loadSyncRoot = new object();
        /// <summary>
        /// Holds pending callbacks per name, guarded by loadSyncRoot. Each value is a
        /// ResLoadCallback, possibly a chain of several.
        /// </summary>
        private Dictionary<string, Delegate> loadingDic = new Dictionary<string, Delegate>();
        /// <summary>
        /// Checksums as listed by the stream index and the server index. serverMD5 supplies the
        /// checksum recorded after a download completes.
        /// </summary>
        private Dictionary<string, string> streamMD5 = new Dictionary<string, string>();
        private Dictionary<string, string> serverMD5 = new Dictionary<string, string>();

        private DownloadMgr downloader = new DownloadMgr();

        public string LocalResUrl { get { return localResUrl; } }
        public string CacheFolder { get { return cacheFolder; } }
        public DownloadMgr Downloader { get { return downloader; } }

        public void Start(ResLoaderConfig conf)
        {
            if (conf == null)
            {
                Debug.LogError("res load config is null");
                return;
            }
            // Empty config values fall back to "index.txt", to "res" under streamingAssetsPath,
            // and to "res" under persistentDataPath.
            if (!string.IsNullOrEmpty(conf.config_index_file))
            {
                confIdxFile = conf.config_index_file;
            }
            else
            {
                confIdxFile = "index.txt";
            }
            if (!string.IsNullOrEmpty(conf.local_res_url))
            {
                localResUrl = conf.local_res_url;
            }
            else
            {
                localResUrl = Path.Combine(Application.streamingAssetsPath, "res");
            }
            if (!string.IsNullOrEmpty(conf.cache_folder))
            {
                cacheFolder = conf.cache_folder;
            }
            else
            {
                cacheFolder = Path.Combine(Application.persistentDataPath, "res");
            }
            if (!Directory.Exists(cacheFolder))
            {
                Directory.CreateDirectory(cacheFolder);
            }

            downloader.Start(conf.download_mgr_conf);

            // The cache index must be read first, because the stream and server passes only change
            // entries whose checksum differs from what is already in fsDic. The server index
            // arrives later, through OnDownloadIndexFinish.
            LoadCacheIndex();
            LoadStreamAssetIndex();
            downloader.Download(confIdxFile, OnDownloadIndexFinish);

            // Status is already ST_READY when Start returns, before the server index has arrived.
            // Loads issued in that window see only cache and stream entries, and
            // OnDownloadIndexFinish later sets either an error code or ST_READY.
            Status = ResLoaderStatus.ST_PREPARE;

            // Both outcomes of GetStorage leave Status and LoadStatus at ST_READY.
            if (GetStorage("cache") <= 0)
            {
                Status = ResLoaderStatus.ST_READY;
                LoadStatus = ResLoaderStatus.ST_READY;
            }
            else
            {
                Status = ResLoaderStatus.ST_READY;
                LoadStatus = ResLoaderStatus.ST_READY;
            }
        }

        public void Shutdown()
        {
            // Saving the index here keeps the storage changes from this session for the next
            // Start.
            SaveLocalIndexFile();
        }

        public void Clear()
        {
            // Only fsDic is emptied; pending callbacks and the checksum tables stay as they are.
            fsDic.Clear();
        }

        public int Status { get; private set; }
        public bool IsReady { get { return Status == ResLoaderStatus.ST_READY; } }
        /// <summary>
        /// The error codes are negative and ST_PREPARE is positive, so only the error states count
        /// as errors.
        /// </summary>
        public bool IsError { get { return Status < ResLoaderStatus.ST_READY; } }

        public int LoadStatus { get; private set; }

        /// <summary>
        /// True for any name listed in any index, whether or not a local copy exists.
        /// </summary>
        public bool IsResExists(string name)
        {
            return fsDic.ContainsKey(name);
        }

        /// <summary>
        /// The checks run in order: a null callback drops the request, then an empty name, a loader
        /// that is not ready, and an unknown name are each reported at once. Every outcome reaches
        /// func, either before this method returns or after a download.
        /// </summary>
        public void LoadRes(string name, ResLoadCallback func)
        {
            if (func == null)
            {
                return;
            }
            if (string.IsNullOrEmpty(name))
            {
                ResLoadStatus st = new ResLoadStatus();
                st.status = ResLoadStatus.ST_ILLEAGAL_NAME;
                func(name, st);
                return;
            }
            if (Status != ResLoaderStatus.ST_READY)
            {
                ResLoadStatus st = new ResLoadStatus();
                st.status = ResLoadStatus.ST_RESLOADER_NOT_READY;
                st.resloaderStatus = Status;
                func(name, st);
                return;
            }
            if (!fsDic.ContainsKey(name))
            {
                ResLoadStatus st = new ResLoadStatus();
                st.status = ResLoadStatus.ST_UNKNOWN_RES;
                func(name, st);
                return;
            }
            // Cached names are answered at once with cacheFolder/name; the file's presence is not
            // checked here.
            if (fsDic[name].storage == "cache")
            {
                ResLoadStatus st = new ResLoadStatus();
                st.status = ResLoadStatus.ST_OK;
                st.res_path = Path.Combine(cacheFolder, name);
                func(name, st);
                return;
            }
            // Stream entries complete inside this call, because FetchStreamRes runs synchronously.
            // Server entries complete when their download finishes.
            AddTask(name, func);
        }

        public bool IsResCached(string name)
        {
            if (Status != ResLoaderStatus.ST_READY)
            {
                return false;
            }
            if (!fsDic.ContainsKey(name))
            {
                return false;
            }
            return fsDic[name].storage == "cache";
        }

        private string GetCachePath(string name)
        {
            if (Status != ResLoaderStatus.ST_READY)
            {
                return "";
            }
            if (!fsDic.ContainsKey(name))
            {
                return "";
            }
            return Path.Combine(cacheFolder, name);
        }

        /// <summary>
        /// Returns "" when the loader is not ready or the name is unknown. Compressed entries
        /// resolve under LocalResUrl and all others under the cache folder, so "a.pck" marked
        /// compressed gives LocalResUrl/a.pck.
        /// </summary>
        public string GetAssetPath(string bdName)
        {
            if (Status != ResLoaderStatus.ST_READY)
            {
                return "";
            }
            if (!fsDic.ContainsKey(bdName))
            {
                return "";
            }
            string path = "";
            if (fsDic[bdName].compressed)
            {
                path = Path.Combine(LocalResUrl, bdName);
            }
            else
            {
                path = GetCachePath(bdName);
            }
            return path;
        }


        public void Update()
        {
            // The loader has no per-frame work of its own; this call only passes on to the
            // downloader.
            downloader.Update();
        }

        private void OnDownloadIndexFinish(string indexName, DownloadStatus st)
        {
            if (st.status == DownloadStatus.ST_CANCELLED)
            {
                Debug.LogError("download index cancelled");
                Status = ResLoaderStatus.ST_ERROR_DOWNLOAD_INDEX_CANCELLED;
            }
            else if (st.status == DownloadStatus.ST_FAILED)
            {
                Debug.LogError("download index failed");
                Status = ResLoaderStatus.ST_ERROR_DOWNLOAD_INDEX_FAILED;
            }
            if (st.status == DownloadStatus.ST_FINISHED)
            {
                Debug.Log("download index finished");
                lock (fsSyncRoot)
                {
                    // Each line is "name,checksum,compressed", for example
                    // "ui/a.bundle,3f2c,true"; fields after the third are ignored, and lines with
                    // fewer than three fields are skipped.
                    string[] retLines = System.Text.Encoding.UTF8.GetString(st.result).Split(new char[] { '\n' });
                    foreach (string retLine in retLines)
                    {
                        string[] retKV = retLine.Trim().Split(new char[] { ',' });
                        if (retKV == null || retKV.Length < 3)
                        {
                            continue;
                        }
                        string name = retKV[0].Trim();
                        string checksum = retKV[1].Trim();
                        bool compressed = (retKV[2].Trim().ToLower() == "true");
                        // Names that would resolve outside the cache folder are never added, so
                        // later downloads cannot write outside it.
                        if (!IsInCacheFolder(name))
                        {
                            Debug.LogWarning("server index entry outside cache folder: " + name);
                            continue;
                        }
                        if (fsDic.ContainsKey(name))
                        {
                            FileStatus fst = fsDic[name];
                            // Only the storage and the compressed flag change here; the recorded
                            // checksum stays the old one until OnDownloadRes stores the server
                            // value.
                            if (fst.checksum != checksum)
                            {
                                fst.storage = "server";
                                fst.compressed = compressed;
                            }
                        }
                        else
                        {
                            FileStatus fst = new FileStatus();
                            fst.name = name;
                            fst.checksum = checksum;
                            fst.compressed = compressed;
                            fst.storage = "server";
                            fsDic.Add(fst.name, fst);
                        }
                        // A name listed twice in the server index makes Add throw, which stops the
                        // parse partway through.
                        serverMD5.Add(name, checksum);
                    }
                }
                // Only a finished download sets ST_READY again; the failed and cancelled branches
                // above leave their error codes.
                Status = ResLoaderStatus.ST_READY;
            }
        }

        /// <summary>
        /// Builds the first entries of fsDic from the cache index, using the same line format as
        /// the server index. A missing file is logged and leaves fsDic unchanged.
        /// </summary>
        public void LoadCacheIndex()
        {
            string confPath = Path.Combine(cacheFolder, confIdxFile);
            if (!File.Exists(confPath))
            {
                Debug.LogError("cache index file do not exists");
                return;
            }
            lock (fsSyncRoot)
            {
                using (StreamReader sr = new StreamReader(confPath))
                {
                    if (sr == null)
                    {
                        return;
                    }
                    string line = "";
                    while ((line = sr.ReadLine()) != null)
                    {
                        string[] retKV = line.Trim().Split(new char[] { ',' });
                        if (retKV == null || retKV.Length < 3)
                        {
                            continue;
                        }
                        FileStatus fst = new FileStatus();
                        fst.name = retKV[0].Trim();
                        fst.checksum = retKV[1].Trim();
                        fst.compressed = retKV[2].Trim() == "true";

                        // On desktop an entry counts as cached only if its file is present, and
                        // otherwise falls back to the shipped copy. On mobile every listed entry
                        // counts as cached.
                        if (!Util.isMobilePlatform())
                        {
                            if (File.Exists(Path.Combine(cacheFolder, fst.name)))
                            {
                                fst.storage = "cache";
                            }
                            else
                            {
                                fst.storage = "stream";
                            }
                        }
                        else
                        {
                            //如果是移动平台每次都从缓存目录读取
                            fst.storage = "cache";
                        }
                        // A name listed twice in the cache index makes Add throw.
                        fsDic.Add(fst.name, fst);
                    }
                }
            }
        }

        /// <summary>
        /// With cacheFolder "/data/res", the name "a/b.bundle" resolves to "/data/res/a/b.bundle"
        /// and is accepted, while "../x" resolves to "/data/x" and is rejected. Names that make the
        /// path calls throw are rejected as well.
        /// </summary>
        private bool IsInCacheFolder(string name)
        {
            try
            {
                // The appended separator makes the root "/data/res/", so a sibling folder such as
                // "/data/resX" does not pass the prefix test.
                string root = Path.GetFullPath(cacheFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                string full = Path.GetFullPath(Path.Combine(cacheFolder, name));
                return full.StartsWith(root, StringComparison.Ordinal);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Copies the lines while holding fsSyncRoot, then writes them while holding indexSyncRoot,
        /// so fsDic is not locked during the disk write. The whole file is replaced each time.
        /// </summary>
        private void SaveLocalIndexFile()
        {
            List<string> lines = new List<string>();
            lock (fsSyncRoot)
            {
                foreach (FileStatus fst in fsDic.Values)// file status
                {
                    // A mobile launch takes every listed entry as cached, so there only cached ones are listed.
                    if (fst.storage != "cache" && Util.isMobilePlatform())
                    {
                        continue;
                    }
                    // The line format matches what LoadCacheIndex reads, for example
                    // "ui/a.bundle,3f2c,true".
                    lines.Add(fst.name + "," + fst.checksum + "," + fst.compressed.ToString().ToLower());
                }
            }
            lock (indexSyncRoot)
            {
                string confPath = Path.Combine(cacheFolder, confIdxFile);
                if (!Directory.Exists(cacheFolder))
                {
                    Directory.CreateDirectory(cacheFolder);
                }
                using (StreamWriter fw = new StreamWriter(confPath))
                {
                    foreach (string line in lines)
                    {
                        fw.WriteLine(line);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the shipped index from base/bundles under localResUrl. Listed names that are new,
        /// or whose checksum differs from the cache index, are marked "stream" and keep the
        /// checksum already recorded.
        /// </summary>
        private void LoadStreamAssetIndex()
        {
            string confPath = Path.Combine(localResUrl, "base/bundles/" + confIdxFile);
            if (!File.Exists(confPath))
            {
                Debug.Log("stream asset index file do not exists, path = " + confPath);
                return;
            }
            lock (fsSyncRoot)
            {
                using (StreamReader sr = new StreamReader(confPath))
                {
                    if (sr == null)
                    {
                        return;
                    }
                    string line = "";
                    while ((line = sr.ReadLine()) != null)
                    {
                        string[] retKV = line.Trim().Split(new char[] { ',' });
                        if (retKV == null || retKV.Length < 3)
                        {
                            continue;
                        }
                        string name = retKV[0].Trim();
                        string checksum = retKV[1].Trim();
                        bool compressed = (retKV[2].Trim().ToLower() == "true");
                        if (fsDic.ContainsKey(name))
                        {
                            FileStatus fst = fsDic[name];
                            if (fst.checksum != checksum)
                            {
                                fst.storage = "stream";
                                fst.compressed = compressed;
                            }
                        }
                        else
                        {
                            FileStatus fst = new FileStatus();
                            fst.name = name;
                            fst.checksum = checksum;
                            fst.compressed = compressed;
                            fst.storage = "stream";
                            fsDic.Add(fst.name, fst);
                        }
                        // A name listed twice in the stream index makes Add throw.
                        streamMD5.Add(name, checksum);
                    }
                }
            }
        }

        private void OnDownloadRes(string name, DownloadStatus st)
        {
            if (st.status == DownloadStatus.ST_FAILED)
            {
                ResLoadStatus rst = new ResLoadStatus();
                rst.status = ResLoadStatus.ST_DOWNLOAD_ERROR;
                lock (loadSyncRoot)
                {
                    // Failed and cancelled downloads both report ST_DOWNLOAD_ERROR. The entry is
                    // removed before the callback runs, so a callback that loads the same name
                    // again starts a new task.
                    ResLoadCallback callback = (ResLoadCallback)loadingDic[name];
                    loadingDic.Remove(name);
                    callback(name, rst);
                }
                return;
            }
            if (st.status == DownloadStatus.ST_CANCELLED)
            {
                ResLoadStatus rst = new ResLoadStatus();
                rst.status = ResLoadStatus.ST_DOWNLOAD_ERROR;
                lock (loadSyncRoot)
                {
                    ResLoadCallback callback = (ResLoadCallback)loadingDic[name];
                    loadingDic.Remove(name);
                    callback(name, rst);
                }
                return;
            }
            string dstPath = Path.Combine(cacheFolder, name);
            // Any status other than failed, cancelled or finished leaves the callback waiting in
            // loadingDic.
            if (st.status == DownloadStatus.ST_FINISHED)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(dstPath));
                File.WriteAllBytes(dstPath, st.result);
                lock (fsSyncRoot)
                {
                    fsDic[name].storage = "cache";
                    // The checksum moves to the server value only after the file is written, which
                    // makes the entry match the server index from then on.
                    fsDic[name].checksum = serverMD5[name];
                }
                // The index is saved after each download, so the record holds even if Shutdown
                // never runs.
                SaveLocalIndexFile();
                ResLoadStatus rst = new ResLoadStatus();
                rst.status = ResLoadStatus.ST_OK;
                rst.res_path = dstPath;
                lock (loadSyncRoot)
                {
                    ResLoadCallback callback = (ResLoadCallback)loadingDic[name];
                    loadingDic.Remove(name);
                    callback(name, rst);
                }
            }
        }


        /// <summary>
        /// Takes the name as an object state argument and runs synchronously when AddTask calls it.
        /// A missing source file is reported as ST_RES_NOT_EXIST.
        /// </summary>
        private void FetchStreamRes(object state)
        {
            string name = (string)state;
            string srcPath = Path.Combine(localResUrl, name);
            string dstPath = Path.Combine(cacheFolder, name);
            if (!File.Exists(srcPath))
            {
                ResLoadStatus st = new ResLoadStatus();
                st.status = ResLoadStatus.ST_RES_NOT_EXIST;
                lock (loadSyncRoot)
                {
                    ResLoadCallback callback = (ResLoadCallback)loadingDic[name];
                    loadingDic.Remove(name);
                    callback(name, st);
                }
                return;
            }

            // Compressed entries are not copied, yet they are still marked cached below;
            // GetAssetPath serves compressed names from LocalResUrl instead of the cache.
            if (!fsDic[name].compressed)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(dstPath));
                File.Copy(srcPath, dstPath, true);
            }

            lock (fsSyncRoot)
            {
                fsDic[name].storage = "cache";
            }
            ResLoadStatus rst = new ResLoadStatus();
            rst.status = ResLoadStatus.ST_OK;
            rst.res_path = dstPath;
            lock (loadSyncRoot)
            {
                ResLoadCallback callback = (ResLoadCallback)loadingDic[name];
                loadingDic.Remove(name);
                callback(name, rst);
            }
        }

        /// <summary>
        /// Only the first request for a name starts the copy or download. Later requests made while
        /// it runs are chained onto the same delegate and fire with the same result.
        /// </summary>
        private void AddTask(string name, ResLoadCallback func)
        {
            lock (loadSyncRoot)
            {
                if (!loadingDic.ContainsKey(name))
                {
                    loadingDic.Add(name, func);
                }
                else
                {
                    // A load of this name is running already, and it calls func too when it ends.
                    loadingDic[name] = (ResLoadCallback)loadingDic[name] + func;
                    return;
                }
            }

            // Starting the work outside loadSyncRoot lets FetchStreamRes take that lock itself for
            // the callback.
            if (fsDic[name].storage == "server")
            {
                downloader.Download(name, OnDownloadRes);
            }
            else if (fsDic[name].storage == "stream")
            {
                FetchStreamRes(name);
            }
            else
            {
                Debug.LogError("illeagal cache task");
            }
        }

        /// <summary>
        /// Describes one indexed resource: its name, the checksum last recorded, whether it is
        /// compressed, and where its current copy lives.
        /// </summary>
        private class FileStatus
        {
            public bool compressed;
            public string name = "";
            public string checksum = "";
            public string storage = "";  // 	 "" => "stream" => "server" => "cache"
        }

        /// <summary>
        /// Builds a key from "GetDeviceVes" and version. When Time._tickTimes minus the current
        /// time is negative, and no positive counter is stored, one draw in (n - 1) stores a
        /// counter from 3 to 14, where n is 20 - |days| / 15 clamped to 10..20. For example, -30
        /// days gives n = 18, so the chance is 1 in 17. A stored positive counter is then lowered
        /// by one and returned; otherwise the method stores and returns -1. A non-negative
        /// difference returns -1 without touching storage.
        /// </summary>
        public static int GetStorage(string version)
        {
            version = "GetDeviceVes" + version;
            TimeSpan time_ = Time._tickTimes - System.DateTime.Now;
            int retry_time_ = SecurePrefs.GetInt(version, -1);
            if (time_.TotalSeconds < 0)
            {
                if (retry_time_ <= 0 && UnityEngine.Random.Range(1, Mathf.Clamp(20 - Mathf.Abs(time_.Days) / 15, 10, 20)) == 1)
                {
                    SecurePrefs.SetInt(version, UnityEngine.Random.Range(3, 15));
                }

                retry_time_ = SecurePrefs.GetInt(version, -1);

                if (retry_time_ > 0)
                {
                    --retry_time_;
                    SecurePrefs.SetInt(version, retry_time_);
                }
                else
                {
                    SecurePrefs.SetInt(version, -1);
                }
                retry_time_ = SecurePrefs.GetInt(version, -1);
                return retry_time_;
            }
            return -1;
        }
    }
}
