using Windows.Win32.Foundation;

namespace Windows.Win32.System.IO
{
    /// <summary>
    /// Field order and sizes mirror the native layout. Offset and OffsetHigh share their eight
    /// bytes with the native Pointer member, which nothing here uses. hEvent is signalled when the
    /// operation finishes.
    /// </summary>
    internal struct OVERLAPPED
    {
        internal nuint Internal;
        internal nuint InternalHigh;
        internal uint Offset;
        internal uint OffsetHigh;
        internal HANDLE hEvent;
    }
}
