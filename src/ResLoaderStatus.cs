/*
 * Loader states: ready is zero, preparing is positive, and the errors are negative for IsError.
 */
using UnityEngine;

namespace Nova.Resource
{
    public class ResLoaderStatus
    {
        public const int ST_READY = 0;
        public const int ST_PREPARE = 1;
        public const int ST_ERROR_DOWNLOAD_INDEX_FAILED = -1;
        public const int ST_ERROR_DOWNLOAD_INDEX_CANCELLED = -2;
    }
}
