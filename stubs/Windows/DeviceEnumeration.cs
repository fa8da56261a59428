// Stand-in for the Windows Runtime device enumeration, Windows.Devices.Enumeration (Windows only),
// as SELVEREN.Common.Windows.Bluetooth.BluetoothDeviceWatcher calls it. The host's present devices
// are a set the caller places, renames and removes through PresentDevices. Start raises Added for
// each present device, then EnumerationCompleted, off the caller's thread; while started, a device
// placed raises Added, a rename Updated and a removal Removed; Stop raises Stopped.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Windows.Devices.Enumeration
{
    public enum DeviceInformationKind
    {
        AssociationEndpoint
    }

    public enum DeviceWatcherStatus
    {
        Created,
        Started,
        Stopping,
        Stopped,
        Aborted
    }

    public sealed class DeviceInformation
    {
        public DeviceInformation(string id, string name)
        {
            Id = id;
            Name = name;
        }

        public string Id { get; }

        public string Name { get; private set; }

        public void Update(DeviceInformationUpdate update) => Name = update.Name;

        // The stand-in watches every present device, whatever the filter and kind.
        public static DeviceWatcher CreateWatcher(string aqsFilter, IEnumerable<string> additionalProperties, DeviceInformationKind kind) =>
            new DeviceWatcher();

        public static Task<DeviceInformation> CreateFromIdAsync(string deviceId, IEnumerable<string> additionalProperties, DeviceInformationKind kind) =>
            Task.FromResult(PresentDevices.Read(deviceId));
    }

    public sealed class DeviceInformationUpdate
    {
        internal DeviceInformationUpdate(string id, string name)
        {
            Id = id;
            Name = name;
        }

        public string Id { get; }

        internal string Name { get; }
    }

    public sealed class DeviceWatcher
    {
        public event TypedEventHandler<DeviceWatcher, DeviceInformation> Added;
        public event TypedEventHandler<DeviceWatcher, DeviceInformationUpdate> Updated;
        public event TypedEventHandler<DeviceWatcher, DeviceInformationUpdate> Removed;
        public event TypedEventHandler<DeviceWatcher, object> EnumerationCompleted;
        public event TypedEventHandler<DeviceWatcher, object> Stopped;

        public DeviceWatcherStatus Status { get; private set; }

        public void Start()
        {
            Status = DeviceWatcherStatus.Started;
            var present = PresentDevices.Watch(this);
            Task.Run(() =>
            {
                foreach (var device in present)
                {
                    if (Status != DeviceWatcherStatus.Started) return;
                    Added?.Invoke(this, device);
                }

                if (Status == DeviceWatcherStatus.Started) EnumerationCompleted?.Invoke(this, null);
            });
        }

        public void Stop()
        {
            PresentDevices.Unwatch(this);
            Status = DeviceWatcherStatus.Stopped;
            Stopped?.Invoke(this, null);
        }

        internal void RaiseAdded(DeviceInformation device) => Added?.Invoke(this, device);

        internal void RaiseUpdated(DeviceInformationUpdate update) => Updated?.Invoke(this, update);

        internal void RaiseRemoved(DeviceInformationUpdate update) => Removed?.Invoke(this, update);
    }

    /// <summary>
    /// The devices the host has present, by id and name. Started watchers hear of each change,
    /// on the caller's thread.
    /// </summary>
    public static class PresentDevices
    {
        private static readonly Dictionary<string, string> Names = new Dictionary<string, string>();
        private static readonly List<DeviceWatcher> Watchers = new List<DeviceWatcher>();

        public static void Place(string id, string name)
        {
            foreach (var watcher in Set(id, name)) watcher.RaiseAdded(new DeviceInformation(id, name));
        }

        public static void Rename(string id, string name)
        {
            foreach (var watcher in Set(id, name)) watcher.RaiseUpdated(new DeviceInformationUpdate(id, name));
        }

        public static void Remove(string id)
        {
            foreach (var watcher in Set(id, null)) watcher.RaiseRemoved(new DeviceInformationUpdate(id, null));
        }

        internal static List<DeviceInformation> Watch(DeviceWatcher watcher)
        {
            lock (Names)
            {
                Watchers.Add(watcher);
                return Names.Select(device => new DeviceInformation(device.Key, device.Value)).ToList();
            }
        }

        internal static void Unwatch(DeviceWatcher watcher)
        {
            lock (Names) Watchers.Remove(watcher);
        }

        internal static DeviceInformation Read(string id)
        {
            lock (Names) return new DeviceInformation(id, Names[id]);
        }

        // Sets the device's name, or removes it for a null name, and gives the started watchers.
        // They are told outside the lock, so a handler may read or change the devices.
        private static DeviceWatcher[] Set(string id, string name)
        {
            lock (Names)
            {
                if (name == null) Names.Remove(id);
                else Names[id] = name;
                return Watchers.ToArray();
            }
        }
    }
}
