/*
 * Drives a Windows serial port through overlapped Win32 calls. Enable opens the device
 * exclusively, sets the baud rate, timeouts and the DTR and RTS lines, then starts a dedicated
 * thread that keeps a comm-event wait and a 4096-byte read pending and hands received bytes to the
 * ISerialDataReceiver. Disable, its blocking twin used by Dispose, and a failing worker all stop
 * that thread by cancelling a token and setting a shared manual-reset event, then close the handle
 * and raise PortChanged. _connectionLock keeps opening and closing from overlapping, while writes
 * run on the caller's thread under a separate lock, each with its own completion event.
 */
using SELVEREN.Common.IO.Ports;
using SELVEREN.Common.Logging;
using Microsoft.Win32.SafeHandles;
using System;
using System.Buffers;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Windows.Win32;
using Windows.Win32.Devices.Communication;
using Windows.Win32.Foundation;
using Windows.Win32.Storage.FileSystem;
using Windows.Win32.System.IO;

namespace SELVEREN.Common.Windows.IO
{
    /// <summary>
    /// Port driver serial port
    /// </summary>
    public sealed class NativeSerialPort : ISerialPort
    {
        /// <summary>
        /// Passed as the wait limit in ReadContinuously; reaching it only restarts the wait, so it
        /// bounds how long one wait blocks, not how long a read may take.
        /// </summary>
        private const int ReadTimeoutMilliseconds = 10000;
        /// <summary>
        /// Manual-reset event, reset by Enable and set by CancelIo; it is the last handle in the
        /// worker's wait array, so setting it wakes the worker even while no data arrives. It is
        /// created once and reused across every Enable and Disable cycle.
        /// </summary>
        private readonly SafeFileHandle _disableEvent;
        /// <summary>
        /// Held by Enable, Disable and DisableSync for the whole open or close sequence, so those
        /// never interleave; the worker's own DisableCoreSync call runs without it.
        /// </summary>
        private readonly SemaphoreSlim _connectionLock = new SemaphoreSlim(1, 1);
        private readonly ILogger _logger;
        /// <summary>
        /// Serializes Write calls so the chunks of two buffers never interleave on the line, and
        /// the IsOpen check inside it is made while no other write runs.
        /// </summary>
        private readonly SemaphoreSlim _writeLock = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Set by Enable before the worker starts; received data is handed to it on the worker
        /// thread.
        /// </summary>
        private ISerialDataReceiver _dataReceiver;
        /// <summary>
        /// Opened by GetHandle and closed by ReleaseHandle; the field keeps the closed handle, so
        /// GetHandle checks IsClosed before reusing it.
        /// </summary>
        private SafeFileHandle _handle;
        /// <summary>
        /// A new source is made on each Enable; CancelIo cancels it and the worker checks its token
        /// at the top of each loop pass.
        /// </summary>
        private CancellationTokenSource _ioCancellationTokenSource;
        /// <summary>
        /// Completed by the worker when it leaves ReadContinuously on any path; DisableCore awaits
        /// it.
        /// </summary>
        private TaskCompletionSource<bool> _workerCompletion;
        /// <summary>
        /// The dedicated reading thread; DisableCoreSync joins it instead of awaiting
        /// _workerCompletion.
        /// </summary>
        private System.Threading.Thread _workerThread;

