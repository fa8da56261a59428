/*
 * Lists the connection states a Bluetooth data provider reports.
 */
namespace SELVEREN.Common.Android
{
	public enum BluetoothState
	{
		None,
		Failed,
		Connecting,
		Connected
	}
}
