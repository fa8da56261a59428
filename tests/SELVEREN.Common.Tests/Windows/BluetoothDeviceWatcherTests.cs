/*
 * Tests BluetoothDeviceWatcher against devices placed in PresentDevices, through the gated filter
 * built by Watcher. While G is held, the tests add, rename and remove devices and check the
 * Detected, Updated and Removed events and DiscoveredDevices; other tests cover timeout,
 * cancellation, missing permission and MAC parsing. Dispose releases any held filter and removes
 * the test ids from PresentDevices so later tests start clean.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SELVEREN.Common.Logging;
using SELVEREN.Common.Windows.Bluetooth;
using Windows.Devices.Enumeration;
using Xunit;

namespace SELVEREN.Common.Tests.Windows
{
    public sealed class BluetoothDeviceWatcherTests : IDisposable
    {
        /// <summary>
        /// _atGate tells the test the filter has reached G; _release lets it go on.
        /// </summary>
        private readonly ManualResetEventSlim _atGate = new ManualResetEventSlim();
        private readonly ManualResetEventSlim _release = new ManualResetEventSlim();
        private readonly List<string> _detected = new List<string>();
        private readonly List<string> _updated = new List<string>();
        private readonly List<string> _removed = new List<string>();

        public void Dispose()
        {
            _release.Set();
            foreach (var id in new[] { "G", "A", "R", "X" }) PresentDevices.Remove(id);
        }

        // The filter passes names starting "Meter"; it holds the enumeration at device G until released.
        private BluetoothDeviceWatcher Watcher(BluetoothPermission permission)
        {
            var watcher = new BluetoothDeviceWatcher(new Permissions(permission), new Log4NetLogger("test"), device =>
            {
                if (device.Id == "G")
                {
                    _atGate.Set();
                    _release.Wait(5000);
                }
                return Task.FromResult(device.Name.StartsWith("Meter"));
            });
            watcher.Detected += (w, device) => _detected.Add(device.Id);
            watcher.Updated += (w, device) => _updated.Add(device.Id);
            watcher.Removed += (w, device) => _removed.Add(device.Id);
            return watcher;
        }

        [Fact]
        public async Task ScanCollectsFilteredDevicesAndFollowsChangesUntilEnumerationCompletes()
        {
            PresentDevices.Place("G", "Meter G");
            var watcher = Watcher(BluetoothPermission.Allowed);
            var scan = watcher.DiscoverBluetoothDevicesAsync(CancellationToken.None, TimeSpan.FromSeconds(10));
            Assert.True(_atGate.Wait(5000));

            PresentDevices.Place("A", "Meter A");
            // Placing A again counts as an update, not a second detection.
            PresentDevices.Place("A", "Meter A");
            PresentDevices.Rename("A", "Meter A2");
            // A is listed while G is still held, so devices added during the enumeration are
            // handled before it completes; Single also shows G is not yet listed.
            Assert.Equal("Meter A2", watcher.DiscoveredDevices.Single().Name);
            PresentDevices.Place("R", "Other R");
            // R was filtered out as Other R; renaming it to a Meter name makes it pass and raises
            // Detected.
            PresentDevices.Rename("R", "Meter R");
            PresentDevices.Place("X", "Other X");
            PresentDevices.Rename("X", "Other X2");
            // X never passed the filter, so removing it raises no Removed event.
            PresentDevices.Remove("X");
            PresentDevices.Remove("A");
            _release.Set();
            await scan;

            // G comes last because its filter call only returns after the release.
            Assert.Equal(new[] { "A", "R", "G" }, _detected);
            Assert.Equal(new[] { "A", "A" }, _updated);
            Assert.Equal(new[] { "A" }, _removed);
            Assert.Equal(new[] { "G", "R" }, watcher.DiscoveredDevices.Select(device => device.Id).OrderBy(id => id));

            // The watcher is stopped after the scan, and the next scan starts empty.
            PresentDevices.Remove("R");
            // R was removed while the watcher was stopped, so no Removed event arrives; the new
            // scan lists only G and detects it again.
            await watcher.DiscoverBluetoothDevicesAsync(CancellationToken.None, TimeSpan.FromSeconds(10));
            Assert.Equal(new[] { "A" }, _removed);
            Assert.Equal("G", watcher.DiscoveredDevices.Single().Id);
            Assert.Equal(new[] { "A", "R", "G", "G" }, _detected);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task ScanEndsOnTimeoutOrCancellationWithTheWatcherStopped(bool cancel)
        {
            PresentDevices.Place("G", "Meter G");
            var watcher = Watcher(BluetoothPermission.Allowed);
            using var cancellation = new CancellationTokenSource();
            // With the filter held at G until Dispose, enumeration cannot finish, so the scan ends
            // only by the 100 ms timeout or by the cancel below.
            var scan = watcher.DiscoverBluetoothDevicesAsync(cancellation.Token, TimeSpan.FromMilliseconds(cancel ? 10000 : 100));
            if (cancel) cancellation.Cancel();

            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => scan);
            // Nothing is detected afterwards, showing the watcher was stopped.
            PresentDevices.Place("A", "Meter A");
            Assert.Empty(_detected);
        }

        [Theory]
        [InlineData(BluetoothPermission.Denied)]
        [InlineData(BluetoothPermission.NotAvailable)]
        public async Task ScanFindsNothingWithoutBluetoothPermission(BluetoothPermission permission)
        {
            PresentDevices.Place("A", "Meter A");
            var watcher = Watcher(permission);
            // Without permission the scan completes without throwing and finds nothing.
            await watcher.DiscoverBluetoothDevicesAsync(CancellationToken.None, TimeSpan.FromSeconds(10));
            Assert.Empty(_detected);
            Assert.Empty(watcher.DiscoveredDevices);
        }

        [Theory]
        [InlineData("Bluetooth#Bluetooth00:1a:7d:da:71:13-00:11:22:aa:bb:cc", "001122aabbcc")]
        [InlineData("Bluetooth#Bluetooth00:1a:7d:da:71:13", null)]
        [InlineData("device-aa:bb", null)]
        public void MacAddressIsTheSixPairsAfterTheHyphen(string id, string mac)
        {
            // The MAC is the part after the hyphen with colons removed; an id without a hyphen, or
            // with fewer than six pairs after it, gives null.
            Assert.Equal(mac, BluetoothDeviceWatcher.GetMacAddress(new DeviceInformation(id, "Meter")));
        }

        private sealed class Permissions(BluetoothPermission bluetooth) : IPermissionsService
        {
            /// <summary>
            /// Only the Bluetooth answer is set by the test; a location request throws
            /// NotSupportedException.
            /// </summary>
            public Task<GeoLocatorPermission> RequestLocationPermission(GeoLocatorPermission? requiredPermission = GeoLocatorPermission.InUse, CancellationToken? cancellationToken = null) =>
                throw new NotSupportedException();

            public Task<BluetoothPermission> RequestBluetoothPermission(CancellationToken? cancellationToken = null) =>
                Task.FromResult(bluetooth);
        }
    }
}