        /// <summary>
        /// Initializes a new instance of the <see cref="NativeSerialPort"/> class
        /// </summary>
        /// <param name="logger">
        /// The logger.
        /// </param>
        public NativeSerialPort(ILogger logger)
        {
            this._logger = logger;
            this._disableEvent = PInvoke.CreateEvent(null, true, false, null);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NativeSerialPort"/> class
        /// </summary>
        /// <param name="portName">
        /// The port Name.
        /// </param>
        /// <param name="logger">
        /// The logger.
        /// </param>
        public NativeSerialPort(string portName, int baudRate, ILogger logger)
            : this(logger)
        {
            this.PortName = portName;
            this.BaudRate = baudRate;
        }

        /// <inheritdoc />
        public string PortName { get; set; }

        /// <inheritdoc />
        public int BaudRate { get; set; }

        /// <inheritdoc />
        public bool IsOpen { get; private set; }

        /// <inheritdoc />
        public bool CDHolding { get; private set; }

        /// <inheritdoc />
        public bool BreakState { get; private set; }

        /// <inheritdoc />
        public event EventHandler<SerialPortErrorReceivedEventArgs> ErrorReceived;

        /// <inheritdoc />
        public event EventHandler<SerialPortPinChangedEventArgs> PinChanged;

        /// <inheritdoc />
        public event EventHandler<SerialPortChangedEventArgs> PortChanged;

        /// <inheritdoc />
        public async Task Disable()
        {
            // Waits for any Enable or other Disable in progress to finish before closing.
            await this._connectionLock.WaitAsync().ConfigureAwait(false);

            try
            {
                await this.DisableCore().ConfigureAwait(false);
            }
            finally
            {
                this._connectionLock.Release();
            }
        }

        /// <inheritdoc />
        public async Task Enable(ISerialDataReceiver serialDataReceiver)
        {
            await this._connectionLock.WaitAsync().ConfigureAwait(false);

            try
            {
                try
                {
                    // Enabling an open port does nothing: the receiver passed now is ignored and
                    // the running worker keeps delivering to the earlier one.
                    if (this.IsOpen)
                    {
                        return;
                    }

                    this._dataReceiver = serialDataReceiver;
                    // Reuses a handle that is still open, otherwise opens the device.
                    this._handle = this.GetHandle();

                    // setting DCB for data transferring
                    CheckError(PInvoke.GetCommState(this._handle, out var dcb));
                    // Only the baud rate and the bitfield word change; _bitfield is overwritten as
                    // a whole, so every flag packed into it takes its value from the constant
                    // rather than from the driver's state.
                    dcb.BaudRate = (uint)this.BaudRate;
                    dcb._bitfield = 1;

                    CheckError(PInvoke.SetCommState(this._handle, dcb));

                    // we don't use internal timeout mechanics.
                    CheckError(PInvoke.GetCommTimeouts(this._handle, out var timeouts));
                    // The unchecked casts give uint.MaxValue for the interval and multiplier and
                    // uint.MaxValue - 1 for the constant; under the Win32 timeout rules a read
                    // then returns as soon as any byte is available rather than waiting to fill
                    // 4096 bytes.
                    timeouts.ReadIntervalTimeout = unchecked((uint)-1);
                    timeouts.ReadTotalTimeoutMultiplier = unchecked((uint)-1);
                    timeouts.ReadTotalTimeoutConstant = unchecked((uint)-2);

                    CheckError(PInvoke.SetCommTimeouts(this._handle, timeouts));

                    // Clears a stop signal left set by the previous Disable; otherwise the new
                    // worker's first wait would return at once and it would exit.
                    CheckError(PInvoke.ResetEvent(this._disableEvent));
                    CheckError(PInvoke.EscapeCommFunction(this._handle, ESCAPE_COMM_FUNCTION.SETDTR));
                    CheckError(PInvoke.EscapeCommFunction(this._handle, ESCAPE_COMM_FUNCTION.SETRTS));

                    this._workerCompletion = new TaskCompletionSource<bool>();
                    this._ioCancellationTokenSource = new CancellationTokenSource();
                    // The lambda reads the token from the field when the thread runs, which is
                    // after the source above has been assigned.
                    this._workerThread = new System.Threading.Thread(() => ReadContinuously(this._ioCancellationTokenSource.Token));
                    this._workerThread.Start();

                    // This is set only after every step has succeeded. On failure, IsOpen stays
                    // false, the DisableCore call in the catch returns at once and the catch closes
                    // the handle itself.
                    this.IsOpen = true;
                    this.PortChanged?.Invoke(this, new SerialPortChangedEventArgs(this, SerialPortChangedEventType.PortOpenChanged, false));
                }
                catch
                {
                    try
                    {
                        await this.DisableCore().ConfigureAwait(false);
                        // The port is exclusive, so a handle opened before the failing step must not
                        // stay open.
                        this.ReleaseHandle();
                    }
                    catch
                    {
                        // greedy
                    }

                    // Rethrows the original failure; any error from the cleanup above is swallowed
                    // so it cannot replace it.
                    throw;
                }
            }
            finally
            {
                this._connectionLock.Release();
            }
        }

        /// <inheritdoc />
        public async Task Write(byte[] data)
        {
            // Returns without writing, and without error, when the port is closed.
            if (!this.IsOpen)
            {
                return;
            }

            await this._writeLock.WaitAsync();

            try
            {
                // Checked again once the lock is held, because a Disable may have finished while
                // this call waited.
                if (!this.IsOpen)
                {
                    return;
                }

                // Runs synchronously on the caller's thread; the write lock is held until every
                // byte has been accepted.
                this.WriteToPort(data);
            }
            finally
            {
                this._writeLock.Release();
            }
        }

        /// <inheritdoc />
        public async Task Write(string text)
        {
            // Text is always sent as UTF-8; an empty string becomes an empty array and nothing is
            // written.
            await this.Write(Encoding.UTF8.GetBytes(text)).ConfigureAwait(false);
        }

        /// <inheritdoc />
        public void Dispose()
        {
            // Closes through the blocking path, which takes the connection lock and joins the
            // worker thread for up to two seconds.
            if (this.IsOpen)
            {
                this.DisableSync();
            }

            // The stop event is disposed last, after the worker has been signalled and given time
            // to leave.
            this._disableEvent?.Dispose();
        }

        /// <inheritdoc />
        public async ValueTask DisposeAsync()
        {
            // Same as Dispose, but closes through the awaitable Disable.
            if (this.IsOpen)
            {
                await this.Disable().ConfigureAwait(false);
            }

            this._disableEvent?.Dispose();
        }

        /// <summary>
        /// Check errors there were occurred
        /// </summary>
        /// <param name="result"> Result returned by winnapi</param>
        private static void CheckError(bool result)
        {
            // Overlapped calls return false with ERROR_IO_PENDING (997) when the operation has
            // started but not finished; that case counts as success and its completion is
            // collected later with GetOverlappedResult. Any other error throws Win32Exception.
            if (!result)
            {
                const int errorIoPending = 997;

                var lastError = Marshal.GetLastWin32Error();
                if (lastError != errorIoPending)
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }
            }
        }

