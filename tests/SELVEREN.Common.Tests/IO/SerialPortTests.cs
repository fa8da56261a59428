/*
 * Drives the serial port library against a socat pseudo-terminal pair: each test opens one end
 * through SerialPortProvider and reads or writes the other end as a file. The constructor starts
 * socat and polls until both links appear, and Dispose kills socat and deletes the directory that
 * holds the links. The tests cover receiving with both event styles, writing bytes and strings,
 * the read loop's idle CPU use and its error report when the far end disappears, and a Disable
 * call made from inside the third error callback.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SELVEREN.Common.IO.Ports;
using SELVEREN.Common.Logging;
using Xunit;

namespace SELVEREN.Common.Tests.IO
{
    /// <summary>
    /// Each test gets a fresh pseudo-terminal pair from socat: the library opens one end as its port,
    /// the test reads and writes the other end as a plain file.
    /// The class runs alone, after the others, so their threads do not count in its CPU check.
    /// </summary>
    [Collection("Serial"), CollectionDefinition("Serial", DisableParallelization = true)]
    public sealed class SerialPortTests : IDisposable
    {
        /// <summary>
        /// Upper bound for every wait in these tests: socat start-up, data arriving, Disable
        /// completing and error events.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(5);
        private readonly string _dir = Directory.CreateTempSubdirectory("serial").FullName;
        private readonly Process _socat;
        private readonly SerialPortProvider _provider = new SerialPortProvider(new Log4NetLogger(typeof(SerialPortTests)));

        public SerialPortTests()
        {
            // Each address creates a raw pty with echo off and a symlink at the given path, so
            // bytes written at one link come out unchanged at the other.
            _socat = Process.Start("socat", $"pty,raw,echo=0,link={PortEnd} pty,raw,echo=0,link={OtherEnd}");
            var deadline = DateTime.UtcNow + Wait;
            // Polls every 10 ms for up to five seconds; if socat never creates the links the loop
            // just ends, and the test fails later when it opens them.
            while (!(File.Exists(PortEnd) && File.Exists(OtherEnd)) && DateTime.UtcNow < deadline)
            {
                Thread.Sleep(10);
            }
        }

        private string PortEnd => Path.Combine(_dir, "port");
        private string OtherEnd => Path.Combine(_dir, "other");

        public void Dispose()
        {
            // Waiting for socat to exit before deleting the directory keeps the delete from racing
            // the process.
            _socat.Kill();
            _socat.WaitForExit();
            Directory.Delete(_dir, true);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task EnableDeliversWhatTheOtherEndWritesAndDisableCloses(bool useTraditionalEvents)
        {
            // The theory runs once with each value of useTraditionalEvents, and both must pass the
            // same checks.
            using var port = _provider.GetPort(useTraditionalEvents);
            var wrapper = Assert.IsType<SerialPortWrapper>(port);
            var openChanges = 0;
            // Counts PortChanged raises: the test expects one on Enable and one more on the first
            // Disable, giving 2.
            wrapper.PortChanged += (_, _) => openChanges++;
            Assert.NotNull(_provider.GetPortNames());
            port.PortName = PortEnd;
            // Completes once five bytes have arrived in total, however many ReceiveData calls they
            // are split over.
            var receiver = new Receiver(5);
            await port.Enable(receiver);
            Assert.True(port.IsOpen);
            Assert.Equal(1, openChanges);

            using (var other = new FileStream(OtherEnd, FileMode.Open, FileAccess.Write))
            {
                other.Write(new byte[] { 1, 2, 3, 4, 5 });
                other.Flush();
                Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, await receiver.Received.Task.WaitAsync(Wait));
            }

            await port.Disable().WaitAsync(Wait);
            Assert.False(port.IsOpen);
            Assert.Equal(2, openChanges);
            // A second Disable on a port that is already closed must still complete, and the async
            // disposal after it must not throw.
            await port.Disable().WaitAsync(Wait);
            await wrapper.DisposeAsync();
        }

        [Fact]
        public async Task WritesArriveAtTheOtherEnd()
        {
            using var port = _provider.GetPort();
            port.PortName = PortEnd;
            await port.Enable(new Receiver(0));
            using var other = new FileStream(OtherEnd, FileMode.Open, FileAccess.Read);

            // 0x41 and 0x42 are ASCII "A" and "B", so together with the string "cd" the other end
            // should read "ABcd".
            await port.Write(new byte[] { 0x41, 0x42 });
            await port.Write("cd");

            var read = new byte[4];
            var total = 0;
            // ReadAsync may return fewer bytes than asked for, so the loop keeps reading at offset
            // total until all four have arrived, with each read bounded by Wait.
            while (total < read.Length)
            {
                total += await other.ReadAsync(read, total, read.Length - total).WaitAsync(Wait);
            }
            Assert.Equal("ABcd", Encoding.ASCII.GetString(read));
            await port.Disable().WaitAsync(Wait);
        }

        [Fact]
        public async Task IdleReadLoopWaitsAndAFarEndGoneReportsReadFail()
        {
            // await using disposes the wrapper asynchronously when the test ends, after socat has
            // already been killed.
            await using var port = (SerialPortWrapper)_provider.GetPort();
            port.PortName = PortEnd;
            // RunContinuationsAsynchronously keeps the test's continuation off the thread that
            // raises the event, and TrySetResult ignores any errors reported after the first.
            var failed = new TaskCompletionSource<SerialError>(TaskCreationOptions.RunContinuationsAsynchronously);
            port.ErrorReceived += (_, e) => failed.TrySetResult(e.EventType);
            await port.Enable(new Receiver(0));

            // A spinning read loop holds one thread for the whole second; idle, no thread comes near half.
            var before = ThreadTimes();
            await Task.Delay(1000);
            // Compares each thread's CPU time with its snapshot, and threads started during the
            // second count from zero. For example, a thread at 120 ms before and 180 ms after used
            // 60 ms, well under the 500 ms limit.
            Assert.All(ThreadTimes(), t => Assert.True(t.Value - before.GetValueOrDefault(t.Key) < TimeSpan.FromMilliseconds(500)));

            // Killing socat removes the far end, and the port is expected to raise ErrorReceived
            // with ReadFail.
            _socat.Kill();
            Assert.Equal(SerialError.ReadFail, await failed.Task.WaitAsync(Wait));
        }

        [Fact]
        public async Task DisableTakenOnTheThirdReadErrorEnds()
        {
            using var port = (SerialPortWrapper)_provider.GetPort();
            port.PortName = PortEnd;
            // Released once for each error, so the writing loop can wait for one error before it
            // sends the next byte.
            var errors = new SemaphoreSlim(0);
            var count = 0;
            // Set inside the handler on the third error; the loop waits for that error, so the
            // field is assigned before it is awaited.
            Task disabling = null;
            // The third error in a row turns the loop to events; Disable taken just before must still end.
            port.ErrorReceived += (_, _) =>
            {
                // Only the third error calls Disable, and it does so from inside the ErrorReceived
                // handler.
                if (++count == 3)
                {
                    disabling = port.Disable();
                }
                errors.Release();
            };
            await port.Enable(new FailingReceiver());
            using var other = new FileStream(OtherEnd, FileMode.Open, FileAccess.Write);
            // Each byte makes FailingReceiver throw, and the port reports each throw as one error,
            // so three bytes give three errors in a row.
            for (var i = 0; i < 3; i++)
            {
                other.WriteByte(1);
                other.Flush();
                Assert.True(await errors.WaitAsync(Wait));
            }
            // The Disable started inside the handler must finish within five seconds and leave the
            // port closed.
            await disabling.WaitAsync(Wait);
            Assert.False(port.IsOpen);
        }

        /// <summary>CPU time per thread; a thread that ends while being read counts as none.</summary>
        private static Dictionary<int, TimeSpan> ThreadTimes() =>
            Process.GetCurrentProcess().Threads.Cast<ProcessThread>().ToDictionary(t => t.Id, t =>
            {
                try { return t.TotalProcessorTime; } catch (InvalidOperationException) { return TimeSpan.Zero; }
            });

        private sealed class FailingReceiver : ISerialDataReceiver
        {
            /// <summary>
            /// Every call throws, so each delivery of data produces a receiver error.
            /// </summary>
            public void ReceiveData(Span<byte> data) => throw new IOException("receiver failed");
        }

        private sealed class Receiver : ISerialDataReceiver
        {
            private readonly MemoryStream _data = new MemoryStream();
            private readonly int _expected;

            public Receiver(int expected) => _expected = expected;

            /// <summary>
            /// Completed at most once; TrySetResult makes later calls do nothing. With an expected
            /// count of 0, the first call completes it.
            /// </summary>
            public TaskCompletionSource<byte[]> Received { get; } = new TaskCompletionSource<byte[]>(TaskCreationOptions.RunContinuationsAsynchronously);

            public void ReceiveData(Span<byte> data)
            {
                _data.Write(data);
                // Checks the total buffered so far, not the size of this chunk: with an expected
                // count of 5, chunks of 2 and 3 bytes complete it on the second call.
                if (_data.Length >= _expected)
                {
                    Received.TrySetResult(_data.ToArray());
                }
            }
        }
    }
}
