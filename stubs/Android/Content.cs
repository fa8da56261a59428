// Stand-in for Android.Content (Xamarin / Mono.Android): Context, Intent, IntentFilter,
// BroadcastReceiver, IServiceConnection.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Bluetooth;
using Android.OS;

namespace Android.Content
{
    public class Context
    {
        private readonly List<(BroadcastReceiver Receiver, IntentFilter Filter)> _receivers = new();
        private readonly List<IServiceConnection> _connections = new();
        private readonly BluetoothManager _bluetoothManager;

        public Context() => _bluetoothManager = new BluetoothManager(this);

        public void RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (_receivers) _receivers.Add((receiver, filter));
        }

        public void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (_receivers) _receivers.RemoveAll(r => r.Receiver == receiver);
        }

        /// <summary>Hands the intent to each receiver registered with a filter naming its action.</summary>
        public void SendBroadcast(Intent intent)
        {
            List<BroadcastReceiver> receivers;
            lock (_receivers) receivers = _receivers.Where(r => r.Filter.Actions.Contains(intent.Action)).Select(r => r.Receiver).ToList();
            // Android delivers broadcasts asynchronously on the main thread; this stub calls each
            // matching receiver synchronously on the sender's thread.
            foreach (var receiver in receivers)
            {
                receiver.OnReceive(this, intent);
            }
        }

        public object GetSystemService(string name) => name == "bluetooth" ? _bluetoothManager : null;

        /// <summary>Creates the service the intent names and connects it to the connection.</summary>
        public void BindService(Intent service, IServiceConnection connection)
        {
            // Android binds asynchronously and later passes a ComponentName with the binder; this
            // stub creates the service and connects synchronously.
            var instance = (Service)Activator.CreateInstance(service.Component);
            lock (_connections) _connections.Add(connection);
            connection.OnServiceConnected(instance.OnBind(service));
        }

        public void UnbindService(IServiceConnection connection)
        {
            lock (_connections)
            {
                if (!_connections.Remove(connection))
                {
                    throw new ArgumentException("Service not registered");
                }
            }
        }
    }

    public class Intent
    {
        private readonly Dictionary<string, object> _extras = new();

        public Intent(string action) => Action = action;

        public Intent(Context packageContext, Type type) => Component = type;

        public string Action { get; set; }

        internal Type Component { get; }

        public Intent PutExtra(string name, object value)
        {
            _extras[name] = value;
            return this;
        }

        public object GetParcelableExtra(string name) => _extras.TryGetValue(name, out var value) ? value : null;
    }

    public class IntentFilter
    {
        internal readonly List<string> Actions = new();

        public IntentFilter(string action) => Actions.Add(action);

        public void AddAction(string action) => Actions.Add(action);
    }

    public abstract class BroadcastReceiver
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public interface IServiceConnection
    {
        void OnServiceConnected(Binder service);
    }
}