        private void CancelIo()
        {
            // The worker sees the event at its wait and the token at the next loop check, so the
            // loop ends whichever it meets first.
            this._ioCancellationTokenSource?.Cancel();
            PInvoke.SetEvent(this._disableEvent);
        }

        /// <summary>
        /// Awaitable close used by Disable and by a failing Enable; both callers hold
        /// _connectionLock.
        /// </summary>
        private async Task DisableCore(bool waitForWorker = true)
        {
            if (!this.IsOpen)
            {
                return;
            }

            this.CancelIo();

            // The wait on the worker is bounded at two seconds; whatever exception that wait
            // raises is logged and the close goes on.
            if (waitForWorker && this._workerCompletion != null)
            {
                try
                {
                    await this._workerCompletion.Task.WithTimeout(TimeSpan.FromSeconds(2)).ConfigureAwait(false);
                }
                catch (Exception exception)
                {
                    this._logger.Error(
                        "An error occurred while waiting for the port driver serial port to stop reading data",
                        exception);
                }
            }

            try
            {
                // Closing only after the worker has stopped lets the worker's inner finally cancel
                // and drain its overlapped operations while the handle is still valid.
                this.ReleaseHandle();
            }
            catch (Exception exception)
            {
                this._logger.Error(
                    "An error occurred while releasing the serial port handle",
                    exception);
            }

            // Reset last, so a second call, including the worker's own DisableCoreSync, returns at
            // the check above.
            this.IsOpen = false;
            this.PortChanged?.Invoke(this, new SerialPortChangedEventArgs(this, SerialPortChangedEventType.PortOpenChanged, false));
        }

        /// <summary>
        /// Blocking form of DisableCore for Dispose and the worker thread. The worker passes
        /// waitForWorker false, since joining its own thread would only wait out the timeout.
        /// </summary>
        private void DisableCoreSync(bool waitForWorker = true)
        {
            if (!this.IsOpen)
            {
                return;
            }

            this.CancelIo();

            // block up to 2 seconds waiting for the port driver serial port to stop
            if (waitForWorker && this._workerThread != null)
            {
                try
                {
                    // Join returns false after two seconds if the thread is still running; that
                    // result is ignored and the handle is closed regardless.
                    this._workerThread.Join(TimeSpan.FromSeconds(2));
                }
                catch (Exception exception)
                {
                    this._logger.Error(
                        "An error occurred while waiting for the port driver serial port to stop reading data",
                        exception);
                }
            }

            try
            {
                this.ReleaseHandle();
            }
            catch (Exception exception)
            {
                this._logger.Error(
                    "An error occurred while releasing a read handle",
                    exception);
            }

            this.IsOpen = false;
            this.PortChanged?.Invoke(this, new SerialPortChangedEventArgs(this, SerialPortChangedEventType.PortOpenChanged, false));
        }

        /// <summary>
        /// Synchronous counterpart of Disable used by Dispose; it blocks the calling thread on the
        /// connection lock.
        /// </summary>
        private void DisableSync()
        {
            this._connectionLock.Wait();

            try
            {
                this.DisableCoreSync(true);
            }
            finally
            {
                this._connectionLock.Release();
            }
        }

