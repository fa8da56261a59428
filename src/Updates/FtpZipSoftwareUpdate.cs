/*
 * FTP update whose downloaded file is a zip archive. Extracts it into the same directory,
 * overwriting existing files, and reports progress by entries extracted. Installation then runs
 * the named executable through the base class. Extraction failures are reported as DownloadError
 * here, because returning false suppresses the completion event.
 */
using System;
using System.IO;
using System.Net;
using Ionic.Zip;

namespace SELVEREN.Common.Updates
{
    public class FtpZipSoftwareUpdate : FtpExeSoftwareUpdate
    {
        public FtpZipSoftwareUpdate(Version version, string downloadLocation, DateTime? releaseDate, string installExecutableName, NetworkCredential networkCredential)
            : base(version, downloadLocation, releaseDate, installExecutableName, networkCredential)
        {
        }

        public FtpZipSoftwareUpdate(Version version, string downloadLocation, DateTime? releaseDate, string installExecutableName)
            : base(version, downloadLocation, releaseDate, installExecutableName)
        {
        }

        protected override bool PostProcessDownload(string filePath)
        {
            try
            {
                // A 0-of-0 progress call marks the switch from downloading to extracting.
                OnDownloadProgressChanged(0, 0, "Extracting software update...");
                if (File.Exists(filePath))
                {
                    using (var zipFile = new ZipFile(filePath))
                    {
						zipFile.ExtractProgress += OnZipProgressChanged;
                        // Extracts next to the archive, and the archive itself stays in place. The
                        // executable must be inside the zip for CanInstall to succeed.
                        zipFile.ExtractAll(Path.GetDirectoryName(filePath), ExtractExistingFileAction.OverwriteSilently);
                        return true;
                    }
                }

                OnDownloadError(new FileNotFoundException(	"The software update file was not found."));
                return false;
            }
            catch (Exception ex)
            {
                // Raised on the background download thread, not on the captured context.
                OnDownloadError(ex);
                return false;
            }
        }

		private void OnZipProgressChanged(object sender, ExtractProgressEventArgs e)
		{
			// Progress counts entries, not bytes. Example: 3 of 10 entries gives 3 and 10.
			OnDownloadProgressChanged(e.EntriesExtracted, e.EntriesTotal, "Extracting software update...");
		}
    }
}
