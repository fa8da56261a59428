/*
 * Carries the port that changed, the kind of change and whether it was unexpected; all three
 * properties stay settable after construction.
 */
using System;

namespace SELVEREN.Common.IO.Ports
{
  public class SerialPortChangedEventArgs : EventArgs
  {
    public SerialPortChangedEventArgs(ISerialPort port, SerialPortChangedEventType type, bool isUnexpected)
    {
      Port = port;
      EventType = type;
      IsUnexpected = isUnexpected;
    }

    public ISerialPort Port { get; set; }

    public bool IsUnexpected { get; set; }

    public SerialPortChangedEventType EventType { get; set; }
  }
}