        private SafeFileHandle GetHandle()
        {
            var existingHandle = this._handle;
            // A handle that is still open is returned unchanged, so no second CreateFile is made
            // for a port already held.
            if (existingHandle != null && !existingHandle.IsInvalid && !existingHandle.IsClosed)
            {
                return this._handle;
            }

            if (string.IsNullOrEmpty(this.PortName))
            {
                throw new InvalidOperationException("The port name was empty");
            }

            // Opens through the Win32 device namespace, so PortName COM3 becomes \\.\COM3; this
            // form also works for port numbers above 9.
            var prefixedPortName = @"\\.\" + this.PortName;

            // No sharing is allowed, so a second open of the same port fails, and
            // FILE_FLAG_OVERLAPPED is needed by the event-driven reads and writes in this class.
            this._handle = PInvoke.CreateFile(
                prefixedPortName,
                FILE_ACCESS_FLAGS.FILE_READ_DATA
                | FILE_ACCESS_FLAGS.FILE_WRITE_DATA
                | FILE_ACCESS_FLAGS.FILE_APPEND_DATA
                | FILE_ACCESS_FLAGS.FILE_READ_EA
                | FILE_ACCESS_FLAGS.FILE_WRITE_EA
                | FILE_ACCESS_FLAGS.FILE_READ_ATTRIBUTES
                | FILE_ACCESS_FLAGS.FILE_WRITE_ATTRIBUTES
                | FILE_ACCESS_FLAGS.READ_CONTROL
                | FILE_ACCESS_FLAGS.SYNCHRONIZE,
                FILE_SHARE_MODE.FILE_SHARE_NONE,
                null,
                FILE_CREATION_DISPOSITION.OPEN_EXISTING,
                FILE_FLAGS_AND_ATTRIBUTES.FILE_FLAG_OVERLAPPED,
                null);

            // An invalid handle stays in _handle; the Win32 error code becomes the exception.
            if (this._handle.IsInvalid)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            return this._handle;
        }

        private void HandleSerialErrors(CLEAR_COMM_ERROR_FLAGS errors)
        {
            // The ClearCommError flags are cast straight to SerialError, with no mapping between
            // them.
            this.ErrorReceived?.Invoke(this, new SerialPortErrorReceivedEventArgs((SerialError)errors));
        }

        /// <summary>
        /// Receives a COMSTAT filled by ClearCommError just before the call.
        /// </summary>
        private void HandleSerialEvents(COMM_EVENT_MASK events, ref COMSTAT stat)
        {
            const COMM_EVENT_MASK pinChanged = COMM_EVENT_MASK.EV_BREAK
                                               | COMM_EVENT_MASK.EV_CTS
                                               | COMM_EVENT_MASK.EV_DSR
                                               | COMM_EVENT_MASK.EV_RING
                                               | COMM_EVENT_MASK.EV_RLSD;

            var pinEvent = events & pinChanged;
            // Raised when any line-change bit is set or any of the CTS, DSR or RLSD hold flags is
            // on; events holding only EV_RXCHAR with no holds raise nothing, while EV_CTS alone
            // raises it with that bit as the change.
            if (pinEvent != 0 || stat.CtsHold || stat.DsrHold || stat.RlsdHold)
            {
                var e = new SerialPortPinChangedEventArgs((SerialPinChange)pinEvent, stat.RlsdHold, stat.CtsHold, stat.DsrHold);
                this.PinChanged?.Invoke(this, e);
            }

            // Follows the RLSD hold flag on every call, whether or not an event was raised.
            this.CDHolding = stat.RlsdHold;
        }

