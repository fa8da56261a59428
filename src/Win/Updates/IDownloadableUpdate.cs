/*
 * Receives download callbacks: progress counts with status text, the finished file and its size,
 * or an error.
 */
using System;

namespace SELVEREN.Common.Win.Updates;

public interface IDownloadableUpdate
{
    void OnDownloadComplete(string downloadedFile, long fileSize);

    void OnDownloadError(Exception exception);

    void OnDownloadProgressChanged(long currentWork, long totalWork, string status);
}
