/*
 * Carries the outcome of one resource load to its callback: a status code, the file path on
 * success, and the loader's own state when the loader was not ready.
 */
using UnityEngine;

namespace Nova.Resource
{
    public class ResLoadStatus
    {
        public const int ST_OK = 0;
        public const int ST_RESLOADER_NOT_READY = 1;
        public const int ST_UNKNOWN_RES = 2;
        public const int ST_RES_NOT_EXIST = 3;
        public const int ST_DOWNLOAD_ERROR = 4;
        public const int ST_UNCOMPRESS_ERROR = 5;
        public const int ST_ILLEAGAL_NAME = 6;

        public int status;
        /// <summary>
        /// Set only together with ST_OK.
        /// </summary>
        public string res_path = "";
        public int resloaderStatus;
    }
}
