/*
 * Downloads a queue of resource URIs one at a time into a cache folder, and merges downloaded
 * index files into local ones. StartUpdate snapshots the queue length into counters. Each finished
 * download is written to disk, counted and removed from the head of the queue, and the next one
 * starts from inside the download callback until the count is reached, when the completion handler
 * fires. A failure is reported to the error handler and leaves the failed URI at the head, so
 * ReStartUpdate retries it. The downloader and cache folder must be set before StartUpdate; all
 * handlers are optional.
 */
using System;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.IO;
using Nova.Net;
using UnityEngine;
namespace Nova.Resource
{
    public class ResUpdateMgr : Singleton<ResUpdateMgr>
    {
        private string name = string.Empty;

        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        private string cacheFolder = string.Empty;

        public string CacheFolder
        {
            get { return cacheFolder; }
            set { cacheFolder = value; }
        }
        /// <summary>
        /// Callback types for the optional handlers; each setter replaces any earlier handler
        /// rather than adding to it.
        /// </summary>
        public delegate void CompletedDownloadHandler(string filename);

        public delegate void CompletedUpdateHandler();

        public delegate void ErrorDownloadHandler(string filename, DownloadException e);

        public delegate void ProgressHandler(string filename, float progress);

        private CompletedUpdateHandler completedUpdateHandler;
        private CompletedDownloadHandler completedDownloadHandler;
        private ErrorDownloadHandler errorDownloadHandler;
        private ProgressHandler progressHandler;
        /// <summary>
        /// File name to URL, filled by LoadIndexFile and written out by SaveIndexFile.
        /// </summary>
        private Dictionary<string, string> dicResMap;
        /// <summary>
        /// Download queue; its head is always the URI being downloaded.
        /// </summary>
        private List<string> downloadFiles;
        public List<string> DownloadFiles
        {
            get { return downloadFiles; }
        }
        private DownloadMgr _downloader;           // 通过前端传递过来的下载引用
        public DownloadMgr downloader
        {
            get { return _downloader; }
            set { _downloader = value; }
        }
        private bool isDownloadFinish;

        public bool IsDownloadFinish
        {
            get { return isDownloadFinish; }
        }
        private bool isUpdating;

        public bool IsUpdating
        {
            get { return isUpdating; }
        }
        /// <summary>
        /// Fraction of the snapshot total that has finished, from 0 to 1.
        /// </summary>
        private double rate;

        public double Rate
        {
            get { return rate; }
        }
        int totalDownloadCount;

        public int TotalDownloadCount
        {
            get { return totalDownloadCount; }
        }
        int completedDownloadCount;

        public int CompletedDownloadCount
        {
            get { return completedDownloadCount; }
        }
        /// <summary>
        /// Zero-based position of the download in progress, equal to the number completed when it
        /// started.
        /// </summary>
        int currentDownloadIndex;

        public int CurrentDownloadIndex
        {
            get { return currentDownloadIndex; }
        }

        /// <summary>
        /// Reads the head of the queue, so the queue must not be empty.
        /// </summary>
        public string CurrentFilename
        {
            get
            {
                return Path.GetFileName(downloadFiles[0]);
            }
        }

        public ResUpdateMgr()
        {
            dicResMap = new Dictionary<string, string>();
            downloadFiles = new List<string>();
        }

        public void SetCompleteUpdateHandler(CompletedUpdateHandler handler)
        {
            completedUpdateHandler = handler;
        }

        public void SetCompleteDownloadHandler(CompletedDownloadHandler handler)
        {
            completedDownloadHandler = handler;
        }

        public void SetErrorDownloadHandler(ErrorDownloadHandler handler)
        {
            errorDownloadHandler = handler;
        }

        public void SetProgressHandler(ProgressHandler handler)
        {
            progressHandler = handler;
        }

        /// <summary>
        /// Each line needs at least four comma fields: the first is the URL and the fourth is the
        /// file name key, and the middle two are ignored. Entries build up across calls, and
        /// Dictionary.Add throws if a file name is already present, including one from an earlier
        /// call.
        /// </summary>
        public bool LoadIndexFile(string filepath)
        {
            if (filepath == null || filepath.Length == 0)
                return false;
            using (StreamReader reader = new StreamReader(filepath))
            {
                if (reader == null)
                    return false;
                string line = "";
                while ((line = reader.ReadLine()) != null)
                {
                    string[] des = line.Trim().Split(',');
                    if (des.Length < 4)
                        continue;
                    string url = des[0].Trim();
                    string filename = des[3].Trim();
                    dicResMap.Add(filename, url);
                }
            }
            return true;
        }