        /// <summary>
        /// Runs on the worker thread for one Enable. It keeps at most one WaitCommEvent and one
        /// ReadFile pending, each with its own event, and waits on them with the stop event; each
        /// completion is handled and its flag cleared so the next pass re-arms it, until stop,
        /// cancellation, a wait failure or an exception.
        /// </summary>
        private unsafe void ReadContinuously(CancellationToken token)
        {
            var comEvents = COMM_EVENT_MASK.EV_BREAK
                            | COMM_EVENT_MASK.EV_CTS
                            | COMM_EVENT_MASK.EV_DSR
                            | COMM_EVENT_MASK.EV_ERR
                            | COMM_EVENT_MASK.EV_RING
                            | COMM_EVENT_MASK.EV_RLSD
                            | COMM_EVENT_MASK.EV_RXCHAR
                            | COMM_EVENT_MASK.EV_RXFLAG
                            | COMM_EVENT_MASK.EV_TXEMPTY;

            var disableEvent = new HANDLE(this._disableEvent.DangerousGetHandle());
            // If SetCommMask fails, mask is false and the worker runs without comm events, waiting
            // only on reads and the stop event.
            var mask = (bool)PInvoke.SetCommMask(this._handle, comEvents);

            // Rented memory may be longer than 4096 bytes, but each read asks for exactly 4096, so
            // the slice handed on never exceeds that.
            using var readBuffer = MemoryPool<byte>.Shared.Rent(4096);

            // Pinned for the whole loop because the driver fills the buffer after ReadFile has
            // already returned.
            using var pinnedMemory = readBuffer.Memory.Pin();
            using var overlappedHandle = PInvoke.CreateEvent(null, true, false, null);
            using var readEvent = PInvoke.CreateEvent(null, true, false, null);

            // Gets its event only when the mask is set, because without the mask WaitCommEvent is
            // never issued.
            var commEventOverlapped = default(OVERLAPPED);

            var readOverlapped = new OVERLAPPED
            {
                hEvent = new HANDLE(readEvent.DangerousGetHandle())
            };

            HANDLE[] handles;
            if (mask)
            {
                commEventOverlapped.hEvent = new HANDLE(overlappedHandle.DangerousGetHandle());
                // The order of this array fixes the wait indexes: with the mask, 0 is a comm
                // event, 1 a read and 2 stop; without it, 0 is a read and 1 stop.
                handles = [commEventOverlapped.hEvent, readOverlapped.hEvent, disableEvent];
            }
            else
            {
                handles = [readOverlapped.hEvent, disableEvent];
            }

            bool waitCommEventInProgress = false;
            bool readInProgress = false;
            try
            {
                try
                {
                    while (!token.IsCancellationRequested)
                    {
                        // A new WaitCommEvent is issued only when none is pending, so one
                        // OVERLAPPED is never in use twice.
                        if (!token.IsCancellationRequested & mask && !waitCommEventInProgress)
                        {
                            // comEvents receives the events that fired and is what
                            // HandleSerialEvents is given below.
                            CheckError(PInvoke.WaitCommEvent(this._handle, ref comEvents, &commEventOverlapped));
                            waitCommEventInProgress = true;
                        }

                        if (!token.IsCancellationRequested && !readInProgress)
                        {

                            // A read is started only if none is outstanding, into the pinned
                            // buffer and signalling readEvent on completion.
                            CheckError(PInvoke.ReadFile(this._handle, pinnedMemory.Pointer, 4096, null, &readOverlapped));
                            readInProgress = true;
                        }

                        // wait for the event object to be set, or timeout.
                        // WAIT_TIMEOUT:258
                        // WAIT_OBJECT_0:0
                        // WAIT_FAILED: FFFFFFFF
                        var wait = PInvoke.WaitForMultipleObjectsEx(handles.AsSpan(), false, ReadTimeoutMilliseconds, true);
                        // At most one of these flags is true for a given wait value; a value
                        // matching none of them or the failure check falls through every branch
                        // and the loop runs again.
                        var isOverlapEvent = mask && wait == 0;
                        var isReadEvent = mask && wait == 1 || !mask && wait == 0;
                        var isStop = mask && wait == 2 || (!mask && wait == 1);
                        var isTimeout = wait == 258;

                        if (isOverlapEvent)
                        {
                            // Collects the finished comm-event wait without blocking, then
                            // ClearCommError reads the error flags and line status and clears the
                            // port's error state so reading can go on.
                            CheckError(PInvoke.GetOverlappedResult(this._handle, in commEventOverlapped, out var events, false));
                            var stat = default(COMSTAT);
                            var errors = default(CLEAR_COMM_ERROR_FLAGS);
                            CheckError(PInvoke.ClearCommError(this._handle, &errors, &stat));
                            this.HandleSerialEvents(comEvents, ref stat);
                            if (errors != 0)
                            {
                                this.HandleSerialErrors(errors);
                            }

                            // Clearing the flag lets the next pass issue a fresh WaitCommEvent.
                            waitCommEventInProgress = false;
                            continue;
                        }

                        if (isReadEvent)
                        {
                            // The read event is already signalled here, so this returns at once
                            // with the byte count.
                            var getOverlappedResult = PInvoke.GetOverlappedResult(this._handle, in readOverlapped, out var dataRead, true);
                            CheckError(getOverlappedResult);
                            // Cleared before the data is handed on, so the next pass starts a new
                            // read.
                            readInProgress = false;

                            // A completion with zero bytes is followed by a 20 ms pause before the
                            // read is re-armed.
                            if (getOverlappedResult.Value == 997 || dataRead <= 0)
                            {
                                // nothing to do here - just loop again or check for stop. - note: stop check is handled at end of while loop.
                                System.Threading.Thread.Sleep(20);
                                continue;
                            }

                            // since we can control the read buffer, we can read the data into a Span<byte>
                            this._dataReceiver?.ReceiveData(readBuffer.Memory.Span.Slice(0, (int)dataRead));
                            continue;
                        }

                        if (isStop)
                        {
                            break;
                        }

                        if (isTimeout)
                        {
                            // No event, data or stop signal within ReadTimeoutMilliseconds (10000 ms)
                            // only means the line is idle: the pending operations stay armed and the
                            // wait starts again.
                            continue;
                        }

                        // uint.MaxValue is WAIT_FAILED; it ends the loop after reporting ReadFail,
                        // and unlike an exception it does not close the port from this thread.
                        if (wait == uint.MaxValue)
                        {
                            this.ErrorReceived?.Invoke(this, new SerialPortErrorReceivedEventArgs(SerialError.ReadFail));
                            break;
                        }
                    }
                }
                finally
                {
                    // Pending operations are cancelled, on every way out of the loop, and each is
                    // waited for until it has ended, before the pinned buffer and the overlapped
                    // structures go out of scope and before the catch below closes the handle.
                    if (waitCommEventInProgress)
                    {
                        // cancel the wait comm event
                        PInvoke.CancelIoEx(this._handle, commEventOverlapped);
                        // Waiting with bWait true blocks until the cancelled operation has ended,
                        // since CancelIoEx only requests cancellation.
                        PInvoke.GetOverlappedResult(this._handle, in commEventOverlapped, out _, true);
                    }

                    if (readInProgress)
                    {
                        // cancel the read event
                        PInvoke.CancelIoEx(this._handle, readOverlapped);
                        PInvoke.GetOverlappedResult(this._handle, in readOverlapped, out _, true);
                    }
                }
            }
            catch (Exception exception)
            {
                // Any exception, including a Win32Exception from CheckError in the loop, ends
                // reading: the port is closed from this thread and ReadFail is reported after the
                // close.
                this._logger.Error(
                    "An error occurred during read",
                    exception);

                this.DisableCoreSync(waitForWorker: false);
                this.ErrorReceived?.Invoke(this, new SerialPortErrorReceivedEventArgs(SerialError.ReadFail));
            }
            finally
            {
                // Set on every exit so an awaiting DisableCore stops waiting as soon as the thread
                // is done.
                this._workerCompletion?.TrySetResult(true);
            }
        }

