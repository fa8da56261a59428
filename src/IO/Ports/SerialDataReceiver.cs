/*
 * Declares a sink for received byte spans and a flags enum of port changes.
 */
using System;

namespace SELVEREN.Common.IO.Ports
{
	public interface ISerialDataReceiver
	{
		void ReceiveData(Span<byte> data);
	}

	[Flags]
	public enum SerialPortChangedEventType
	{
		PortOpenChanged = 1,
	}
}
