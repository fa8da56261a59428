/*
 * Bonds a Bluetooth device: a device that is already bonded returns true at once, otherwise
 * Bluetooth permission is requested and a bond state receiver is registered while CreateBond runs.
 * The receiver turns broadcasts for the target address into two completion sources, one for
 * bonding starting and one for it ending, and cancelling the token fails both. The result is the
 * device's bond state read after the waits or after cancellation, and the receiver is unregistered
 * in either case.
 */
using System;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using SELVEREN.Common.Logging;
using System.Threading;
using System.Threading.Tasks;

namespace SELVEREN.Common.Android
{
    public sealed class BluetoothDevicePairer
    {
        private readonly IPermissionsService _permissions;
        private readonly ILogger _logger;

        public BluetoothDevicePairer(IPermissionsService permissions, ILogger logger)
        {
            _permissions = permissions;
            _logger = logger;
        }

        /// <summary>
        /// A bonded device returns true without any permission request.
        /// </summary>
        public async Task<bool> PairDevice(BluetoothDevice device, CancellationToken cancellationToken)
        {
            if (device.BondState == Bond.Bonded)
            {
                return true;
            }

            var bluetoothPermission = await _permissions.RequestBluetoothPermission(cancellationToken).ConfigureAwait(false);
            // Any result other than Allowed is logged and returns false. Nothing is cached here,
            // so each call asks again.
            if (bluetoothPermission != BluetoothPermission.Allowed)
            {
                switch (bluetoothPermission)
                {
                    case BluetoothPermission.NotAvailable:
                        _logger.Info("The device does not have bluetooth capabilities");
                        break;
                    case BluetoothPermission.Denied:
                        _logger.Warn("Bluetooth permissions were denied");
                        break;
                    default:
                        _logger.Warn($"Bluetooth discovery was not possible due to permission result {bluetoothPermission}");
                        break;
                }

                return false;
            }

            var intentFilter = new IntentFilter(BluetoothDevice.ActionBondStateChanged);

            var receiver = new BluetoothPairReceiver(device, cancellationToken, _logger);
            try
            {
                // Registered before CreateBond is called, so the Bonding broadcast that follows
                // cannot be missed.
                Application.Context.RegisterReceiver(receiver, intentFilter);

                return await receiver.PairDevice(cancellationToken).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                Application.Context.UnregisterReceiver(receiver);
            }

            // Reached only after cancellation. The bond may still have completed, so the current
            // state decides the result.
            return device.BondState == Bond.Bonded;
        }

        /// <summary>
        /// Listens for bond state changes of one device, matched by address, and completes the two
        /// waits that PairDevice awaits in order.
        /// </summary>
        private sealed class BluetoothPairReceiver : BroadcastReceiver
        {
            private readonly TaskCompletionSource<bool> _bondingStarted = new();
            private readonly BluetoothDevice _device;
            private readonly TaskCompletionSource<bool> _pairedCompletion = new();
            private readonly ILogger _logger;
            private readonly CancellationTokenRegistration _cancellationRegistration;

            public BluetoothPairReceiver(BluetoothDevice device, CancellationToken cancellationToken, ILogger logger)
            {
                _logger = logger ?? throw new ArgumentNullException(nameof(logger));
                _device = device;
                _cancellationRegistration = cancellationToken.Register(() =>
                {
                    _bondingStarted.TrySetCanceled();
                    _pairedCompletion.TrySetCanceled();
                });
            }

            public override void OnReceive(Context? context, Intent? intent)
            {
                var action = intent.Action;

                if (action == BluetoothDevice.ActionBondStateChanged)
                {
                    if (intent.GetParcelableExtra(BluetoothDevice.ExtraDevice) is not BluetoothDevice device)
                    {
                        _logger.Error("Found bluetooth device NULL");
                        return;
                    }

                    // Broadcasts for other devices are ignored, using an ordinal string match on
                    // the addresses.
                    if (!string.Equals(device.Address, _device.Address))
                    {
                        return;
                    }

                    // Falling back to None after Bonding means the bond was refused, which ends the wait.
                    switch (device.BondState)
                    {
                        case Bond.Bonding:
                            _bondingStarted.TrySetResult(true);
                            return;
                        case Bond.Bonded:
                            _pairedCompletion.TrySetResult(true);
                            return;
                        // A None state before any Bonding broadcast is ignored and leaves both
                        // waits pending.
                        case Bond.None when _bondingStarted.Task.IsCompleted:
                            _pairedCompletion.TrySetResult(false);
                            return;
                    }
                }
            }

            public async Task<bool> PairDevice(CancellationToken cancellationToken)
            {
                // The token may outlive the pairing, so both registrations on it end with this call.
                using var cancellationRegistration = _cancellationRegistration;

                if (_device.BondState == Bond.Bonded)
                {
                    return true;
                }

                // CreateBond returning false means no bonding was started, so no broadcasts are
                // awaited.
                if (!_device.CreateBond())
                {
                    return false;
                }

                // This second registration passes the token into TrySetCanceled so the thrown
                // exception carries it, and it is disposed when this method returns.
                using var pairingRegistration = cancellationToken.Register(() =>
                {
                    _bondingStarted.TrySetCanceled(cancellationToken);
                    _pairedCompletion.TrySetCanceled(cancellationToken);
                });

                // The Bonding state must arrive before the end of bonding is awaited. A refusal
                // completes the second wait with false rather than throwing.
                await _bondingStarted.Task.ConfigureAwait(false);
                await _pairedCompletion.Task.ConfigureAwait(false);

                // The result comes from reading the device's state again, not from the completion
                // value, so a refused bond returns false.
                return _device.BondState == Bond.Bonded;
            }
        }
    }
}
