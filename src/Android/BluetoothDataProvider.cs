/*
 * Manages one RFCOMM Bluetooth link to a serial device. Connect stops any earlier read loop and
 * socket, creates and connects a new socket, and starts a background loop that passes each
 * received chunk to an ISerialDataReceiver. Write sends bytes on the current socket. Disconnect,
 * DisposeAsync and Dispose all cancel the loop, close the socket and publish None. Failed is
 * published when socket creation, connecting, reading or stopping throws.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Android.Bluetooth;
using Polly;
using SELVEREN.Common.Logging;

namespace SELVEREN.Common.Android;

public sealed class BluetoothDataProvider : IBluetoothDataProvider, IAsyncDisposable, IDisposable
{
    private readonly BluetoothAdapter _bluetoothAdapter;
    /// <summary>
    /// The receiver is handed a span over this buffer, which the next read overwrites, so a
    /// receiver that keeps data must copy it.
    /// </summary>
    private readonly byte[] _buffer = new byte[1024];
    /// <summary>
    /// Belongs to the read loop in _readTask; the cancel methods clear both fields together.
    /// </summary>
    private CancellationTokenSource? _readCancellationTokenSource;
    private Task? _readTask;
    private BluetoothSocket? _socket;
    private BluetoothState _state;

    public BluetoothDataProvider(BluetoothAdapter bluetoothAdapter, ILogger logger)
    {
        _bluetoothAdapter = bluetoothAdapter ?? throw new ArgumentNullException(nameof(bluetoothAdapter));
        Logger = logger;
    }

    public ILogger Logger { get; }

    public async ValueTask DisposeAsync()
    {
        await Stop().ConfigureAwait(false);
    }

    public event EventHandler<BluetoothStateChangeEventArgs>? StateChanged;

    public BluetoothState State
    {
        get => _state;
        set
        {
            // StateChanged fires only on a real transition, so setting Connecting twice raises the
            // event once.
            if (value != _state)
            {
                _state = value;
                StateChanged?.Invoke(this, new BluetoothStateChangeEventArgs(value));
            }
        }
    }

    public async Task Connect(string address, IO.Ports.ISerialDataReceiver dataReceiver)
    {
        // Connecting by address always asks for a secure socket.
        var device = _bluetoothAdapter.GetRemoteDevice(address!);
        await Connect(device, dataReceiver, secure: true).ConfigureAwait(false);
    }

    public async Task Write(byte[] data)
    {
        // Throws if no socket has been created yet.
        if (_socket?.OutputStream == null)
        {
            throw new InvalidOperationException("The bluetooth output stream is not available");
        }

        try
        {
            await _socket.OutputStream.WriteAsync(data).ConfigureAwait(false);
        }
        catch (Java.IO.IOException exception)
        {
            // Write failures are only logged: the caller gets no exception and State stays as it
            // was.
            Logger.Warn("Exception during bluetooth write", exception);
        }
    }

    public async Task Disconnect()
    {
        await Stop().ConfigureAwait(false);
    }

    public void Dispose()
    {
        StopSync();
    }

    public async Task Connect(BluetoothDevice device, IO.Ports.ISerialDataReceiver serialDataReceiver, bool secure)
    {
        Logger.Debug($"Connecting to bluetooth device {device.Name ?? device.Address}. Current state: {State}");

        if (_readTask != null)
        {
            Logger.Warn("Connection thread existed previously");
        }

        // The old loop is stopped before _socket is replaced, so two loops never read at the same
        // time.
        await CancelRead().ConfigureAwait(false);

        if (_socket != null)
        {
            Logger.Warn("Bluetooth socket existed previously");
            _socket.Dispose();
        }

        // Connecting is published before the socket is created, so a creation failure moves the
        // state from Connecting to Failed.
        State = BluetoothState.Connecting;

        _socket = CreateSocket(device, secure);

        await StartConnection(_socket, serialDataReceiver);
    }

    private async Task CancelRead()
    {
        try
        {
            if (_readTask != null)
            {
                Logger.Info("Disconnecting from bluetooth data provider");

                _readCancellationTokenSource?.Cancel();
                // The wait is bounded by WithTimeout at five seconds. Anything thrown is logged,
                // and the finally clears both fields either way, so the next Connect starts fresh.
                await _readTask.WithTimeout(TimeSpan.FromSeconds(5)).ConfigureAwait(false);
                _readCancellationTokenSource?.Dispose();
            }
        }
        catch (Exception exception)
        {
            Logger.Error("Failed to wait for bluetooth data reader to stop", exception);
        }
        finally
        {
            _readCancellationTokenSource = null;
            _readTask = null;
        }
    }

    private void CancelReadSync()
    {
        try
        {
            if (_readTask != null)
            {
                Logger.Info("Disconnecting from bluetooth data provider");

                _readCancellationTokenSource?.Cancel();

                // Same steps as CancelRead, blocking through SyncOverAsync.RunSync so that Dispose
                // can run them synchronously.
                SyncOverAsync.RunSync(() => _readTask.WithTimeout(TimeSpan.FromSeconds(5)));

                _readCancellationTokenSource?.Dispose();
            }
        }
        catch (Exception exception)
        {
            Logger.Error("Failed to wait for bluetooth data reader to stop", exception);
        }
        finally
        {
            _readCancellationTokenSource = null;
            _readTask = null;
        }
    }

    private BluetoothSocket? CreateSocket(BluetoothDevice device, bool secure)
    {
        try
        {
            // secure chooses between the authenticated and the insecure RFCOMM socket for the same
            // service UUID.
            return secure
                ? device.CreateRfcommSocketToServiceRecord(BluetoothConstants.SerialPortUUID)
                : device.CreateInsecureRfcommSocketToServiceRecord(BluetoothConstants.SerialPortUUID);
        }
        catch (Java.IO.IOException exception)
        {
            Logger.Error("create socket failed", exception);
            OnConnectionFailed();
            throw;
        }
    }

    private void OnConnectionFailed()
    {
        State = BluetoothState.Failed;
    }

    private async Task ReadBluetoothData(
        IO.Ports.ISerialDataReceiver dataReceiver,
        BluetoothSocket? socket,
        CancellationToken cancellationToken)
    {
        Stream? inputStream;

        Logger.Info("BEGIN BT READ");

        try
        {
            // A missing socket throws here; the general catch below logs it and sets Failed.
            inputStream = socket?.InputStream ?? throw new ArgumentNullException(nameof(socket));

            // Each read is retried on Java IOException up to 10 more times, 500 ms apart. After 11
            // failed attempts, about 5 seconds of waiting, the error escapes to the general catch.
            var readPolicy = Polly.Policy
                .Handle<Java.IO.IOException>()
                .WaitAndRetryAsync(10, _ => TimeSpan.FromMilliseconds(500));

            // Cancellation is checked between reads. A cancellation raised as
            // OperationCanceledException ends the loop without changing State.
            while (!cancellationToken.IsCancellationRequested)
            {
                await readPolicy.ExecuteAsync(async () =>
                {
                    var bytesRead = await inputStream.ReadAsync(_buffer, 0, _buffer.Length, cancellationToken).ConfigureAwait(false);

                    if (bytesRead > 0)
                    {
                        dataReceiver.ReceiveData(_buffer.AsSpan()[..bytesRead]);
                    }
                    else
                    {
                        // After a zero-byte read the loop yields before trying again.
                        await Task.Yield();
                    }
                });
            }
        }
        catch (OperationCanceledException)
        {
            // ignored
        }
        catch (Exception exception)
        {
            Logger.Warn("Bluetooth read thread encountered an error", exception);
            State = BluetoothState.Failed;
        }
        finally
        {
            // The socket is closed however the loop ends, including after a cancellation.
            socket?.Close();

            Logger.Info("EXIT BT READ");
        }
    }

    private async Task StartConnection(BluetoothSocket socket, IO.Ports.ISerialDataReceiver serialDataReceiver)
    {
        try
        {
            await _socket!.ConnectAsync();
        }
        catch
        {
            // On a failed connect no read loop starts, Failed is published and the error reaches the caller.
            _socket.Close();
            OnConnectionFailed();
            throw;
        }

        // The token source exists only after a successful connect, so a failed connect leaves no
        // loop to cancel.
        _readCancellationTokenSource = new CancellationTokenSource();

        // The loop runs on the thread pool, so StartConnection returns as soon as it is started,
        // and Connected is published afterwards.
        _readTask = Task.Run(() => ReadBluetoothData(serialDataReceiver, socket, _readCancellationTokenSource.Token));

        State = BluetoothState.Connected;
    }

    private async Task Stop()
    {
        try
        {
            // CancelRead logs and swallows its own errors, so this catch mostly handles Close
            // throwing.
            await CancelRead().ConfigureAwait(false);
            _socket?.Close();
        }
        catch
        {
            State = BluetoothState.Failed;
            throw;
        }

        // None is published only when stopping completes without an exception.
        State = BluetoothState.None;
    }

    private void StopSync()
    {
        try
        {
            CancelReadSync();
            _socket?.Close();
        }
        catch
        {
            State = BluetoothState.Failed;
            throw;
        }

        State = BluetoothState.None;
    }
}
