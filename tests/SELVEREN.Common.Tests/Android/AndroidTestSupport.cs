/*
 * Test helpers for the Android code: they reach the shared Bluetooth adapter of
 * Application.Context, put named devices in range, answer Bluetooth permission requests from a
 * queue and collect received serial data for a test to await.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Android.App;
using Android.Bluetooth;
using SELVEREN.Common.IO.Ports;
using SELVEREN.Common.Logging;

namespace SELVEREN.Common.Tests.Android
{
    /// <summary>The Android tests share Application.Context and its adapter, so they run one at a time.</summary>
    internal static class AndroidTestSupport
    {
        public static readonly ILogger Logger = new Log4NetLogger("AndroidTests");

        public static BluetoothAdapter Adapter => ((BluetoothManager)Application.Context.GetSystemService("bluetooth")).Adapter;

        public static BluetoothDevice DeviceInRange(string address)
        {
            // GetRemoteDevice gives the same object for an address, so calling this twice with one
            // address adds that device to DevicesInRange twice.
            var device = Adapter.GetRemoteDevice(address);
            device.Name = "Meter " + address;
            Adapter.DevicesInRange.Add(device);
            return device;
        }
    }

    /// <summary>Answers bluetooth permission requests in the given order and counts them.</summary>
    internal sealed class TestPermissions : IPermissionsService
    {
        private readonly Queue<BluetoothPermission> _answers;

        public TestPermissions(params BluetoothPermission[] answers) => _answers = new Queue<BluetoothPermission>(answers);

        public int Requests { get; private set; }

        public Task<BluetoothPermission> RequestBluetoothPermission(CancellationToken? cancellationToken = null)
        {
            Requests++;
            // Dequeue throws InvalidOperationException once the answers run out, so an unexpected
            // extra request fails the test.
            return Task.FromResult(_answers.Dequeue());
        }

        public Task<GeoLocatorPermission> RequestLocationPermission(GeoLocatorPermission? requiredPermission = GeoLocatorPermission.InUse, CancellationToken? cancellationToken = null) =>
            throw new NotSupportedException();
    }

    internal sealed class TestReceiver : ISerialDataReceiver
    {
        private readonly Channel<byte[]> _data = Channel.CreateUnbounded<byte[]>();

        /// <summary>
        /// ToArray copies the bytes, since the span need not stay valid after the call.
        /// </summary>
        public void ReceiveData(Span<byte> data) => _data.Writer.TryWrite(data.ToArray());

        /// <summary>
        /// Each call takes the next chunk in arrival order and throws TimeoutException if none
        /// arrives within five seconds.
        /// </summary>
        public Task<byte[]> Next() => _data.Reader.ReadAsync().AsTask().WaitAsync(TimeSpan.FromSeconds(5));
    }
}
