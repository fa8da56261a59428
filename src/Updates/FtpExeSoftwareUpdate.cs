/*
 * FTP update whose install step runs an executable from the download directory, named when the
 * object is built. Its download needs no post-processing, so every finished download is reported
 * as complete. StartInstall throws when the executable is missing. Otherwise it returns false only
 * if starting the process fails.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;

namespace SELVEREN.Common.Updates
{
    public class FtpExeSoftwareUpdate : FtpSoftwareUpdate
    {
        public FtpExeSoftwareUpdate(Version version, string downloadLocation, DateTime? releaseDate, string installExecutableName, NetworkCredential networkCredential)
			: base(version, downloadLocation, releaseDate, networkCredential)
        {
            // Checked here because CanInstall and StartInstall pass this name to Path.Combine.
            if (installExecutableName == null)
            {
                throw new ArgumentNullException("installExecutableName");
            }
            InstallExecutableName = installExecutableName;
        }

        public FtpExeSoftwareUpdate(Version version, string downloadLocation, DateTime? releaseDate, string installExecutableName)
			: base(version, downloadLocation, releaseDate)
        {
            if (installExecutableName == null)
            {
                throw new ArgumentNullException("installExecutableName");
            }
            InstallExecutableName = installExecutableName;
        }

        public string InstallExecutableName { get; private set; }

        public override bool CanInstall(string downloadDirectory)
        {
            // Only the file's existence is checked, not whether it can actually run.
            return File.Exists(Path.Combine(downloadDirectory, InstallExecutableName));
        }

        public override bool StartInstall(string downloadDirectory)
        {
            // This throw sits outside the try below, so a missing installer surfaces as an
            // exception rather than a false result.
            if (!CanInstall(downloadDirectory))
            {
                throw new InvalidOperationException("The software update is not available to install.");
            }
            var installerFile = Path.Combine(downloadDirectory, InstallExecutableName);
            try
            {
                // Disposing the Process object only releases its handle; the installer keeps
                // running.
                using var installProcess = new Process
                                    {
                                        StartInfo = new ProcessStartInfo(installerFile)
                                    };
                installProcess.Start();
                try
                {
                    // Waits at most 30 seconds for the installer to become idle, then returns true
                    // whether or not it did.
                    installProcess.WaitForInputIdle(30000);
                }
                catch (InvalidOperationException)
                {
                    // An installer without a message loop has no idle state to wait for; it is running all the same.
                }
                return true;
            }
            catch (Exception)
            {
                // Any failure to start, such as a missing permission or a bad image, is reported
                // only as false.
                return false;
            }
        }

        /// <summary>
        /// True lets the base class raise DownloadComplete right after the file is written.
        /// </summary>
        protected override bool PostProcessDownload(string filePath)
        {
            return true;
        }
    }
}