        /// <summary>
        /// Closing twice or with no handle does nothing; the field keeps the closed handle.
        /// </summary>
        private void ReleaseHandle()
        {
            if (this._handle == null)
            {
                return;
            }

            if (!this._handle.IsClosed)
            {
                this._handle.Close();
            }
        }

        private unsafe void WriteToPort(byte[] data)
        {
            // The write has an event of its own, so GetOverlappedResult waits for this write and
            // not on the file handle, which the worker's read completing would also signal.
            using var writeEvent = PInvoke.CreateEvent(null, true, false, null);
            var overlapped = new OVERLAPPED { hEvent = new HANDLE(writeEvent.DangerousGetHandle()) };
            // The array stays pinned while the loop runs, and each write is waited for within it.
            fixed (byte* buffer = data)
            {
                uint offset = 0;

                // An empty array skips the loop and nothing is written.
                while (offset < data.Length)
                {
                    var remaining = (uint)(data.Length - offset);
                    uint bytesWritten = 0;

                    // bytesWritten is passed, but the count used comes from GetOverlappedResult
                    // below.
                    CheckError(PInvoke.WriteFile(
                        this._handle,
                        buffer + offset,
                        remaining,
                        &bytesWritten,
                        &overlapped));

                    // Blocks until this chunk finishes; for 10 bytes, if the first write completes
                    // 6, offset becomes 6 and the next call sends the remaining 4 from buffer + 6.
                    CheckError(PInvoke.GetOverlappedResult(this._handle, in overlapped, out var written, true));

                    // Accumulate total bytes written so far
                    offset += written;
                }
            }
        }
    }
}
