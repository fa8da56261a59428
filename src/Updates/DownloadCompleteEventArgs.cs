/*
 * Carries the downloaded file's path and its size in bytes to DownloadComplete handlers. Both
 * values are fixed when the object is built.
 */
using System;

namespace SELVEREN.Common.Updates
{
    public class DownloadCompleteEventArgs : EventArgs
    {
        public DownloadCompleteEventArgs(string downloadPath, long fileSize)
        {
            DownloadPath = downloadPath;
            FileSize = fileSize;
        }

        public string DownloadPath { get; private set; }

        public long FileSize { get; private set; }
    }
}
