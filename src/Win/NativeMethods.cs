/*
 * Declares P/Invoke entry points for desktop Windows (kernel32, WININET) and Windows CE (coredll,
 * aygshell), with the enums and sequential-layout structs they marshal. For power notifications,
 * CreateMsgQueue returns a queue handle that RequestPowerNotifications takes as hMsgQ.
 * WaitForSingleObject and ReadMsgQueue then wait on and drain that queue, and
 * StopPowerNotifications and CloseMsgQueue release it. Each DLL is resolved only at the first
 * call, so a CE entry point called on desktop Windows fails only then.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace SELVEREN.Common.Win;
#region enum
/// <summary>
/// Byte-backed so that it fills exactly one byte of BlendFunction: 0 leaves the destination
/// unchanged and 255 applies the source at full strength.
/// </summary>
internal enum SourceConstantAlpha : byte
{
    Transparent = 0,
    Opaque = 255,
}

/// <summary>
/// Windows CE CEDEVICE_POWER_STATE: D0 is full on and D4 is off.
/// </summary>
internal enum DevicePowerState
{
    /// <summary>
    /// Matches the native value for "no particular state", which sits below D0.
    /// </summary>
    Unspecified = -1,
    /// <summary>
    /// Later members take 1 through 4 implicitly, so each ordinal equals the native D-state number.
    /// </summary>
    D0 = 0,
    D1,
    D2,
    D3,
    D4,
}
#endregion

#region struct
/// <summary>
/// Windows CE MSGQUEUEOPTIONS; dwSize must hold the structure's size in bytes.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct MsgQOptions
{
    /// <summary>
    /// Set this to Marshal.SizeOf of the struct before calling CreateMsgQueue. The five fields are
    /// four uints plus a bool marshalled as a 4-byte BOOL, so the size is 5 × 4 = 20 bytes.
    /// </summary>
    public uint dwSize;
    public uint dwFlags;
    public uint dwMaxMessages;
    public uint cbMaxMessage;
    public bool bReadAccess;
}

/// <summary>
/// BLENDFUNCTION, passed to AlphaBlend by value.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct BlendFunction
{
    /// <summary>
    /// Four single-byte fields in this order give a 4-byte struct that matches the native layout
    /// AlphaBlend expects by value.
    /// </summary>
    public byte BlendOp;
    public byte BlendFlags;
    public SourceConstantAlpha SourceConstantAlpha;
    public byte AlphaFormat;
}
#endregion

internal static class NativeMethods
{
    /// <summary>
    /// Returns the native 32-bit BOOL: nonzero on success, zero on failure. The size arguments are
    /// character counts and must not exceed the StringBuilder capacity.
    /// </summary>
    [DllImport("kernel32.dll", EntryPoint = "GetVolumeInformation", SetLastError = false)]
    internal static extern int GetVolumeInformation(
        string pathName,
        StringBuilder volumeNameBuffer,
        uint volumeNameSize,
        ref uint volumeSerialNumber,
        ref uint maximumComponentLength,
        ref uint fileSystemFlags,
        StringBuilder fileSystemNameBuffer,
        uint fileSystemNameSize);

    /// <summary>
    /// lpdwFlags receives connection-type bits, and dwReserved must be 0.
    /// </summary>
    [DllImport("WININET", CharSet = CharSet.Auto, SetLastError = false)]
    internal static extern bool InternetGetConnectedState(ref InternetConnectionState lpdwFlags, int dwReserved);

    /// <summary>
    /// Resets the system idle timer so the device does not suspend. Call it again before each
    /// timeout expires.
    /// </summary>
    [DllImport("coredll.dll", EntryPoint = "SystemIdleTimerReset", SetLastError = false)]
    internal static extern void SystemIdleTimerReset();

    [DllImport("aygshell.dll", SetLastError = true)]
    internal static extern void SHIdleTimerReset();

    /// <summary>
    /// Asks that the named device be kept at or above the given power state.
    /// </summary>
    [DllImport("coredll.dll", SetLastError = true)]
    internal static extern int SetPowerRequirement(string deviceName, DevicePowerState state,
        uint dwDeviceFlags, string name, ulong reserved);

    /// <summary>
    /// Passed by ref because the native side reads dwSize and the other limits from the caller's
    /// struct.
    /// </summary>
    [DllImport("coredll.dll", SetLastError = false)]
    internal static extern IntPtr CreateMsgQueue(string name, ref MsgQOptions options);

    /// <summary>
    /// The returned handle is what StopPowerNotifications takes; flags choose which power events
    /// are queued.
    /// </summary>
    [DllImport("coredll.dll", SetLastError = false)]
    internal static extern IntPtr RequestPowerNotifications(IntPtr hMsgQ, uint flags);

    [DllImport("coredll.dll", SetLastError = false)]
    internal static extern uint StopPowerNotifications(IntPtr handle);

    /// <summary>
    /// length counts characters in pBuffer. A return of 0 means success, and the state name is then
    /// in the buffer.
    /// </summary>
    [DllImport("coredll.dll", SetLastError = false)]
    internal static extern uint GetSystemPowerState(StringBuilder pBuffer, uint length, out uint pFlags);

    [DllImport("coredll.dll", SetLastError = false)]
    internal static extern bool CloseMsgQueue(IntPtr handle);

    /// <summary>
    /// dwTimeout is in milliseconds, and -1 (INFINITE as a signed Int32) waits forever. lpNumRead
    /// receives the byte count and pdwFlags the message flags.
    /// </summary>
    [DllImport("coredll.dll", SetLastError = false)]
    internal static extern bool ReadMsgQueue(IntPtr hMsgQ, byte[] lpBuffer, uint cbBufSize, ref uint lpNumRead, Int32 dwTimeout, ref uint pdwFlags);

    /// <summary>
    /// Returns 0 when the handle is signalled and 0x102 when the wait times out.
    /// </summary>
    [DllImport("coredll.dll", SetLastError = false)]
    internal static extern uint WaitForSingleObject(IntPtr handle, Int32 wait);

    [DllImport("coredll.dll", SetLastError = false)]
    internal static extern int AlphaBlend(IntPtr hdcDest, int xDest, int yDest, int cxDest, int cyDest,
      IntPtr hdcSource, int xSrc, int ySrc, int cxSrc, int cySrc, BlendFunction blendFunction);
}
