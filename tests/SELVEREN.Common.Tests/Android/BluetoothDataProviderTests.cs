/*
 * Drives BluetoothDataProvider against devices placed in range on the shared Adapter. The first
 * test checks that Connect opens a two-way byte link to a receiver and that StateChanged reports
 * each state in order. The other tests cover failures: Write before Connect, Connect to an address
 * with no device in range, and a remote end that goes away after connecting.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using SELVEREN.Common.Android;
using Xunit;
using static SELVEREN.Common.Tests.Android.AndroidTestSupport;

namespace SELVEREN.Common.Tests.Android
{
    /// <summary>
    /// Belongs to the Android collection with the other Bluetooth tests, so xUnit runs them one
    /// after another rather than in parallel over the shared Adapter.
    /// </summary>
    [Collection("Android")]
    public class BluetoothDataProviderTests
    {
        [Fact]
        public async Task ConnectCarriesBytesBothWaysAndDisconnectEndsAtNone()
        {
            var device = DeviceInRange("10:00:00:00:00:01");
            var provider = new BluetoothDataProvider(Adapter, Logger);
            var states = new List<BluetoothState>();
            provider.StateChanged += (_, e) => states.Add(e.State);
            var receiver = new TestReceiver();

            await provider.Connect(device.Address, receiver);
            await device.RemoteEnd.WriteAsync(Encoding.ASCII.GetBytes("hello"));
            Assert.Equal("hello", Encoding.ASCII.GetString(await receiver.Next()));

            await provider.Write(Encoding.ASCII.GetBytes("ping"));
            var sent = new byte[4];
            await device.RemoteEnd.ReadExactlyAsync(sent);
            Assert.Equal("ping", Encoding.ASCII.GetString(sent));

            await provider.Disconnect();
            // Connect gives Connecting then Connected, and Disconnect gives None. The exact list
            // shows that a clean disconnect passes through no Failed state.
            Assert.Equal(new[] { BluetoothState.Connecting, BluetoothState.Connected, BluetoothState.None }, states);
        }

        [Fact]
        public async Task WriteBeforeConnectThrowsAndAFailedConnectEndsAtFailed()
        {
            var provider = new BluetoothDataProvider(Adapter, Logger);
            await Assert.ThrowsAsync<InvalidOperationException>(() => provider.Write(new byte[] { 1 }));

            // No device was placed in range at this address, so Connect fails with a Java
            // IOException and the state is left at Failed.
            await Assert.ThrowsAsync<Java.IO.IOException>(() => provider.Connect("10:00:00:00:00:02", new TestReceiver()));
            Assert.Equal(BluetoothState.Failed, provider.State);
        }

        [Fact]
        public async Task ADeviceThatStopsAnsweringEndsTheReadLoopAtFailed()
        {
            var device = DeviceInRange("10:00:00:00:00:03");
            var provider = new BluetoothDataProvider(Adapter, Logger);
            var failed = new TaskCompletionSource();
            provider.StateChanged += (_, e) => { if (e.State == BluetoothState.Failed) failed.TrySetResult(); };

            await provider.Connect(device.Address, new TestReceiver());
            // Disposing the remote end makes the provider's reads on that link fail.
            device.RemoteEnd.Dispose();

            // The loop retries a failing read ten times, 500 ms apart, before giving up.
            await failed.Task.WaitAsync(TimeSpan.FromSeconds(15));
        }
    }
}
