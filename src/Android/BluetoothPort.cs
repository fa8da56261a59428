/*
 * Presents a Bluetooth device as an ISerialPort. Create pairs the device and then builds a port
 * named by the device address, which sends and receives through a BluetoothDataProvider. Enable
 * opens the port and Disable closes it, but IsOpen and the PortChanged events mostly follow the
 * provider's StateChanged events rather than these calls. Serial settings such as baud rate,
 * carrier detect and break state have fixed values.
 */
using Android.Bluetooth;
using SELVEREN.Common.IO.Ports;
using SELVEREN.Common.Logging;
using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace SELVEREN.Common.Android
{
    public sealed class BluetoothPort : ISerialPort, IDisposable, IAsyncDisposable
    {
        private readonly IBluetoothDataProvider _bluetoothDataProvider;

        private BluetoothPort(BluetoothAdapter bluetoothAdapter,
                              BluetoothDevice bluetoothDevice,
                              ILogger logger)
        {
            PortName = bluetoothDevice.Address;

            _bluetoothDataProvider =
                 new BluetoothDataProvider(bluetoothAdapter, logger);

            _bluetoothDataProvider.StateChanged += OnStateChanged;
        }

        public string PortName { get; set; }

        /// <summary>
        /// The getter always returns -1 and the setter discards the value.
        /// </summary>
        public int BaudRate
        {
            get => -1;
            set
            { }
        }

        public bool IsOpen { get; private set; }

        public bool CDHolding => false;

        public bool BreakState => false;

        public event EventHandler<SerialPortErrorReceivedEventArgs> ErrorReceived;
        public event EventHandler<SerialPortPinChangedEventArgs> PinChanged;
        public event EventHandler<SerialPortChangedEventArgs> PortChanged;

        public async Task Disable()
        {
            await _bluetoothDataProvider.Disconnect().ConfigureAwait(false);
            IsOpen = false;

            // The last argument is false here, and only a Failed state reports true.
            PortChanged?.Invoke(this, new SerialPortChangedEventArgs(this, SerialPortChangedEventType.PortOpenChanged, false));
        }

        public async ValueTask DisposeAsync()
        {
            // Disable runs only while the port is open, so disposing a closed port does nothing.
            // The synchronous Dispose never disconnects.
            if (IsOpen)
            {
                await Disable().ConfigureAwait(false);
            }
        }

        public async Task Enable(ISerialDataReceiver serialDataReceiver)
        {
            // Waits up to ten seconds for the connection. IsOpen is set by the provider's state
            // events, not here.
            await _bluetoothDataProvider.Connect(PortName, serialDataReceiver)
                                        .WithTimeout(TimeSpan.FromSeconds(10))
                                        .ConfigureAwait(false);
        }
        public Task Write(byte[] data)
        {
            // The returned task is already completed, so awaiting it adds no wait beyond the
            // provider's Write call.
            _bluetoothDataProvider.Write(data);
            return Task.CompletedTask;
        }

        public async Task Write(string text)
        {
            // Text is sent as UTF-8 bytes with nothing appended.
            var data = Encoding.UTF8.GetBytes(text);
            await Write(data).ConfigureAwait(false);
        }

        public static async Task<BluetoothPort> Create(BluetoothDevice bluetoothDevice, BluetoothAdapter adapter, IPermissionsService permission, ILogger logger, CancellationToken cancellationToken)
        {
            var pairer = new BluetoothDevicePairer(permission, logger);
            // The pairing result is not checked, so a port is returned even when PairDevice
            // returns false.
            await pairer.PairDevice(bluetoothDevice, cancellationToken).ConfigureAwait(false);
            return new BluetoothPort(adapter, bluetoothDevice, logger);
        }

        public void Dispose() { }

        private void OnStateChanged(object sender, BluetoothStateChangeEventArgs e)
        {
            switch (e.State)
            {
                // Connecting and Connected both mark the port open, None and Failed mark it
                // closed, and any other state throws.
                case BluetoothState.Connected:
                    IsOpen = true;
                    PortChanged?.Invoke(this, new SerialPortChangedEventArgs(this, SerialPortChangedEventType.PortOpenChanged, false));
                    break;

                case BluetoothState.None:
                    IsOpen = false;
                    PortChanged?.Invoke(this, new SerialPortChangedEventArgs(this, SerialPortChangedEventType.PortOpenChanged, false));
                    break;

                case BluetoothState.Failed:
                    IsOpen = false;
                    PortChanged?.Invoke(this, new SerialPortChangedEventArgs(this, SerialPortChangedEventType.PortOpenChanged, true));
                    break;

                case BluetoothState.Connecting:
                    IsOpen = true;
                    PortChanged?.Invoke(this, new SerialPortChangedEventArgs(this, SerialPortChangedEventType.PortOpenChanged, false));
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void RaiseErrorReceived(SerialPortErrorReceivedEventArgs e) => ErrorReceived?.Invoke(this, e);
        private void RaisePinChanged(SerialPortPinChangedEventArgs e) => PinChanged?.Invoke(this, e);
        private void RaisePortChanged(SerialPortChangedEventArgs e) => PortChanged?.Invoke(this, e);
    }
}
