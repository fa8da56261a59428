/*
 * Wraps a Windows DeviceWatcher over Bluetooth association endpoints, keeps the devices a
 * caller-supplied async filter accepts in a dictionary keyed by device Id, and reports changes
 * through the Detected, Removed and Updated delegates. One watcher is built in the constructor and
 * reused. Each DiscoverBluetoothDevicesAsync call requests permission, clears the dictionary,
 * starts the watcher and awaits a TaskCompletionSource that the EnumerationCompleted handler
 * completes or that timeout or cancellation cancels, then stops the watcher. DiscoveredDevices
 * returns a copy of the dictionary's values, so it can be read between and after scans.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using SELVEREN.Common.Logging;
using Windows.Devices.Enumeration;
using Windows.Foundation;

namespace SELVEREN.Common.Windows.Bluetooth
{
    /// <summary>
    /// Wrapper class for Windows DeviceWatcher.
    /// </summary>
    public sealed class BluetoothDeviceWatcher
    {
        /// <summary>
        /// Group 1 holds six two-character word groups, each optionally followed by a colon, after
        /// a hyphen; Match takes the leftmost such span in the Id.
        /// </summary>
        private static readonly Regex MacRegex =
            new Regex(@"-(((\w{2}):?){6})", RegexOptions.Compiled | RegexOptions.IgnoreCase);

        /// <summary>
        /// Holds only devices the filter accepted during the current scan; Start empties it.
        /// </summary>
        private readonly ConcurrentDictionary<string, DeviceInformation> _devices =
            new ConcurrentDictionary<string, DeviceInformation>();

        private readonly ILogger _logger;

        private readonly IPermissionsService _permissionsService;

        private readonly DeviceWatcher _watcher;

        /// <summary>
        /// Set only while a scan is awaited, so enumeration events outside a scan complete nothing.
        /// </summary>
        private TaskCompletionSource<bool> _watchCompletion;

        /// <summary>
        /// Initializes a new instance of the <see cref="BluetoothDeviceWatcher"/> class.
        /// </summary>
        /// <param name="permissionsService">The permissions service to use.</param>
        /// <param name="logger">The logger to use.</param>
        /// <param name="deviceFilter">A filter to apply to each detected device.</param>
        public BluetoothDeviceWatcher(IPermissionsService permissionsService,
            ILogger logger,
            Func<DeviceInformation, Task<bool>> deviceFilter)
        {
            // The permissions service is required because every scan asks it first.
            _permissionsService = permissionsService ?? throw new ArgumentNullException(nameof(permissionsService));
            _logger = logger;

            // The filter string is passed unchanged as the watcher's query, with no extra
            // properties requested.
            _watcher = DeviceInformation.CreateWatcher(GetBluetoothDevicesFilter(), null, DeviceInformationKind.AssociationEndpoint);
            _watcher.Added += async (sender, addedDevice) =>
            {
                // A rejected device is neither stored nor reported, and it is filtered again if
                // the watcher adds it later.
                var add = await deviceFilter(addedDevice);
                if (add)
                {
                    // For an Id already known, the new object replaces the stored one and Updated
                    // is raised instead of Detected.
                    if (_devices.TryRemove(addedDevice.Id, out _))
                    {
                        _devices.TryAdd(addedDevice.Id, addedDevice);
                        Updated?.Invoke(this, addedDevice);
                    }
                    else
                    {
                        _logger.Debug($"Detected Bluetooth device {addedDevice.Name} {addedDevice.Id}.");
                        _devices.TryAdd(addedDevice.Id, addedDevice);
                        Detected?.Invoke(this, addedDevice);
                    }
                }
            };
            _watcher.Removed += (sender, removedDevice) =>
            {
                if (_devices.TryRemove(removedDevice.Id, out var removedDeviceInfo))
                {
                    _logger.Debug($"Removing Bluetooth device {removedDeviceInfo.Name} {removedDeviceInfo.Id}.");
                    Removed?.Invoke(this, removedDeviceInfo);
                }
            };

            _watcher.Updated += async (sender, updatedDevice) =>
            {
                if (_devices.TryGetValue(updatedDevice.Id, out var existingDevice))
                {
                    // Update merges the changed properties into the stored object, which is the
                    // one handed to Updated subscribers.
                    existingDevice.Update(updatedDevice);

                    _logger.Debug($"Updated Bluetooth device {existingDevice.Name} {existingDevice.Id}.");
                    Updated?.Invoke(this, existingDevice);
                }
                else
                {
                    // An update carries only an Id and changed properties, so the full
                    // DeviceInformation is fetched before the filter can judge an unknown device.
                    var deviceToAdd = await DeviceInformation.CreateFromIdAsync(updatedDevice.Id, null, DeviceInformationKind.AssociationEndpoint);
                    var add = await deviceFilter(deviceToAdd);
                    if (add)
                    {
                        _logger.Debug($"Detected Bluetooth device {deviceToAdd.Name} {deviceToAdd.Id}.");
                        _devices.TryAdd(deviceToAdd.Id, deviceToAdd);
                        Detected?.Invoke(this, deviceToAdd);
                    }
                }
            };
            _watcher.EnumerationCompleted += (sender, args) =>
            {
                _logger.Debug("Bluetooth enumeration completed.");
                // TrySetResult does nothing if timeout or cancellation already settled the task.
                _watchCompletion?.TrySetResult(true);
            };
            _watcher.Stopped += (sender, args) =>
            {
                _logger.Debug("Bluetooth watcher stopped.");
            };
        }

        /// <summary>
        /// A device was detected.
        /// </summary>
        public TypedEventHandler<BluetoothDeviceWatcher, DeviceInformation> Detected;

        /// <summary>
        /// A device was removed.
        /// </summary>
        public TypedEventHandler<BluetoothDeviceWatcher, DeviceInformation> Removed;

        /// <summary>
        /// A device was updated.
        /// </summary>
        public TypedEventHandler<BluetoothDeviceWatcher, DeviceInformation> Updated;

        /// <summary>
        /// Gets the discovered devices.
        /// </summary>
        public IReadOnlyList<DeviceInformation> DiscoveredDevices => _devices.Values.ToList();

        /// <summary>
        /// Gets a MAC address for device information.
        /// </summary>
        public static string GetMacAddress(DeviceInformation deviceInformation)
        {
            var macMatch = MacRegex.Match(deviceInformation.Id);
            if (!macMatch.Success) return null;
            // For an Id ending in "-aa:bb:cc:dd:ee:ff", group 1 is "aa:bb:cc:dd:ee:ff" and the
            // result is "aabbccddeeff"; an Id with no match yields null.
            return macMatch.Groups[1].Value?.Replace(":", string.Empty);
        }

        private static string GetBluetoothDevicesFilter()
        {
            return "System.Devices.DevObjectType:=5 AND System.Devices.Aep.ProtocolId:=\"{e0cbf06c-cd8b-4647-bb8a-263b43f0f974}\"";
        }

        /// <summary>
        /// Discovers Bluetooth devices until enumeration completes, the timeout elapses or the token is cancelled.
        /// </summary>
        /// <param name="token">The cancellation token.</param>
        /// <param name="timeout">The maximum duration of the discovery.</param>
        public async Task DiscoverBluetoothDevicesAsync(CancellationToken token, TimeSpan timeout)
        {
            // Without permission the method returns quietly: no scan, no events, no exception.
            var permission = await _permissionsService.RequestBluetoothPermission(token).ConfigureAwait(false);
            if (permission != BluetoothPermission.Allowed)
            {
                return;
            }

            try
            {
                // The field is set before Start so an EnumerationCompleted raised right after
                // Start finds it.
                var completion = new TaskCompletionSource<bool>();
                _watchCompletion = completion;
                Start();
                _logger.Debug("Bluetooth enumeration started.");

                // The timeout counts from here, after the permission request. If either token is
                // already cancelled, Register runs the callback at once.
                using (var timeoutTokenSource = new CancellationTokenSource(timeout))
                using (var combinedTokenSource =
                    CancellationTokenSource.CreateLinkedTokenSource(token, timeoutTokenSource.Token))
                using (combinedTokenSource.Token.Register(t => completion.TrySetCanceled((CancellationToken)t),
                    combinedTokenSource.Token))
                {
                    // Completes normally when enumeration finishes; timeout and cancellation both
                    // surface here as the same TaskCanceledException, after the finally block
                    // runs.
                    await completion.Task;
                }
            }
            finally
            {
                // Runs on every outcome and does not wait for the watcher to finish stopping,
                // which is why Start polls its status. Devices found stay readable until the next
                // Start.
                Stop();
                _watchCompletion = null;
            }
        }

        private void Start()
        {
            // The previous scan's Stop may leave the watcher Stopping for a while, still raising
            // queued events, and DeviceWatcher.Start throws in that state, so this waits until it
            // has stopped.
            while (_watcher.Status == DeviceWatcherStatus.Stopping)
            {
                // Polls every 20 ms and blocks the calling thread meanwhile.
                Thread.Sleep(20);
            }

            _devices.Clear();
            _watcher.Start();
        }

        private void Stop()
        {
            // Stop is called only when the watcher is not already aborted, stopping or stopped.
            if (_watcher.Status != DeviceWatcherStatus.Aborted &&
                _watcher.Status != DeviceWatcherStatus.Stopping &&
                _watcher.Status != DeviceWatcherStatus.Stopped)
            {
                _watcher.Stop();
            }
        }
    }
}
