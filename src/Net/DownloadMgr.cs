/*
 * Runs each HTTP download on a thread-pool task that reads the whole body into memory. Workers
 * never call handlers directly. Under syncRoot, they record progress in a shared map and queue
 * callbacks, and Update drains that queue on its caller's thread. GetProgress reads the map, so
 * polling works without Update, but finish and progress handlers run only when Update is ticked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace Nova.Net
{
    /// <summary>
    /// Downloads files over HTTP in the background. Progress and finish callbacks are queued and
    /// run by Update, on the thread that calls it.
    /// </summary>
    public class DownloadMgr
    {
        /// <summary>
        /// One HttpClient is shared by every instance and every download.
        /// </summary>
        private static HttpClient client = new HttpClient();
        private string serverUrl = "";
        private object syncRoot = new object();
        private Dictionary<string, float> progressDic = new Dictionary<string, float>();
        private List<Action> callbacks = new List<Action>();

        public void Start(DownloadMgrConfig conf)
        {
            if (conf != null)
            {
                serverUrl = conf.server_url;
            }
        }

        /// <summary>
        /// Downloads name from the server url of the config.
        /// </summary>
        public void Download(string name, Action<string, DownloadStatus> finish)
        {
            Download(name, serverUrl, finish, null);
        }

        /// <summary>
        /// Downloads url + "/" + filename.
        /// </summary>
        public void Download(string filename, string url, Action<string, DownloadStatus> finish, Action<string, float> progress)
        {
            // Resets any earlier value for the name to 0 before the task starts, so a poll never
            // sees a finished value left from a previous download.
            SetProgress(filename, 0f, null);
            Task.Run(() => Fetch(filename, url + "/" + filename, finish, progress));
        }

        public float GetProgress(string filename)
        {
            lock (syncRoot)
            {
                return progressDic.TryGetValue(filename, out float value) ? value : 0f;
            }
        }

        public void Update()
        {
            List<Action> ready;
            lock (syncRoot)
            {
                // Copies and clears the queue under the lock, then runs the callbacks outside it.
                // Callbacks can therefore start new downloads that take the lock, and anything
                // queued meanwhile waits for the next Update.
                ready = new List<Action>(callbacks);
                callbacks.Clear();
            }
            foreach (Action callback in ready)
            {
                callback();
            }
        }

        private async Task Fetch(string filename, string uri, Action<string, DownloadStatus> finish, Action<string, float> progress)
        {
            DownloadStatus st = new DownloadStatus();
            try
            {
                using (HttpResponseMessage response = await client.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead))
                {
                    response.EnsureSuccessStatusCode();
                    // A missing Content-Length gives 0, which turns off intermediate progress
                    // below.
                    long total = response.Content.Headers.ContentLength ?? 0;
                    using (Stream input = await response.Content.ReadAsStreamAsync())
                    using (MemoryStream output = new MemoryStream())
                    {
                        byte[] buffer = new byte[65536];
                        int read;
                        while ((read = await input.ReadAsync(buffer, 0, buffer.Length)) > 0)
                        {
                            output.Write(buffer, 0, read);
                            // Only strictly partial lengths are reported, so these values stay
                            // below 1. Example: 65536 of 262144 bytes reports 0.25.
                            if (output.Length < total)
                            {
                                SetProgress(filename, (float)output.Length / total, progress);
                            }
                        }
                        st.result = output.ToArray();
                    }
                }
                SetProgress(filename, 1f, progress);
                st.status = DownloadStatus.ST_FINISHED;
            }
            catch (Exception e)
            {
                // Any exception, including a non-success status, ends here with result left null.
                // Progress keeps its last value, so a poller waiting for 1 never sees it.
                st.status = DownloadStatus.ST_FAILED;
                st.error = new DownloadException("download failed: " + uri + ", " + e.Message, e);
            }
            lock (syncRoot)
            {
                // The finish callback is queued on both paths, after any progress callback.
                callbacks.Add(() => finish(filename, st));
            }
        }

        private void SetProgress(string filename, float value, Action<string, float> progress)
        {
            lock (syncRoot)
            {
                progressDic[filename] = value;
                if (progress != null)
                {
                    callbacks.Add(() => progress(filename, value));
                }
            }
        }
    }
}
