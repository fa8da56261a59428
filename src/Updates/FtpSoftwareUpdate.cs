/*
 * Downloads one file over FTP on a background task and reports byte progress. It then hands the
 * file to the subclass's PostProcessDownload and raises DownloadComplete on the synchronization
 * context captured in DownloadAsync. The file size comes from an FTP SIZE request. If that fails,
 * the size is parsed from a directory listing, and if it is still zero a fixed value is used
 * instead. Cancellation runs through a token. It deletes the partial file and ends the task as
 * canceled, so no error event fires. Other faults are sent back to the captured context as
 * DownloadError.
 */
using System;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using SELVEREN.Common.IO;

namespace SELVEREN.Common.Updates
{
    public abstract class FtpSoftwareUpdate : DownloadableSoftwareUpdate
    {
        /// <summary>
        /// Matches one Unix-style listing line: permissions, link count, owner, group, size, date
        /// and name. Group 5 is the size in bytes.
        /// </summary>
        private static readonly Regex ListRegex = new Regex("^(d?[-rwxstT]+)\\s+(\\d+)\\s+(\\w+)\\s+(\\w+)\\s+(\\d+)\\s+(\\w+\\s+\\d+\\s+\\d+:\\d+)\\s+(.*)", RegexOptions.Compiled);
        private readonly NetworkCredential _credentials;
        private readonly Uri _downloadUri;
        private readonly string _fileName;
        private CancellationTokenSource _tokenSource;

        protected FtpSoftwareUpdate(Version version, string downloadLocation, DateTime? releaseDate, NetworkCredential networkCredential)
            : base(version, downloadLocation, releaseDate)
        {
            _credentials = networkCredential;
            _fileName = Path.GetFileName(downloadLocation);
            _downloadUri = new Uri("ftp://" + downloadLocation);
        }

        protected FtpSoftwareUpdate(Version version, string downloadLocation, DateTime? releaseDate)
            : this(version, downloadLocation, releaseDate, new NetworkCredential("anonymous", "anonymous@"))
        {
        }

        /// <summary>
        /// Before the first DownloadAsync this does nothing. Afterwards it cancels the token of the
        /// most recent download.
        /// </summary>
        public override void CancelDownloadAsync()
        {
            if (_tokenSource != null)
            {
                _tokenSource.Cancel();
            }
        }

        public override void DownloadAsync(string downloadDirectory)
        {
            // Throws if the calling thread has no synchronization context. Call it from a thread
            // that has one, such as a UI thread.
            var currentContext = TaskScheduler.FromCurrentSynchronizationContext();
            // Each call replaces the token source; an earlier download keeps the old token, and
            // CancelDownloadAsync can no longer reach it.
            _tokenSource = new CancellationTokenSource();
            Task.Factory.StartNew(() => DownloadUpdate(_tokenSource.Token, downloadDirectory, currentContext), _tokenSource.Token)
                .ContinueWith(result =>
                              {
                                  // The token is passed to StartNew, so a cancellation thrown by
                                  // the token ends the task as canceled, not faulted. Only faults
                                  // get past this check.
                                  if (!result.IsFaulted || result.IsCanceled)
                                  {
                                      return;
                                  }
                                  Task.Factory.StartNew(() =>
                                                        {
                                                            if (result.Exception != null)
                                                            {
                                                                // A single inner exception is unwrapped so handlers
                                                                // see, for example, the WebException itself rather
                                                                // than an AggregateException.
                                                                OnDownloadError(result.Exception.InnerExceptions.Count == 1
                                                                                    ? result.Exception.InnerExceptions[0]
                                                                                    : result.Exception);
                                                            }
                                                            else
                                                            {
                                                                OnDownloadError(new Exception("An unknown error occurred."));
                                                            }
                                                        }, CancellationToken.None, TaskCreationOptions.None, currentContext);
                              });
        }

        private static FtpWebRequest GetFtpWebRequest(Uri uri, ICredentials credentials)
        {
            var ftpRequest = WebRequest.Create(uri) as FtpWebRequest;
            if (ftpRequest == null)
            {
                throw new WebException("The web request could not be created.");
            }
            ftpRequest.Credentials = credentials;
            // Waits 3 seconds for each response. ReadWriteTimeout -1 means stream reads never time
            // out. Passive and binary modes are set for every request.
            ftpRequest.Timeout = 3000;
            ftpRequest.ReadWriteTimeout = -1;
            ftpRequest.UsePassive = true;
            ftpRequest.UseBinary = true;
            return ftpRequest;
        }