        /// <summary>
        /// Writes each entry as URL, two empty fields and the file name, so the four-field layout
        /// reads back through LoadIndexFile; line order follows dictionary enumeration.
        /// </summary>
        public bool SaveIndexFile(string filepath)
        {
            if (filepath == null || filepath.Length == 0)
                return false;

            if (dicResMap == null)
                return false;

            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, string> kv in dicResMap)
                lines.Add(kv.Value + ",,," + kv.Key);
            File.WriteAllLines(filepath, lines);
            return true;
        }
public void AddDownloadRes(string uri)
{
    if (uri == null || uri.Length == 0)
        return;
    if (downloadFiles != null)
        downloadFiles.Add(uri);
}

/// <summary>
/// Array entries are added as given, without the per-item empty check of the single-URI overload.
/// </summary>
public void AddDownloadRes(string[] uriArray)
{
    if (uriArray == null || uriArray.Length == 0)
        return;
    if (downloadFiles != null)
        downloadFiles.AddRange(uriArray);
}

public bool CheckUpdate()
{
    return true;
}

/// <summary>
/// The total is fixed here. URIs added after this call stay in the queue but do not extend the run,
/// because HasDownloadNext compares counters, not the queue.
/// </summary>
public void StartUpdate()
{
    totalDownloadCount = downloadFiles.Count;
    completedDownloadCount = 0;
    currentDownloadIndex = 0;
    rate = 0;
    isDownloadFinish = false;
    isUpdating = true;
    if (HasDownloadNext())
        StartDownloadNext();
}

/// <summary>
/// Keeps the counters, so it resumes at the current head, which is the URI that failed if the last
/// download failed.
/// </summary>
public void ReStartUpdate()
{
    if (HasDownloadNext())
        StartDownloadNext();
}

public bool IsNeedUpdate()
{
    return downloadFiles.Count > 0;
}

public void ClearUpdate()
{
    downloadFiles.Clear();
    totalDownloadCount = 0;
    completedDownloadCount = 0;
    currentDownloadIndex = 0;
}

/// <summary>
/// Example: with a total of 3 and 3 completed, it returns false and the run ends.
/// </summary>
private bool HasDownloadNext()
{
    if (totalDownloadCount > 0 && totalDownloadCount > completedDownloadCount)
        return true;
    return false;
}

/// <summary>
/// The URI is split into a file name and the directory URL that the downloader expects. Example:
/// for a path of /res/a.ab, the file name is a.ab and the URL is the scheme, authority and /res;
/// for /a.ab the URL is just the scheme and authority.
/// </summary>
private void StartDownloadNext()
{
    currentDownloadIndex = completedDownloadCount;
    string uri = downloadFiles[0];
    string filename = Path.GetFileName(uri);
    Uri tempUri = new Uri(uri);
    string url = tempUri.Scheme + "://" + tempUri.Authority + tempUri.AbsolutePath.Substring(0, tempUri.AbsolutePath.LastIndexOf("/"));
    _downloader.Download(filename, url, OnDownloadFinish, OnProgress);
}

private void RemoveDownloadedUri()
{
    if (downloadFiles.Count > 0)
        downloadFiles.RemoveAt(0);
}

/// <summary>
/// Example: after the third of four downloads, rate is 3 / 4 = 0.75.
/// </summary>
private void CompleteDownloadUri(string name)
{
    ++completedDownloadCount;
    rate = (double)completedDownloadCount / totalDownloadCount;
    if (completedDownloadHandler != null)
        completedDownloadHandler(name);
}

/// <summary>
/// Needs the downloader set and a non-empty queue, since it asks about the head file.
/// </summary>
public float GetProgress()
{
    return _downloader.GetProgress(CurrentFilename);
}

