/*
 * Checks BluetoothDeviceDiscover, which gathers bonded devices and devices found in range after a
 * permission check. It reports each device through a callback and keeps the result as
 * LastDiscoveredDevices. The tests cover a full scan and what a scan returns when it is cancelled,
 * when Bluetooth is not available, and once permission is denied.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Android.Bluetooth;
using SELVEREN.Common.Android;
using Xunit;
using static SELVEREN.Common.Tests.Android.AndroidTestSupport;

namespace SELVEREN.Common.Tests.Android
{
    [Collection("Android")]
    public class BluetoothDeviceDiscoverTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so this clears the shared adapter before
        /// every test. Devices added by earlier tests therefore can't show up in the lists.
        /// </summary>
        public BluetoothDeviceDiscoverTests()
        {
            Adapter.DevicesInRange.Clear();
            Adapter.BondedDevices.Clear();
        }

        [Fact]
        public async Task ReturnsBondedAndFoundDevicesAndReportsEach()
        {
            var bonded = DeviceInRange("40:00:00:00:00:01");
            Adapter.BondedDevices.Add(bonded);
            var found = DeviceInRange("40:00:00:00:00:02");
            var discover = new BluetoothDeviceDiscover(new TestPermissions(BluetoothPermission.Allowed), Logger);
            var reports = new List<BluetoothDevice>();

            var devices = await discover.DiscoverDevices(d => { lock (reports) reports.Add(d); return Task.CompletedTask; }, CancellationToken.None);

            Assert.Equal(new[] { bonded, found }, devices);
            // The bonded device is reported twice but listed once. The returned list drops the
            // repeat, while reports do not.
            Assert.Equal(new[] { bonded, bonded, found }, reports);
            Assert.Same(devices, discover.LastDiscoveredDevices);
        }

        [Fact]
        public async Task CancelledNotAvailableOrDeniedGiveTheLastListThenDeniedGivesEmptyWithoutAsking()
        {
            DeviceInRange("40:00:00:00:00:03");
            DeviceInRange("40:00:00:00:00:04");
            // TestPermissions answers each request in turn. The first two scans are allowed, the
            // third finds Bluetooth not available and the fourth is denied. The fifth scan asks
            // nothing, as the final count of 4 shows.
            var permissions = new TestPermissions(BluetoothPermission.Allowed, BluetoothPermission.Allowed, BluetoothPermission.NotAvailable, BluetoothPermission.Denied);
            var discover = new BluetoothDeviceDiscover(permissions, Logger);
            var full = await discover.DiscoverDevices(_ => Task.CompletedTask, CancellationToken.None);

            var cancellation = new CancellationTokenSource();
            // Cancelling from the first report makes the scan return the earlier full list itself
            // rather than a partial one.
            Assert.Same(full, await discover.DiscoverDevices(_ => { cancellation.Cancel(); return Task.CompletedTask; }, cancellation.Token));
            // The full list still holds both devices, so the cancelled scan neither cleared nor
            // changed it.
            Assert.Equal(2, full.Count);

            // NotAvailable, then the denying scan itself, give the last list; once denied, scans give empty.
            Assert.Same(full, await discover.DiscoverDevices(_ => Task.CompletedTask, CancellationToken.None));
            Assert.Same(full, await discover.DiscoverDevices(_ => Task.CompletedTask, CancellationToken.None));
            Assert.Empty(await discover.DiscoverDevices(_ => Task.CompletedTask, CancellationToken.None));
            Assert.Equal(4, permissions.Requests);
        }
    }
}
