/*
 * Runs the FTP update classes against a real pyftpdlib server, started with python3 for each test
 * on a free local port. The constructor builds a served directory holding app.zip with a setup.exe
 * entry and a 4 MiB big.zip, starts the server and waits until its port accepts connections.
 * Dispose restores the synchronization context, stops the server and deletes the temp tree. Each
 * test subscribes to the update's events, runs DownloadAsync through Download and waits on a
 * TaskCompletionSource filled by those events.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using SELVEREN.Common.Tests.Licensing;
using SELVEREN.Common.Updates;
using Xunit;

namespace SELVEREN.Common.Tests.Updates
{
    /// <summary>Downloads from Debian's pyftpdlib on 127.0.0.1, serving a temp directory.</summary>
    public sealed class FtpSoftwareUpdateTests : IDisposable
    {
        /// <summary>
        /// Bounds server startup, each awaited download event and the wait for the cancelled file
        /// to disappear.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(15);
        private readonly string _root = Directory.CreateTempSubdirectory("updates").FullName;
        private readonly int _port = LocalHttpListener.FreePort();
        private readonly Process _ftp;
        /// <summary>
        /// Captured before Download installs its own context, so Dispose can put the thread's
        /// original one back.
        /// </summary>
        private readonly SynchronizationContext _previousContext = SynchronizationContext.Current;

        public FtpSoftwareUpdateTests()
        {
            var served = Directory.CreateDirectory(Path.Combine(_root, "served")).FullName;
            using (var zip = ZipFile.Open(Path.Combine(served, "app.zip"), ZipArchiveMode.Create))
            using (var writer = new StreamWriter(zip.CreateEntry("setup.exe").Open()))
            {
                writer.Write("installer");
            }
            // 4 << 20 is 4,194,304 zero bytes; the cancel test relies on this transfer still
            // running when its first progress event cancels it.
            File.WriteAllBytes(Path.Combine(served, "big.zip"), new byte[4 << 20]);
            var start = new ProcessStartInfo("/usr/bin/python3", $"-m pyftpdlib -i 127.0.0.1 -p {_port} -d {served}")
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            _ftp = Process.Start(start);
            // Both redirected streams are read asynchronously so the server cannot block on a full
            // pipe.
            _ftp.BeginOutputReadLine();
            _ftp.BeginErrorReadLine();
            Assert.True(SpinWait.SpinUntil(Listening, Wait), "pyftpdlib did not start");
        }

        public void Dispose()
        {
            SynchronizationContext.SetSynchronizationContext(_previousContext);
            // WaitForExit after Kill lets the process end before its served directory is deleted.
            _ftp.Kill();
            _ftp.WaitForExit();
            Directory.Delete(_root, true);
        }

        private bool Listening()
        {
            try
            {
                using (new TcpClient("127.0.0.1", _port)) return true;
            }
            catch (SocketException)
            {
                Thread.Sleep(20);
                return false;
            }
        }

        /// <summary>DownloadAsync posts its events to the caller's SynchronizationContext, so the test thread gets one.</summary>
        private T Download<T>(DownloadableSoftwareUpdate update, string directory, TaskCompletionSource<T> done)
        {
            // The base SynchronizationContext posts to the thread pool, so the event handlers run
            // off the test thread; hence Interlocked for the progress count.
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            update.DownloadAsync(directory);
            // If a handler faulted the task with TrySetException, Wait throws and the test fails
            // with the download's exception.
            Assert.True(done.Task.Wait(Wait), "no download event");
            return done.Task.Result;
        }

        [Fact]
        public void DownloadsAndExtractsTheZipReportingProgress()
        {
            var directory = Path.Combine(_root, "download");
            var update = new FtpZipSoftwareUpdate(new Version(2, 0), $"127.0.0.1:{_port}/app.zip", null, "setup.exe");
            var progress = 0;
            var done = new TaskCompletionSource<DownloadCompleteEventArgs>();
            update.DownloadProgressChanged += (s, e) => Interlocked.Increment(ref progress);
            update.DownloadComplete += (s, e) => done.TrySetResult(e);
            update.DownloadError += (s, e) => done.TrySetException(e.Exception);

            Assert.False(update.CanInstall(directory));
            var complete = Download(update, directory, done);

            Assert.Equal(Path.Combine(directory, "app.zip"), complete.DownloadPath);
            // FileSize reported by the event must match the bytes actually written to
            // DownloadPath.
            Assert.Equal(new FileInfo(complete.DownloadPath).Length, complete.FileSize);
            Assert.True(progress > 0);
            Assert.True(update.CanInstall(directory));
            // The zip is extracted into the same directory, so its setup.exe entry lands beside
            // app.zip.
            Assert.Equal("installer", File.ReadAllText(Path.Combine(directory, "setup.exe")));
        }

        [Fact]
        public void MissingRemoteFileRaisesDownloadErrorAndLeavesNothingToInstall()
        {
            var directory = Path.Combine(_root, "download");
            var update = new FtpExeSoftwareUpdate(new Version(2, 0), $"127.0.0.1:{_port}/missing.exe", null, "missing.exe", new NetworkCredential("anonymous", "test@"));
            var done = new TaskCompletionSource<Exception>();
            update.DownloadComplete += (s, e) => done.TrySetResult(null);
            // Here an error completes the task normally so its exception type can be asserted; a
            // completion event would yield null and fail IsType.
            update.DownloadError += (s, e) => done.TrySetResult(e.Exception);

            Assert.IsType<WebException>(Download(update, directory, done));
            Assert.Throws<InvalidOperationException>(() => update.StartInstall(directory));
        }

        [Fact]
        public void CancelDownloadAsyncStopsTheDownloadAndRemovesThePartialFile()
        {
            var directory = Path.Combine(_root, "download");
            var update = new FtpZipSoftwareUpdate(new Version(2, 0), $"127.0.0.1:{_port}/big.zip", null, "setup.exe", new NetworkCredential("anonymous", "test@"));
            var cancelled = new TaskCompletionSource<bool>();
            var done = new TaskCompletionSource<bool>();
            update.DownloadProgressChanged += (s, e) =>
            {
                // Cancels from inside the first progress event; Download waits on cancelled, not
                // on done.
                update.CancelDownloadAsync();
                cancelled.TrySetResult(true);
            };
            update.DownloadComplete += (s, e) => done.TrySetResult(true);
            update.DownloadError += (s, e) => done.TrySetException(e.Exception);

            Download(update, directory, cancelled);

            Assert.True(SpinWait.SpinUntil(() => !File.Exists(Path.Combine(directory, "big.zip")), Wait));
            // After cancelling, neither DownloadComplete nor DownloadError may fire; an error
            // would fault done and make Wait throw.
            Assert.False(done.Task.Wait(300));
        }
    }
}
