/*
 * Declares an asynchronous Bluetooth link that connects to an address with an ISerialDataReceiver,
 * writes bytes, disconnects and raises StateChanged.
 */
using System.Threading.Tasks;
using SELVEREN.Common.IO.Ports;

namespace SELVEREN.Common.Android
{
	public interface IBluetoothDataProvider
	{
		BluetoothState State { get; }

		Task Connect(string address, ISerialDataReceiver dataReceiver);
		Task Disconnect();
		event System.EventHandler<BluetoothStateChangeEventArgs> StateChanged;
		Task Write(byte[] data);
	}
}
