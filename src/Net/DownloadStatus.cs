namespace Nova.Net
{
    /// <summary>
    /// Outcome of one download: its status, the bytes on success, the error on failure.
    /// </summary>
    public class DownloadStatus
    {
        public const int ST_FINISHED = 0;
        public const int ST_CANCELLED = -1;
        public const int ST_FAILED = -2;

        public int status;
        public byte[] result;
        public DownloadException error;
    }
}
