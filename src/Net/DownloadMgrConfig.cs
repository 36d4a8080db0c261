/*
 * Holds the server URL that DownloadMgr.Start copies for later downloads.
 */
namespace Nova.Net
{
    public class DownloadMgrConfig
    {
        public string server_url = "";
    }
}
