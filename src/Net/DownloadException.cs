/*
 * Wraps a failed download's cause with a message naming the URI.
 */
using System;

namespace Nova.Net
{
    public class DownloadException : Exception
    {
        public DownloadException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
