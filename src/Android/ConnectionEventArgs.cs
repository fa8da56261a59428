/*
 * Event argument types that carry a device name and address, a BluetoothState, or a connected
 * flag. Each one sets its values in the constructor and exposes them read-only.
 */
using System;

namespace SELVEREN.Common.Android
{
    public class DeviceConnectionArgs : EventArgs
    {
        public DeviceConnectionArgs(bool isConnected, string deviceName, string deviceAddress)
        {
            DeviceName = deviceName;
            DeviceAddress = deviceAddress;
        }

        public string DeviceAddress { get; }

        public string DeviceName { get; }
    }

    public class BluetoothStateChangeEventArgs : EventArgs
    {
        /// <summary>
        /// A public readonly field rather than a property. BluetoothPort's OnStateChanged switches
        /// on it.
        /// </summary>
        public readonly BluetoothState State;

        public BluetoothStateChangeEventArgs(BluetoothState state)
        {
            State = state;
        }
    }

    public class ConnectionStateChangedArgs : EventArgs
    {
        public ConnectionStateChangedArgs(bool isConnected)
        {
            IsConnected = isConnected;
        }

        public bool IsConnected { get; }
    }
}
