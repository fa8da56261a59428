/*
 * Serial port contract: a provider hands out ports, and each port exposes its name, baud rate and
 * line state, raises error and pin-change events, and is enabled with a data receiver, disabled
 * and written to through Tasks. The event argument classes are immutable, with values set only by
 * their constructors.
 */
using System;
using System.Threading.Tasks;

namespace SELVEREN.Common.IO.Ports
{
    public interface ISerialPortProvider
    {
        ISerialPort GetPort(bool useTraditionalEvents = false);
    }

    public interface ISerialPort : IDisposable
    {
        string PortName { get; set; }
        int BaudRate { get; set; }

        bool IsOpen { get; }
        bool CDHolding { get; }
        bool BreakState { get; }

        event EventHandler<SerialPortErrorReceivedEventArgs> ErrorReceived;
        event EventHandler<SerialPortPinChangedEventArgs> PinChanged;

        Task Disable();
        Task Enable(ISerialDataReceiver dataReceiver);

        Task Write(byte[] data);
        Task Write(string text);
    }

    public class SerialPortErrorReceivedEventArgs : EventArgs
    {
        public SerialPortErrorReceivedEventArgs(SerialError eventType)
        {
            EventType = eventType;
        }

        public SerialError EventType { get; }
    }

    public class SerialPortPinChangedEventArgs : EventArgs
    {
        public SerialPortPinChangedEventArgs(SerialPinChange eventType, bool cdHolding, bool ctsHolding, bool dsrHolding)
        {
            EventType = eventType;
            CDHolding = cdHolding;
            CtsHolding = ctsHolding;
            DsrHolding = dsrHolding;
        }

        public SerialPinChange EventType { get; }
        public bool CDHolding { get; }
        public bool CtsHolding { get; }
        public bool DsrHolding { get; }
    }

    /// <summary>
    /// Every value except ReadFail is a single bit, but ReadFail is zero, so test it with equality;
    /// a bitwise test against zero always fails.
    /// </summary>
    public enum SerialError
    {
        TXFull = 256, // 0x00000100,
        RXOver = 1, // 0x00000001,
        Overrun = 2, // 0x00000002,
        RXParity = 4, // 0x00000004,
        Frame = 8, // 0x00000008,
        ReadFail = 0
    }

    /// <summary>
    /// Each value is a distinct single bit; Break, 64, is declared after Ring, 256.
    /// </summary>
    public enum SerialPinChange
    {
        CtsChanged = 8, // 0x00000008,
        DsrChanged = 16, // 0x00000010,
        CDChanged = 32, // 0x00000020,
        Ring = 256, // 0x00000100,
        Break = 64, // 0x00000040
    }
}
