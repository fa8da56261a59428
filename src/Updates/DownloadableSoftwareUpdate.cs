/*
 * Base for an update that can be downloaded and then installed. It holds the version, download
 * location and optional release date. It raises completion, error and progress events through
 * protected On* methods that subclasses call while downloading. Subclasses supply the download,
 * cancel and install steps.
 */
using System;

namespace SELVEREN.Common.Updates
{
    public abstract class DownloadableSoftwareUpdate
    {
        protected DownloadableSoftwareUpdate(Version version, string downloadLocation, DateTime? releaseDate)
        {
            Version = version;
            DownloadUrl = downloadLocation;
            ReleaseDate = releaseDate;
        }

        public event EventHandler<DownloadCompleteEventArgs> DownloadComplete;

        public event EventHandler<ExceptionEventArgs> DownloadError;

        public event EventHandler<ProgressEventArgs> DownloadProgressChanged;

        public string DownloadUrl { get; private set; }

        public DateTime? ReleaseDate { get; private set; }

        public Version Version { get; private set; }

        public abstract bool CanInstall(string downloadDirectory);

        public abstract void CancelDownloadAsync();

        public abstract void DownloadAsync(string downloadDirectory);

        protected virtual void OnDownloadComplete(string downloadedFile, long fileSize)
        {
            // The ?. makes raising with no subscribers do nothing. Handlers run on whatever thread
            // calls this method.
            DownloadComplete?.Invoke(this, new DownloadCompleteEventArgs(downloadedFile, fileSize));
        }

        protected virtual void OnDownloadError(Exception exception)
        {
            DownloadError?.Invoke(this, new ExceptionEventArgs(exception));
        }

        /// <summary>
        /// Subclasses may pass a total of zero, so handlers must not divide by it blindly.
        /// </summary>
        protected virtual void OnDownloadProgressChanged(long currentWork, long totalWork, string status)
        {
            DownloadProgressChanged?.Invoke(this, new ProgressEventArgs(currentWork, totalWork, status));
        }

        public abstract bool StartInstall(string downloadDirectory);
    }
}
