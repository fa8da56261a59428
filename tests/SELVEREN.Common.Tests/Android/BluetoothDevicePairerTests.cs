/*
 * Checks when BluetoothDevicePairer.PairDevice reports a device as paired. An already bonded
 * device counts as paired without a permission request. A device in range is paired only when
 * permission is allowed, and one out of range is refused. When the call is cancelled, the device's
 * bond state decides the result.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using SELVEREN.Common.Android;
using Xunit;
using static SELVEREN.Common.Tests.Android.AndroidTestSupport;

namespace SELVEREN.Common.Tests.Android
{
    [Collection("Android")]
    public class BluetoothDevicePairerTests
    {
        [Fact]
        public async Task PairsBondedAndReachableDevicesAndRefusesWithoutPermissionOrBond()
        {
            var bonded = DeviceInRange("30:00:00:00:00:01");
            Adapter.BondedDevices.Add(bonded);
            var notAsked = new TestPermissions();
            Assert.True(await new BluetoothDevicePairer(notAsked, Logger).PairDevice(bonded, CancellationToken.None));
            // No requests at all: an existing bond skips the permission check.
            Assert.Equal(0, notAsked.Requests);

            var device = DeviceInRange("30:00:00:00:00:02");
            Assert.False(await new BluetoothDevicePairer(new TestPermissions(BluetoothPermission.Denied), Logger).PairDevice(device, CancellationToken.None));
            Assert.True(await new BluetoothDevicePairer(new TestPermissions(BluetoothPermission.Allowed), Logger).PairDevice(device, CancellationToken.None));

            // Out of range the bond goes Bonding, then back to None: refused, the pairing ends.
            var away = Adapter.GetRemoteDevice("30:00:00:00:00:03");
            // The 5 s limit makes the test fail rather than hang if the pairer never sees the bond
            // fall back to None.
            Assert.False(await new BluetoothDevicePairer(new TestPermissions(BluetoothPermission.Allowed), Logger).PairDevice(away, CancellationToken.None).WaitAsync(TimeSpan.FromSeconds(5)));
        }

        [Fact]
        public async Task WhenCancelledTheDevicesBondStateDecides()
        {
            var pairer = new BluetoothDevicePairer(new TestPermissions(BluetoothPermission.Allowed), Logger);

            // Cancelled before the bond's broadcasts are seen, yet the device is bonded.
            var near = DeviceInRange("30:00:00:00:00:04");
            // A token that is already cancelled still gives true, because the device in range ends
            // up bonded.
            Assert.True(await pairer.PairDevice(near, new CancellationToken(true)));
        }
    }
}