        private void DownloadUpdate(CancellationToken token, string downloadPath, TaskScheduler context)
        {
            token.ThrowIfCancellationRequested();
            var request = GetFtpWebRequest(_downloadUri, _credentials);
            // Servers that reject SIZE throw a WebException, which switches to the listing
            // fallback below.
            request.Method = WebRequestMethods.Ftp.GetFileSize;
            long contentLength = 0;
            try
            {
                using (var response = request.GetResponse())
                {
                    contentLength = response.ContentLength;
                }
                token.ThrowIfCancellationRequested();
            }
            catch (WebException)
            {
                request = GetFtpWebRequest(_downloadUri, _credentials);
                request.Method = WebRequestMethods.Ftp.ListDirectoryDetails;

                using (var response = request.GetResponse())
                using (var responseStream = response.GetResponseStream())
                {
                    if (responseStream == null)
                    {
                        throw new WebException("The web request did not return a valid stream to the update.");
                    }
                    using (var reader = new StreamReader(responseStream))
                    {
                        var detailsResponse = reader.ReadToEnd().Trim();
                        var listMatch = ListRegex.Match(detailsResponse);
                        if (listMatch.Groups.Count >= 5)
                        {
                            // Groups.Count counts the pattern's groups whether or not it matched.
                            // On no match, group 5 is empty, TryParse fails and sets contentLength
                            // to 0. Example: "-rw-r--r-- 1 ftp ftp 1048576 Jan 5 10:30 update.zip"
                            // gives 1048576.
                            long.TryParse(listMatch.Groups[5].Value, out contentLength);
                        }
                    }
                }
                token.ThrowIfCancellationRequested();
            }
            if (contentLength == 0)
            {
                // A fixed size stands in when none was found, so progress always has a nonzero
                // total.
                contentLength = 250000000;
            }

            request = GetFtpWebRequest(_downloadUri, _credentials);
            request.Method = WebRequestMethods.Ftp.DownloadFile;
            var filePath = Path.Combine(downloadPath, _fileName);
            long totalBytesRead = 0;
            using (var response = request.GetResponse())
            {
                try
                {
                    using (var responseStream = response.GetResponseStream())
                    {
                        if (responseStream == null)
                        {
                            throw new WebException("The web response did not return a stream to the update.");
                        }

                        // The whole download directory is deleted with its contents and recreated.
                        // This happens only after the server response opened, so a failed
                        // connection leaves the directory untouched.
                        var directoryEx = new DirectoryEx();
                        if (directoryEx.Exists(downloadPath))
                        {
                            directoryEx.Delete(downloadPath, true);
                        }
                        directoryEx.CreateDirectory(downloadPath, true);

                        using (var fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None))
                        {
                            var buffer = new byte[2048];
                            int bytesRead;
                            // Reads 2048-byte chunks. Cancellation is checked after each read, so
                            // the chunk read at that moment is not written; the file is deleted
                            // anyway.
                            while ((bytesRead = responseStream.Read(buffer, 0, buffer.Length)) != 0 && !token.IsCancellationRequested)
                            {
                                totalBytesRead += bytesRead;
                                fileStream.Write(buffer, 0, bytesRead);
                                // Raised on the background thread, not the captured context, so
                                // handlers that touch UI must marshal the call themselves.
                                OnDownloadProgressChanged(totalBytesRead, contentLength, "Downloading software update...");
                            }
                        }
                    }
                }
                catch (WebException)
                {
                    // During cancellation, network and file errors are swallowed. Otherwise they
                    // fault the task and become DownloadError.
                    if (!token.IsCancellationRequested)
                    {
                        throw;
                    }
                }
                catch (IOException)
                {
                    if (!token.IsCancellationRequested)
                    {
                        throw;
                    }
                }
            }

            if (token.IsCancellationRequested)
            {
                try
                {
                    // Removes the partial file. An IOException here is ignored so the cancellation
                    // still completes.
                    File.Delete(filePath);
                }
                catch (IOException)
                {
                }
            }
            // Throws when canceled, which ends the task as canceled, so no completion or error
            // event is raised.
            token.ThrowIfCancellationRequested();
            // On false no completion event is raised; the subclass reports its own error.
            if (!PostProcessDownload(filePath))
            {
                return;
            }
            // Reports the bytes actually written, not the expected size, on the captured context.
            Task.Factory.StartNew(() => OnDownloadComplete(filePath, totalBytesRead), CancellationToken.None, TaskCreationOptions.None, context);
        }

        protected abstract bool PostProcessDownload(string filePath);
    }
}
