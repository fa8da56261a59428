// Stand-in for Android.Bluetooth (Xamarin / Mono.Android): BluetoothManager, BluetoothAdapter,
// BluetoothDevice, BluetoothSocket, Bond. The caller places devices in range and bonded; a
// connected socket's streams join the device's RemoteEnd, which the caller reads and writes as
// the remote device.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipelines;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Java.Util;

namespace Android.Bluetooth
{
    public class BluetoothManager
    {
        internal BluetoothManager(Context context) => Adapter = new BluetoothAdapter(context);

        public BluetoothAdapter Adapter { get; }
    }

    public class BluetoothAdapter
    {
        public const string ActionDiscoveryStarted = "bluetooth.adapter.DiscoveryStarted";
        public const string ActionDiscoveryFinished = "bluetooth.adapter.DiscoveryFinished";

        private readonly Dictionary<string, BluetoothDevice> _devices = new();

        internal BluetoothAdapter(Context context) => Context = context;

        internal Context Context { get; }

        /// <summary>Devices the caller placed in range: discovery finds them, bonds and sockets reach them.</summary>
        public ICollection<BluetoothDevice> DevicesInRange { get; } = new List<BluetoothDevice>();

        /// <summary>Devices bonded with this adapter; the caller may place some here.</summary>
        public ICollection<BluetoothDevice> BondedDevices { get; } = new List<BluetoothDevice>();

        public bool IsDiscovering { get; private set; }

        public BluetoothDevice GetRemoteDevice(string address)
        {
            lock (_devices)
            {
                // Android throws IllegalArgumentException for a malformed address; this stub
                // accepts any string and keeps one device object per address.
                if (!_devices.TryGetValue(address, out var device))
                {
                    _devices[address] = device = new BluetoothDevice(this, address);
                }

                return device;
            }
        }

        /// <summary>Broadcasts started, one found per device in range until cancelled, then finished.</summary>
        public bool StartDiscovery()
        {
            // Android returns at once and delivers these broadcasts later; this stub sends them
            // all synchronously, so receivers run inside this call.
            IsDiscovering = true;
            Context.SendBroadcast(new Intent(ActionDiscoveryStarted));
            foreach (var device in DevicesInRange.ToList())
            {
                if (!IsDiscovering)
                {
                    break;
                }

                Context.SendBroadcast(new Intent(BluetoothDevice.ActionFound).PutExtra(BluetoothDevice.ExtraDevice, device));
            }

            IsDiscovering = false;
            Context.SendBroadcast(new Intent(ActionDiscoveryFinished));
            return true;
        }

        public bool CancelDiscovery()
        {
            IsDiscovering = false;
            return true;
        }
    }

    /// <summary>
    /// Android's Bond values are 10, 11 and 12; here they are 0, 1 and 2.
    /// </summary>
    public enum Bond
    {
        None,
        Bonding,
        Bonded
    }

    public class BluetoothDevice
    {
        public const string ActionFound = "bluetooth.device.Found";
        public const string ActionBondStateChanged = "bluetooth.device.BondStateChanged";
        public const string ExtraDevice = "bluetooth.device.Device";

        private readonly BluetoothAdapter _adapter;
        private bool _bonding;

        internal BluetoothDevice(BluetoothAdapter adapter, string address)
        {
            _adapter = adapter;
            Address = address;
        }

        public string Address { get; }

        /// <summary>
        /// Settable here so the caller can name devices; on Android the name is read-only.
        /// </summary>
        public string Name { get; set; }

        public Bond BondState => _adapter.BondedDevices.Contains(this) ? Bond.Bonded : _bonding ? Bond.Bonding : Bond.None;

        /// <summary>The device's end of its latest connected socket.</summary>
        public Stream RemoteEnd { get; private set; }

        /// <summary>Broadcasts Bonding, then Bonded if the device is in range, else None.</summary>
        public bool CreateBond()
        {
            // Android bonds asynchronously; this stub broadcasts both states before returning.
            _bonding = true;
            BroadcastBondState();
            _bonding = false;
            if (_adapter.DevicesInRange.Contains(this))
            {
                _adapter.BondedDevices.Add(this);
            }

            BroadcastBondState();
            return true;
        }

        /// <summary>
        /// The UUID is ignored; Android uses it to find the service on the remote device.
        /// </summary>
        public BluetoothSocket CreateRfcommSocketToServiceRecord(UUID uuid) => new BluetoothSocket(this);

        public BluetoothSocket CreateInsecureRfcommSocketToServiceRecord(UUID uuid) => new BluetoothSocket(this);

        internal Stream Connect()
        {
            if (!_adapter.DevicesInRange.Contains(this))
            {
                throw new Java.IO.IOException($"{Address} is not in range");
            }

            var toDevice = new Pipe();
            var fromDevice = new Pipe();
            RemoteEnd = new RfcommStream(toDevice.Reader, fromDevice.Writer);
            return new RfcommStream(fromDevice.Reader, toDevice.Writer);
        }

        /// <summary>
        /// Android also puts EXTRA_BOND_STATE and EXTRA_PREVIOUS_BOND_STATE in this intent; this
        /// stub sends only the device.
        /// </summary>
        private void BroadcastBondState() =>
            _adapter.Context.SendBroadcast(new Intent(ActionBondStateChanged).PutExtra(ExtraDevice, this));
    }

    public class BluetoothSocket : IDisposable
    {
        private readonly BluetoothDevice _device;
        private Stream _stream;

        internal BluetoothSocket(BluetoothDevice device) => _device = device;

        public Stream InputStream => _stream;

        public Stream OutputStream => _stream;

        public Task ConnectAsync()
        {
            _stream = _device.Connect();
            return Task.CompletedTask;
        }

        public void Close() => _stream?.Dispose();

        public void Dispose() => Close();
    }

    /// <summary>
    /// One end of an RFCOMM link. Reading once the other end has closed throws Java.IO.IOException.
    /// </summary>
    internal sealed class RfcommStream : Stream
    {
        private readonly Stream _input;
        private readonly Stream _output;

        public RfcommStream(PipeReader input, PipeWriter output)
        {
            _input = input.AsStream();
            _output = output.AsStream();
        }

        public override bool CanRead => true;
        public override bool CanSeek => false;
        public override bool CanWrite => true;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

        public override int Read(byte[] buffer, int offset, int count) => ReadAsync(buffer, offset, count).GetAwaiter().GetResult();

        public override Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken) =>
            ReadAsync(buffer.AsMemory(offset, count), cancellationToken).AsTask();

        public override async ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken cancellationToken = default)
        {
            var read = await _input.ReadAsync(buffer, cancellationToken).ConfigureAwait(false);
            return read > 0 ? read : throw new Java.IO.IOException("The other end closed the connection");
        }

        public override void Write(byte[] buffer, int offset, int count) => _output.Write(buffer, offset, count);

        public override ValueTask WriteAsync(ReadOnlyMemory<byte> buffer, CancellationToken cancellationToken = default) =>
            _output.WriteAsync(buffer, cancellationToken);

        public override void Flush() => _output.Flush();

        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();

        public override void SetLength(long value) => throw new NotSupportedException();

        protected override void Dispose(bool disposing)
        {
            _input.Dispose();
            _output.Dispose();
        }
    }
}
