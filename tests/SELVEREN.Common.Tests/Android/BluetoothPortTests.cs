/*
 * Checks that BluetoothPort.Create pairs the device before returning a port named by its address.
 * The port then opens on Enable, writes raw bytes and UTF-8 strings to the remote end, and closes
 * on Disable, raising PortChanged along the way.
 */
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Bluetooth;
using SELVEREN.Common.Android;
using Xunit;
using static SELVEREN.Common.Tests.Android.AndroidTestSupport;

namespace SELVEREN.Common.Tests.Android
{
    [Collection("Android")]
    public class BluetoothPortTests
    {
        [Fact]
        public async Task CreatePairsAndThePortOpensWritesAndCloses()
        {
            var device = DeviceInRange("20:00:00:00:00:01");
            var port = await BluetoothPort.Create(device, Adapter, new TestPermissions(BluetoothPermission.Allowed), Logger, CancellationToken.None);
            Assert.Equal(Bond.Bonded, device.BondState);
            Assert.Equal(device.Address, port.PortName);
            // A Bluetooth port has no baud rate and reports -1.
            Assert.Equal(-1, port.BaudRate);

            var openStates = new List<bool>();
            port.PortChanged += (_, e) => openStates.Add(port.IsOpen);
            await port.Enable(new TestReceiver());
            Assert.True(port.IsOpen);

            await port.Write(new byte[] { 1, 2 });
            await port.Write("é");
            var sent = new byte[4];
            await device.RemoteEnd.ReadExactlyAsync(sent);
            // The string "é" follows the raw bytes as its two UTF-8 bytes, 0xC3 and 0xA9.
            Assert.Equal(new byte[] { 1, 2, 0xC3, 0xA9 }, sent);

            await port.Disable();
            Assert.False(port.IsOpen);
            // Each entry is IsOpen at the moment PortChanged fired. The event fires twice while
            // opening and twice while closing.
            Assert.Equal(new[] { true, true, false, false }, openStates);
        }
    }
}
