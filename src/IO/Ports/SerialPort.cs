using System;
using System.IO;

namespace SELVEREN.Common.IO.Ports
{
    public interface ISerialPortProvider
    {
        ISerialPort GetPort(bool useTraditionalEvents = false);
    }

    /// <summary>
    /// Ports are disposable, so whoever obtains one from GetPort must dispose it.
    /// </summary>
    public interface ISerialPort : IDisposable
    {
        Stream BaseStream { get; }

        string PortName { get; set; }
        int BaudRate { get; set; }

        bool IsOpen { get; }
        bool CDHolding { get; }
        bool BreakState { get; }

        event EventHandler<SerialPortErrorReceivedEventArgs> ErrorReceived;
        event EventHandler<SerialPortPinChangedEventArgs> PinChanged;

        void Disable();
        void Enable(Action<byte[]> callback);

        void WriteLine(string data);
        void Write(byte[] data);
        void Write(string text);
    }

    /// <summary>
    /// Each value except ReadFail is a distinct bit. ReadFail is zero, so it is also the unset
    /// value.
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
    /// Each value is a distinct bit. Declaration order does not follow numeric order.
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
