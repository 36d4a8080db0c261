/*
 * Settings for ResLoader.Start, where empty strings select the default index name and folders.
 */
using UnityEngine;
using Nova.Net;
namespace Nova.Resource
{
    public class ResLoaderConfig
    {
        public string local_res_url = "";
        public string cache_folder = "";
        public string config_index_file = "";
        public int decompress_task_limit = 0;
        public DownloadMgrConfig download_mgr_conf = new DownloadMgrConfig();
    }
}
