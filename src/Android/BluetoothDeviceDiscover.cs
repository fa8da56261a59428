/*
 * Scans for Bluetooth devices on Android. The permission result is cached on the instance, the
 * system Bluetooth adapter is looked up, and a broadcast receiver is registered for the found,
 * started and finished actions. Already bonded devices are reported first. Then an adapter
 * discovery runs until its finished broadcast arrives or the token is cancelled. Every report
 * passes through a local callback that collects unique devices and forwards the report to the
 * caller, and once the receiver is registered it is stopped and unregistered before the method
 * returns.
 */
using Android.App;
using Android.Bluetooth;
using Android.Content;
using SELVEREN.Common.Android.Services;
using SELVEREN.Common.Logging;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace SELVEREN.Common.Android
{
    public sealed class BluetoothDeviceDiscover
    {
        private readonly ILogger _logger;
        private readonly IPermissionsService _permissions;

        /// <summary>
        /// Null until the first request. Once a request returns Denied, later calls return an empty
        /// list without asking again.
        /// </summary>
        private BluetoothPermission? _permission;

        public BluetoothDeviceDiscover(IPermissionsService permissions, ILogger logger)
        {
            _permissions = permissions ?? throw new ArgumentNullException(nameof(permissions));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));

            LastDiscoveredDevices = Array.Empty<BluetoothDevice>();
        }

        /// <summary>
        /// Holds the list from the last scan that got through without cancellation, and starts
        /// empty.
        /// </summary>
        public IReadOnlyList<BluetoothDevice> LastDiscoveredDevices
        {
            get;
            private set;
        }

        /// <summary>
        /// Scans for all bluetooth devices
        /// </summary>
        /// <param name="onDiscovered">Invoked as each device is discovered. Devices found by previous scans may be invoked again.</param>
        public async Task<IReadOnlyList<BluetoothDevice>> DiscoverDevices(Func<BluetoothDevice, Task> onDiscovered, CancellationToken cancellationToken)
        {
            // A cached denial returns an empty list, not LastDiscoveredDevices as the refusal path
            // below does.
            if (_permission == BluetoothPermission.Denied)
            {
                return Array.Empty<BluetoothDevice>();
            }

            // Only Denied is checked above, so any other result, NotAvailable included, is asked
            // for again on the next call.
            _permission = await _permissions.RequestBluetoothPermission(cancellationToken).ConfigureAwait(false);

            if (_permission != BluetoothPermission.Allowed)
            {
                switch (_permission)
                {
                    case BluetoothPermission.NotAvailable:
                        _logger.Info("The device does not have bluetooth capabilities");
                        break;
                    case BluetoothPermission.Denied:
                        _logger.Warn("Bluetooth permissions were denied");
                        break;
                    default:
                        _logger.Warn($"Bluetooth discovery was not possible due to permission result {_permission}");
                        break;
                }

                // Returns the previous scan's results, so the caller may get devices from before
                // the permission was lost.
                return LastDiscoveredDevices;
            }

            BluetoothAdapter adapter;
            try
            {
                // A missing manager, a null adapter or any exception thrown here each end the scan
                // with an empty list.
                if (Application.Context.GetSystemService("bluetooth") is not BluetoothManager bluetoothManager)
                {
                    _logger.Info("The device does not have bluetoth capabilities");
                    return Array.Empty<BluetoothDevice>();
                }

                adapter = bluetoothManager.Adapter;
                if (adapter == null)
                {
                    _logger.Info("The device does not have bluetoth capabilities");
                    return Array.Empty<BluetoothDevice>();
                }
            }
            catch (Exception e)
            {
                _logger.Warn("The bluetooth adapter could not be found", e);
                return Array.Empty<BluetoothDevice>();
            }

            var discoveredDevices = new List<BluetoothDevice>();
            // Adds a device only the first time the list's Contains check sees it, yet forwards
            // every report to onDiscovered. A bonded device that discovery also finds therefore
            // reaches the caller twice.
            async Task FoundDevice(BluetoothDevice? device)
            {
                if (!discoveredDevices.Contains(device))
                {
                    _logger.Debug($"Found {device.Name} {device.Address}");
                    discoveredDevices.Add(device);
                }

                await onDiscovered(device).ConfigureAwait(false);
            }

            var intentFilter = new IntentFilter(BluetoothDevice.ActionFound);
            intentFilter.AddAction(BluetoothAdapter.ActionDiscoveryFinished);
            intentFilter.AddAction(BluetoothAdapter.ActionDiscoveryStarted);

            // The receiver registers on the token at construction, so from here on cancellation
            // stops adapter discovery and fails the receiver's waits.
            var receiver = new BluetoothDiscoveryReceiver(adapter, cancellationToken, _logger, FoundDevice);

            try
            {
                // Registering before discovery starts means no started, found or finished
                // broadcast is missed.
                Application.Context.RegisterReceiver(receiver, intentFilter);

                // Bonded devices go through the same path before discovery, so they are in the
                // result even if discovery cannot start.
                var bondedDevices = adapter.BondedDevices ?? Array.Empty<BluetoothDevice>();
                foreach (var bondedDevice in bondedDevices)
                {
                    await FoundDevice(bondedDevice);
                }

                // Completes only after the finished broadcast. Returns false when the adapter
                // refuses to start or finishes before a start broadcast, and in that case the
                // result still holds the bonded devices.
                var discoveryStarted = await receiver.DiscoverDevices();
                if (!discoveryStarted)
                {
                    _logger.Error("Bluetooth service discovery could not start");
                }

                // Only a scan that gets here replaces LastDiscoveredDevices, and the finally block
                // still runs before the list is returned.
                LastDiscoveredDevices = discoveredDevices;
                return discoveredDevices;
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                // StopDiscovery has to come before UnregisterReceiver, because it waits for the
                // finished broadcast that only a registered receiver can deliver. This runs for
                // completed, cancelled and failing scans alike.
                await receiver.StopDiscovery();
                Application.Context.UnregisterReceiver(receiver);
            }

            // Reached only after cancellation, so the caller gets the previous scan's list rather
            // than the partial one.
            return LastDiscoveredDevices;
        }

        /// <summary>
        /// Turns adapter broadcasts into tasks: one completion source records whether discovery
        /// started, another marks when it finished, and each found device goes to the outer
        /// method's callback.
        /// </summary>
        private sealed class BluetoothDiscoveryReceiver : BroadcastReceiver
        {
            private readonly BluetoothAdapter _adapter;
            private readonly ILogger _logger;
            private readonly Func<BluetoothDevice, Task> _onDiscovered;
            private readonly TaskCompletionSource<bool> _receivedFinishCompletion = new();
            private readonly TaskCompletionSource<bool> _receivedStartCompletion = new();
            private readonly CancellationTokenRegistration _cancellationRegistration;

            public BluetoothDiscoveryReceiver(BluetoothAdapter adapter, CancellationToken cancellationToken, ILogger logger, Func<BluetoothDevice, Task> onDiscovered)
            {
                _logger = logger ?? throw new ArgumentNullException(nameof(logger));
                _onDiscovered = onDiscovered ?? throw new ArgumentNullException(nameof(onDiscovered));
                _adapter = adapter ?? throw new ArgumentNullException(nameof(adapter));

                // On cancellation, the adapter's discovery is cancelled and the pending start and
                // finish waits fail, which the outer method catches as OperationCanceledException.
                _cancellationRegistration = cancellationToken.Register(() =>
                {
                    SignalStop();
                    _receivedStartCompletion.TrySetCanceled();
                    _receivedFinishCompletion.TrySetCanceled();
                });
            }

            public override void OnReceive(Context context, Intent intent)
            {
                var action = intent.Action;
                switch (action)
                {
                    case BluetoothDevice.ActionFound:
                        // A found broadcast without a device extra is logged and ignored.
                        if (intent.GetParcelableExtra(BluetoothDevice.ExtraDevice) is not BluetoothDevice device)
                        {
                            _logger.Error("Found bluetooth device NULL");
                            return;
                        }

                        // The callback's task goes to DoNotAwait instead of being awaited, so
                        // OnReceive returns without waiting for the caller's handler.
                        _onDiscovered(device).DoNotAwait(_logger);

                        break;

                    case BluetoothAdapter.ActionDiscoveryStarted:
                        _logger.Debug("Bluetooth discovery started");
                        _receivedStartCompletion.TrySetResult(true);
                        break;

                    case BluetoothAdapter.ActionDiscoveryFinished:
                        _logger.Info("Finished bluetooth discovery");
                        // Setting start to false covers a finish that arrives before any start
                        // broadcast. If start already completed with true, this TrySetResult has
                        // no effect.
                        _receivedStartCompletion.TrySetResult(false);
                        _receivedFinishCompletion.TrySetResult(true);
                        break;
                }
            }

            public async Task<bool> DiscoverDevices()
            {
                // When the adapter refuses to start, the start result is set to false at once, so
                // the await below does not wait for a broadcast that will not come.
                if (!_adapter.StartDiscovery())
                {
                    _receivedStartCompletion.TrySetResult(false);
                }

                // On cancellation these awaits throw TaskCanceledException, which is an
                // OperationCanceledException and propagates to the outer method.
                var started = await _receivedStartCompletion.Task.ConfigureAwait(false);
                if (!started)
                {
                    return false;
                }

                await _receivedFinishCompletion.Task.ConfigureAwait(false);
                return true;
            }

            public async Task StopDiscovery()
            {
                SignalStop();
                try
                {
                    // Waits at most five seconds for the finished broadcast, and returns at once
                    // if discovery already finished. A timeout or a cancelled wait is swallowed,
                    // so unregistering always follows.
                    await _receivedFinishCompletion.Task.WithTimeout(TimeSpan.FromSeconds(5));
                }
                catch (TimeoutException)
                {
                }
                catch (OperationCanceledException)
                {
                }

                // The token may outlive the scan, so it lets go of this receiver once the scan ends.
                _cancellationRegistration.Dispose();
            }

            private void SignalStop()
            {
                // CancelDiscovery runs only while the adapter reports discovery in progress, so
                // stopping after a finished scan does nothing here.
                if (_adapter.IsDiscovering)
                {
                    _adapter.CancelDiscovery();
                }
            }
        }
    }
}