        /// <summary>
        /// A finished file is written under cacheFolder by its file name part, and FileMode.Create
        /// overwrites any existing copy. Counting and the completed handler run before the head is
        /// removed, so CurrentFilename inside that handler still names the finished file. Statuses
        /// other than finished and failed are ignored.
        /// </summary>
        private void OnDownloadFinish(string name, DownloadStatus st)
        {
            if (st.status == DownloadStatus.ST_FINISHED)
            {
                string filename = Path.GetFileName(name);
                using (Stream stream = new FileStream(Path.Combine(cacheFolder, filename), FileMode.Create, FileAccess.Write))
                {
                    stream.Write(st.result, 0, st.result.Length);
                    stream.Flush();
                }
                CompleteDownloadUri(filename);
                RemoveDownloadedUri();
                if (HasDownloadNext())
                    StartDownloadNext();
                else
                {
                    isUpdating = false;
                    isDownloadFinish = true;
                    if (completedUpdateHandler != null)
                        completedUpdateHandler();
                }
            }
            else if (st.status == DownloadStatus.ST_FAILED)
            {
                if (errorDownloadHandler != null)
                {
                    string filename = Path.GetFileName(name);
                    errorDownloadHandler(filename, st.error);
                }
            }
        }

private void OnProgress(string filename, float progress)
{
    if (progressHandler != null)
        progressHandler.Invoke(filename, progress);
}

/// <summary>
/// Loads both index files, merges the second into the first and saves the result back over
/// filePath1, while filePath2 is only read. A missing file, a failed load or a failed save returns
/// false; any failure before the save leaves filePath1 unchanged. The next three methods follow the
/// same steps with their own file types.
/// </summary>
public bool MergeConfigIndexFile(string filePath1, string filePath2)
{
    if (!File.Exists(filePath1) || !File.Exists(filePath2))
    {
        Debug.LogError("Not exist path filePath1 = " + filePath1 + ", or filePath2=" + filePath2);
        return false;
    }
    ResIdxFile resIdxFile1 = new ResIdxFile();
    if (!resIdxFile1.Load(filePath1))
    {
        Debug.Log("ERROR:MergeConfigIndexFile, load config index file error! file path = " + filePath1);
        return false;
    }
    ResIdxFile resIdxFile2 = new ResIdxFile();
    if (!resIdxFile2.Load(filePath2))
    {
        Debug.Log("ERROR:MergeConfigIndexFile, load config index file error! file path = " + filePath2);
        return false;
    }
    resIdxFile1.MergeWith(resIdxFile2, true);  //前面的文件覆盖第二个文件
    if (!resIdxFile1.Save(filePath1))
    {
        Debug.Log("ERROR:OnCompletedDownload, save config index file error! file path = " + filePath1);
        return false;
    }
    return true;
}

public bool MergeAssetMapFile(string filePath1, string filePath2)
{
    if (!File.Exists(filePath1) || !File.Exists(filePath2))
    {
        Debug.LogError("newAssetMapPath is not exist!" + filePath1 + ", " + filePath2);
        return false;
    }
    ResAssetMapFile resAssetMapFile1 = new ResAssetMapFile();
    if (!resAssetMapFile1.Load(filePath1))
    {
        Debug.Log("ERROR:MergeAssetMapFile, load asset map file error! file path = " + filePath1);
        return false;
    }
    ResAssetMapFile resAssetMapFile2 = new ResAssetMapFile();
    if (!resAssetMapFile2.Load(filePath2))
    {
        HDebug.Log("ERROR:MergeAssetMapFile, load asset map file error! file path = " + filePath2);
        return false;
    }
    resAssetMapFile1.MergeWith(resAssetMapFile2, true);  //前面的文件覆盖第二个文件
    if (!resAssetMapFile1.Save(filePath1))
    {
        Debug.Log("ERROR:MergeAssetMapFile, save asset map file error! file path = " + filePath1);
        return false;
    }
    return true;
}

/// <summary>
/// Unlike the two methods above, a missing file here returns false without logging.
/// </summary>
public bool MergeBundleMapFile(string filePath1, string filePath2)
{
    if (!File.Exists(filePath1) || !File.Exists(filePath2))
    {
        return false;
    }
    ResBundleMapFile resBundleMapFile1 = new ResBundleMapFile();
    if (!resBundleMapFile1.Load(filePath1))
    {
        Debug.Log("ERROR:MergeBundleMapFile, load bundle map file error! file path = " + filePath1);
        return false;
    }
    ResBundleMapFile resBundleMapFile2 = new ResBundleMapFile();
    if (!resBundleMapFile2.Load(filePath2))
    {
        Debug.Log("ERROR:MergeBundleMapFile, load bundle map file error! file path = " + filePath2);
        return false;
    }
    resBundleMapFile1.MergeWith(resBundleMapFile2, true);  //前面的文件覆盖后面的文件
    if (!resBundleMapFile1.Save(filePath1))
    {
        Debug.Log("ERROR:MergeBundleMapFile, save bundle map file error! file path = " + filePath1);
        return false;
    }
    return true;
}

public bool MergeBundleMetFile(string filePath1, string filePath2)
{
    if (!File.Exists(filePath1) || !File.Exists(filePath2))
    {
        return false;
    }
    ResBundleMetFile resBundleMetFile1 = new ResBundleMetFile();
    if (!resBundleMetFile1.Load(filePath1))
    {
        Debug.Log("ERROR:MergeBundleMetFile, load bundle met file error! file path = " + filePath1);
        return false;
    }
    ResBundleMetFile resBundleMetFile2 = new ResBundleMetFile();
    if (!resBundleMetFile2.Load(filePath2))
    {
        Debug.Log("ERROR:MergeBundleMetFile, load bundle map met error! file path = " + filePath2);
        return false;
    }
    resBundleMetFile1.MergeWith(resBundleMetFile2, true);  //前面的文件覆盖后面的文件
    if (!resBundleMetFile1.Save(filePath1))
    {
        Debug.Log("ERROR:MergeBundleMetFile, save bundle met file error! file path = " + filePath1);
        return false;
    }
    return true;
}
    }
}
