/*
 * Win32 serial-port interop types: error bits reported by ClearCommError, timeout and
 * device-control structs, event-mask bits, and EscapeCommFunction commands.
 */
using System;
using Windows.Win32.Foundation;

namespace Windows.Win32.Devices.Communication
{
    /// <summary>
    /// Each member is a distinct bit, so several errors can be OR'ed into one reported value.
    /// </summary>
    [Flags]
    internal enum CLEAR_COMM_ERROR_FLAGS : uint
    {
        CE_BREAK = 0x0010u,
        CE_FRAME = 0x0008u,
        CE_OVERRUN = 0x0002u,
        CE_RXOVER = 0x0001u,
        CE_RXPARITY = 0x0004u,
    }

    /// <summary>
    /// All values are in milliseconds. The total read timeout is multiplier × bytes requested +
    /// constant, so 10 × 100 + 50 gives 1050 ms.
    /// </summary>
    internal struct COMMTIMEOUTS
    {
        internal uint ReadIntervalTimeout;
        internal uint ReadTotalTimeoutMultiplier;
        internal uint ReadTotalTimeoutConstant;
        internal uint WriteTotalTimeoutMultiplier;
        internal uint WriteTotalTimeoutConstant;
    }

    [Flags]
    internal enum COMM_EVENT_MASK : uint
    {
        EV_BREAK = 0x0040u,
        EV_CTS = 0x0008u,
        EV_DSR = 0x0010u,
        EV_ERR = 0x0080u,
        EV_EVENT1 = 0x0800u,
        EV_EVENT2 = 0x1000u,
        EV_PERR = 0x0200u,
        EV_RING = 0x0100u,
        EV_RLSD = 0x0020u,
        EV_RX80FULL = 0x0400u,
        EV_RXCHAR = 0x0001u,
        EV_RXFLAG = 0x0002u,
        EV_TXEMPTY = 0x0004u,
    }

    internal struct DCB
    {
        /// <summary>
        /// Must hold the struct's size before the DCB is passed to native calls.
        /// </summary>
        internal uint DCBlength;
        internal uint BaudRate;
        /// <summary>
        /// Packs the native one-bit flags, such as binary mode and parity checking, into one uint,
        /// so set them with masks.
        /// </summary>
        internal uint _bitfield;
        internal ushort wReserved;
        internal ushort XonLim;
        internal ushort XoffLim;
        internal byte ByteSize;
        internal byte Parity;
        internal byte StopBits;
        internal CHAR XonChar;
        internal CHAR XoffChar;
        internal CHAR ErrorChar;
        internal CHAR EofChar;
        internal CHAR EvtChar;
        internal ushort wReserved1;
    }

    /// <summary>
    /// Each value is a separate command rather than a bit, so pass one per call.
    /// </summary>
    internal enum ESCAPE_COMM_FUNCTION : uint
    {
        CLRBREAK = 9,
        CLRDTR = 6,
        CLRRTS = 4,
        SETBREAK = 8,
        SETDTR = 5,
        SETRTS = 3,
        SETXOFF = 1,
        SETXON = 2,
    }
}
