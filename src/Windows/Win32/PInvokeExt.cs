/*
 * Declares Kernel32 imports for file I/O, events, waits and serial-port control, and adds
 * overloads that accept SafeHandles, in/out/ref structs, strings and spans in place of raw
 * pointers and HANDLEs. Each SafeHandle overload takes a reference on the handle, reads its raw
 * value, calls the matching import, and releases the reference in finally, so the handle cannot be
 * closed during the native call. A null SafeHandle becomes a zero HANDLE. Struct arguments are
 * pinned with fixed so the address given to Windows is the caller's variable and stays put for the
 * call. CreateFile and CreateEvent wrap the returned raw handle in an owning SafeFileHandle. The
 * Foundation structs are blittable typed wrappers for handles, bytes and wide-string pointers, and
 * COMSTAT mirrors the port status record with its flag bits exposed as properties.
 */
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System;
using System.Diagnostics;
using Windows.Win32.Foundation;
using Windows.Win32.Devices.Communication;
using Windows.Win32.System.IO;
using Windows.Win32.Security;
using Windows.Win32.Storage.FileSystem;
using Windows.Win32;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace Windows.Win32
{
    internal static partial class PInvoke
    {
        /// <summary>
        /// SetLastError makes the runtime save the Win32 error code right after the call, so
        /// Marshal.GetLastWin32Error reports this call's failure; every import here sets it, and
        /// System32 restricts where Kernel32 is loaded from.
        /// </summary>
        [DllImport("Kernel32", EntryPoint = "CloseHandle", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        internal static extern BOOL CloseHandle(HANDLE hObject);

        /// <summary>
        /// ExactSpelling with the W entry point binds the UTF-16 version directly; the file name
        /// must be a null-terminated string behind the PCWSTR.
        /// </summary>
        [DllImport("Kernel32", EntryPoint = "CreateFileW", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        internal static extern unsafe HANDLE CreateFile(
            PCWSTR lpFileName, 
            FILE_ACCESS_FLAGS dwDesiredAccess, 
            FILE_SHARE_MODE dwShareMode, 
            [Optional] SECURITY_ATTRIBUTES* lpSecurityAttributes, 
            FILE_CREATION_DISPOSITION dwCreationDisposition, 
            FILE_FLAGS_AND_ATTRIBUTES dwFlagsAndAttributes, 
            HANDLE hTemplateFile
        );

        /// <summary>
        /// With an OVERLAPPED on a handle opened for overlapped I/O, the call can return before the
        /// transfer ends, and the byte count then comes from GetOverlappedResult instead of
        /// lpNumberOfBytesRead.
        /// </summary>
        [DllImport("Kernel32", EntryPoint = "ReadFile", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        internal static extern unsafe BOOL ReadFile(
            HANDLE hFile, 
            [Optional] void* lpBuffer, 
            uint nNumberOfBytesToRead, 
            [Optional] uint* lpNumberOfBytesRead, 
            [Optional] OVERLAPPED* lpOverlapped
        );

        /// <summary>
        /// Mirrors ReadFile with the buffer as the data source, and the same overlapped rules
        /// apply.
        /// </summary>
        [DllImport("Kernel32", EntryPoint = "WriteFile", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        internal static extern unsafe BOOL WriteFile(
            HANDLE hFile, 
            [Optional] void* lpBuffer, 
            uint nNumberOfBytesToWrite, 
            [Optional] uint* lpNumberOfBytesWritten, 
            [Optional] OVERLAPPED* lpOverlapped
        );

        /// <summary>
        /// Reports whether the operation started with this OVERLAPPED on hFile succeeded and how
        /// many bytes it moved.
        /// </summary>
        [DllImport("Kernel32", EntryPoint = "GetOverlappedResult", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        internal static extern unsafe BOOL GetOverlappedResult(
            HANDLE hFile, 
            OVERLAPPED *lpOverlapped,
            uint* lpNumberOfBytesTransferred, 
            BOOL bWait
        );

        /// <summary>
        /// A null OVERLAPPED cancels every pending I/O this process issued on the handle; a
        /// non-null one cancels only the operation started with that structure.
        /// </summary>
        [DllImport("Kernel32", EntryPoint = "CancelIoEx", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        internal static extern unsafe BOOL CancelIoEx(
            HANDLE hFile,
            [Optional] OVERLAPPED* lpOverlapped
        );

        /// <summary>
        /// bManualReset true keeps the event signalled until ResetEvent is called, while false lets
        /// one released wait reset it; the raw HANDLE result must be closed with CloseHandle unless
        /// it is wrapped, as the overload below does.
        /// </summary>
        [DllImport("Kernel32", EntryPoint = "CreateEventW", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        internal static extern unsafe HANDLE CreateEvent(
            [Optional] SECURITY_ATTRIBUTES* lpEventAttributes, 
            BOOL bManualReset, 
            BOOL bInitialState, 
            PCWSTR lpName
        );

        /// <summary>
        /// Puts the event back in the non-signalled state.
        /// </summary>
        [DllImport("Kernel32", EntryPoint = "ResetEvent", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        internal static extern BOOL ResetEvent(
            HANDLE hEvent
        );

        /// <summary>
        /// Signals the event, releasing threads that wait on it.
        /// </summary>
        [DllImport("Kernel32", EntryPoint = "SetEvent", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        internal static extern BOOL SetEvent(
            HANDLE hEvent
        );

        /// <summary>
        /// When bWaitAll is false, returns WAIT_OBJECT_0 (zero) plus the index of the signalled
        /// handle. It returns WAIT_TIMEOUT once dwMilliseconds passes, and WAIT_IO_COMPLETION when
        /// bAlertable lets a queued completion routine run.
        /// </summary>
        [DllImport("Kernel32", EntryPoint = "WaitForMultipleObjectsEx", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        internal static extern unsafe uint WaitForMultipleObjectsEx(
            uint nCount,
            HANDLE* lpHandles,
            BOOL bWaitAll,
            uint dwMilliseconds,
            BOOL bAlertable
        );

        /// <summary>
        /// Fills a DCB with the port's current baud rate, framing and flow-control settings.
        /// </summary>
        [DllImport("Kernel32", EntryPoint = "GetCommState", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        internal static extern unsafe BOOL GetCommState(
            HANDLE hFile,
            DCB* lpDCB
        );

        /// <summary>
        /// Reading the DCB with GetCommState first and writing back a modified copy keeps fields
        /// the caller does not set at their current values.
        /// </summary>
        [DllImport("Kernel32", EntryPoint = "SetCommState", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        internal static extern unsafe BOOL SetCommState(
            HANDLE hFile,
            DCB* lpDCB
        );

        /// <summary>
        /// Reads the read and write timeouts now in force on the port.
        /// </summary>
        [DllImport("Kernel32", EntryPoint = "GetCommTimeouts", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        internal static extern unsafe BOOL GetCommTimeouts(
            HANDLE hFile,
            COMMTIMEOUTS* lpCommTimeouts
        );

        /// <summary>
        /// The timeouts decide how long ReadFile and WriteFile on the port wait before returning
        /// with what they have.
        /// </summary>
        [DllImport("Kernel32", EntryPoint = "SetCommTimeouts", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        internal static extern unsafe BOOL SetCommTimeouts(
            HANDLE hFile,
            COMMTIMEOUTS* lpCommTimeouts
        );

        /// <summary>
        /// Selects which line events WaitCommEvent reports; a zero mask turns event monitoring off,
        /// and changing the mask while a WaitCommEvent is pending makes that wait complete.
        /// </summary>
        [DllImport("Kernel32", EntryPoint = "SetCommMask", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        internal static extern BOOL SetCommMask(
            HANDLE hFile,
            COMM_EVENT_MASK dwEvtMask
        );

        /// <summary>
        /// Reads back the event mask last set with SetCommMask.
        /// </summary>
        [DllImport("Kernel32", EntryPoint = "GetCommMask", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        internal static extern unsafe BOOL GetCommMask(
            HANDLE hFile,
            COMM_EVENT_MASK* lpEvtMask
        );

        /// <summary>
        /// Performs one line action chosen by dwFunc, such as setting or clearing DTR or RTS or
        /// starting or ending a break.
        /// </summary>
        [DllImport("Kernel32", EntryPoint = "EscapeCommFunction", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        internal static extern BOOL EscapeCommFunction(
            HANDLE hFile,
            ESCAPE_COMM_FUNCTION dwFunc
        );

        /// <summary>
        /// Reports in lpEvtMask which of the events chosen by SetCommMask occurred; with an
        /// OVERLAPPED, the result can arrive later through GetOverlappedResult.
        /// </summary>
        [DllImport("Kernel32", EntryPoint = "WaitCommEvent", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        internal static extern unsafe BOOL WaitCommEvent(
            HANDLE hFile,
            COMM_EVENT_MASK* lpEvtMask,
            [Optional] OVERLAPPED* lpOverlapped
        );

        /// <summary>
        /// Reads and clears the port's pending error flags and optionally fills a COMSTAT; either
        /// pointer may be null to skip that output.
        /// </summary>
        [DllImport("Kernel32", EntryPoint = "ClearCommError", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        internal static extern unsafe BOOL ClearCommError(
            HANDLE hFile,
            [Optional] CLEAR_COMM_ERROR_FLAGS* lpErrors,
            [Optional] COMSTAT* lpStat
        );
    }
}

namespace Windows.Win32
{
    internal static partial class PInvoke
    {
        /// <summary>
        /// Lets callers pass a SafeHandle. The raw value is borrowed only for the native call, with
        /// the reference count held so that a dispose on another thread cannot close the handle
        /// mid-read. The buffer and count pointers pass through untouched, so keeping them valid is
        /// the caller's job.
        /// </summary>
        internal static unsafe BOOL ReadFile(
            global::System.Runtime.InteropServices.SafeHandle hFile, 
            void* lpBuffer, 
            uint nNumberOfBytesToRead, 
            uint* lpNumberOfBytesRead, 
            OVERLAPPED* lpOverlapped)
        {
            // DangerousAddRef sets this only once the count is actually raised, so finally
            // releases only a matching add, even when AddRef throws because the handle is already
            // closed.
            var hFileAddRef = false;
            try
            {
                Windows.Win32.Foundation.HANDLE hFileLocal = default;

                // A null SafeHandle is not rejected here; it goes on as a zero HANDLE, which the
                // native call rejects.
                if (hFile is not null)
                {
                    hFile.DangerousAddRef(ref hFileAddRef);
                    hFileLocal = (Windows.Win32.Foundation.HANDLE)hFile.DangerousGetHandle();
                }
                else
                {
                    hFileLocal = default;
                }
                // Binds to the extern because the first argument is now a HANDLE, not a
                // SafeHandle, so this is not a recursive call.
                return ReadFile(hFileLocal, lpBuffer, nNumberOfBytesToRead, lpNumberOfBytesRead, lpOverlapped);
            }
            finally
            {
                // Drops the reference taken above, letting a dispose that arrived during the call
                // close the handle now.
                if (hFileAddRef)
                {
                    hFile.DangerousRelease();
                }
            }
        }

        /// <summary>
        /// Uses the same borrowing pattern as the ReadFile overload, with the buffer as the source
        /// of the bytes written.
        /// </summary>
        internal static unsafe BOOL WriteFile(
            global::System.Runtime.InteropServices.SafeHandle hFile, 
            void* lpBuffer, 
            uint nNumberOfBytesToWrite, 
            uint* lpNumberOfBytesWritten, 
            OVERLAPPED* lpOverlapped)
        {
            var hFileAddRef = false;
            try
            {
                Windows.Win32.Foundation.HANDLE hFileLocal = default;

                if (hFile is not null)
                {
                    hFile.DangerousAddRef(ref hFileAddRef);
                    hFileLocal = (Windows.Win32.Foundation.HANDLE)hFile.DangerousGetHandle();
                }
                else
                {
                    hFileLocal = default;
                }
                return WriteFile(hFileLocal, lpBuffer, nNumberOfBytesToWrite, lpNumberOfBytesWritten, lpOverlapped);
            }
            finally
            {
                if (hFileAddRef)
                {
                    hFile.DangerousRelease();
                }
            }
        }

        /// <summary>
        /// Takes the OVERLAPPED by in reference and pins it, so when the caller passes a variable,
        /// the address Windows sees is that variable: the one the pending operation was started
        /// with, not a copy. The byte count is written straight into the caller's out variable.
        /// </summary>
        internal static unsafe BOOL GetOverlappedResult(
            global::System.Runtime.InteropServices.SafeHandle hFile, 
            in OVERLAPPED lpOverlapped, 
            out uint lpNumberOfBytesTransferred, 
            BOOL bWait)
        {
            var hFileAddRef = false;
            try
            {
                // fixed on a ref, in or out parameter pins the variable it refers to, which may
                // live on the heap, so its address stays valid for the whole native call.
                fixed (uint* lpNumberOfBytesTransferredLocal = &lpNumberOfBytesTransferred)
                fixed (OVERLAPPED* lpOverlappedLocal = &lpOverlapped)
                {
                    Windows.Win32.Foundation.HANDLE hFileLocal = default;

                    if (hFile is not null)
                    {
                        hFile.DangerousAddRef(ref hFileAddRef);
                        hFileLocal = (Windows.Win32.Foundation.HANDLE)hFile.DangerousGetHandle();
                    }
                    else
                    {
                        hFileLocal = default;
                    }
                    // bWait true blocks until the operation completes; false returns at once and
                    // fails with ERROR_IO_INCOMPLETE while the operation is still pending.
                    return GetOverlappedResult(hFileLocal, lpOverlappedLocal, lpNumberOfBytesTransferredLocal, bWait);
                }
            }
            finally
            {
                if (hFileAddRef)
                {
                    hFile.DangerousRelease();
                }
            }
        }

        /// <summary>
        /// Resets the event so that later waits on a manual-reset event block again, borrowing the
        /// SafeHandle as in ReadFile.
        /// </summary>
        internal static BOOL ResetEvent(global::System.Runtime.InteropServices.SafeHandle hEvent)
        {
            var hEventAddRef = false;
            try
            {
                Windows.Win32.Foundation.HANDLE hEventLocal = default;

                if (hEvent is not null)
                {
                    hEvent.DangerousAddRef(ref hEventAddRef);
                    hEventLocal = (Windows.Win32.Foundation.HANDLE)hEvent.DangerousGetHandle();
                }
                else
                {
                    hEventLocal = default;
                }
                return ResetEvent(hEventLocal);
            }
            finally
            {
                if (hEventAddRef)
                {
                    hEvent.DangerousRelease();
                }
            }
        }

        /// <summary>
        /// Signals the event through a borrowed handle; a manual-reset event stays signalled until
        /// ResetEvent is called.
        /// </summary>
        internal static BOOL SetEvent(global::System.Runtime.InteropServices.SafeHandle hEvent)
        {
            var hEventAddRef = false;
            try
            {
                Windows.Win32.Foundation.HANDLE hEventLocal = default;

                if (hEvent is not null)
                {
                    hEvent.DangerousAddRef(ref hEventAddRef);
                    hEventLocal = (Windows.Win32.Foundation.HANDLE)hEvent.DangerousGetHandle();
                }
                else
                {
                    hEventLocal = default;
                }
                return SetEvent(hEventLocal);
            }
            finally
            {
                if (hEventAddRef)
                {
                    hEvent.DangerousRelease();
                }
            }
        }

        /// <summary>
        /// Takes raw HANDLEs rather than SafeHandles, so nothing here keeps the handles open during
        /// the wait; the caller keeps their owners alive. The span length becomes nCount: with
        /// three handles nCount is 3, and a result of 2 means the third was signalled.
        /// </summary>
        internal static unsafe uint WaitForMultipleObjectsEx(
            global::System.ReadOnlySpan<HANDLE> lpHandles, 
            BOOL bWaitAll, 
            uint dwMilliseconds, 
            BOOL bAlertable)
        {
            // GetPinnableReference on an empty span returns a null reference, so an empty span
            // passes a null pointer with a count of zero.
            fixed (HANDLE* lpHandlesLocal = &lpHandles.GetPinnableReference())
            {
                return WaitForMultipleObjectsEx((uint)lpHandles.Length, lpHandlesLocal, bWaitAll, dwMilliseconds, bAlertable);
            }
        }

        /// <summary>
        /// Windows fills the caller's DCB in place; check the returned BOOL before trusting its
        /// fields.
        /// </summary>
        internal static unsafe BOOL GetCommState(
            global::System.Runtime.InteropServices.SafeHandle hFile, 
            out DCB lpDCB)
        {
            var hFileAddRef = false;
            try
            {
                // Taking the address of an out parameter yields the caller's own variable, so no
                // copy-back step is needed after the call.
                fixed (DCB* lpDCBLocal = &lpDCB)
                {
                    Windows.Win32.Foundation.HANDLE hFileLocal = default;

                    if (hFile is not null)
                    {
                        hFile.DangerousAddRef(ref hFileAddRef);
                        hFileLocal = (Windows.Win32.Foundation.HANDLE)hFile.DangerousGetHandle();
                    }
                    else
                    {
                        hFileLocal = default;
                    }
                    return GetCommState(hFileLocal, lpDCBLocal);
                }
            }
            finally
            {
                if (hFileAddRef)
                {
                    hFile.DangerousRelease();
                }
            }
        }

        /// <summary>
        /// The DCB is passed by in reference and pinned, so the struct is not copied for the call.
        /// </summary>
        internal static unsafe BOOL SetCommState(
            global::System.Runtime.InteropServices.SafeHandle hFile, 
            in DCB lpDCB)
        {
            var hFileAddRef = false;
            try
            {
                fixed (DCB* lpDCBLocal = &lpDCB)
                {
                    Windows.Win32.Foundation.HANDLE hFileLocal = default;

                    if (hFile is not null)
                    {
                        hFile.DangerousAddRef(ref hFileAddRef);
                        hFileLocal = (Windows.Win32.Foundation.HANDLE)hFile.DangerousGetHandle();
                    }
                    else
                    {
                        hFileLocal = default;
                    }
                    return SetCommState(hFileLocal, lpDCBLocal);
                }
            }
            finally
            {
                if (hFileAddRef)
                {
                    hFile.DangerousRelease();
                }
            }
        }

        /// <summary>
        /// Fills the caller's COMMTIMEOUTS in place through the pinned out variable, borrowing the
        /// handle as ReadFile does.
        /// </summary>
        internal static unsafe BOOL GetCommTimeouts(
            global::System.Runtime.InteropServices.SafeHandle hFile, 
            out COMMTIMEOUTS lpCommTimeouts)
        {
            var hFileAddRef = false;
            try
            {
                fixed (COMMTIMEOUTS* lpCommTimeoutsLocal = &lpCommTimeouts)
                {
                    Windows.Win32.Foundation.HANDLE hFileLocal = default;

                    if (hFile is not null)
                    {
                        hFile.DangerousAddRef(ref hFileAddRef);
                        hFileLocal = (Windows.Win32.Foundation.HANDLE)hFile.DangerousGetHandle();
                    }
                    else
                    {
                        hFileLocal = default;
                    }
                    return GetCommTimeouts(hFileLocal, lpCommTimeoutsLocal);
                }
            }
            finally
            {
                if (hFileAddRef)
                {
                    hFile.DangerousRelease();
                }
            }
        }

        /// <summary>
        /// For example, a ReadIntervalTimeout of uint.MaxValue with both read total fields at zero
        /// makes ReadFile return at once with whatever bytes are already queued.
        /// </summary>
        internal static unsafe BOOL SetCommTimeouts(
            global::System.Runtime.InteropServices.SafeHandle hFile, 
            in COMMTIMEOUTS lpCommTimeouts)
        {
            var hFileAddRef = false;
            try
            {
                fixed (COMMTIMEOUTS* lpCommTimeoutsLocal = &lpCommTimeouts)
                {
                    Windows.Win32.Foundation.HANDLE hFileLocal = default;

                    if (hFile is not null)
                    {
                        hFile.DangerousAddRef(ref hFileAddRef);
                        hFileLocal = (Windows.Win32.Foundation.HANDLE)hFile.DangerousGetHandle();
                    }
                    else
                    {
                        hFileLocal = default;
                    }
                    return SetCommTimeouts(hFileLocal, lpCommTimeoutsLocal);
                }
            }
            finally
            {
                if (hFileAddRef)
                {
                    hFile.DangerousRelease();
                }
            }
        }

        /// <summary>
        /// The mask is passed by value, so only the handle needs borrowing.
        /// </summary>
        internal static BOOL SetCommMask(
            global::System.Runtime.InteropServices.SafeHandle hFile, 
            COMM_EVENT_MASK dwEvtMask)
        {
            var hFileAddRef = false;
            try
            {
                Windows.Win32.Foundation.HANDLE hFileLocal = default;

                if (hFile is not null)
                {
                    hFile.DangerousAddRef(ref hFileAddRef);
                    hFileLocal = (Windows.Win32.Foundation.HANDLE)hFile.DangerousGetHandle();
                }
                else
                {
                    hFileLocal = default;
                }
                return SetCommMask(hFileLocal, dwEvtMask);
            }
            finally
            {
                if (hFileAddRef)
                {
                    hFile.DangerousRelease();
                }
            }
        }

        /// <summary>
        /// The mask is written straight into the caller's out variable while it is pinned.
        /// </summary>
        internal static unsafe BOOL GetCommMask(
            global::System.Runtime.InteropServices.SafeHandle hFile, 
            out COMM_EVENT_MASK lpEvtMask)
        {
            var hFileAddRef = false;
            try
            {
                fixed (COMM_EVENT_MASK* lpEvtMaskLocal = &lpEvtMask)
                {
                    Windows.Win32.Foundation.HANDLE hFileLocal = default;

                    if (hFile is not null)
                    {
                        hFile.DangerousAddRef(ref hFileAddRef);
                        hFileLocal = (Windows.Win32.Foundation.HANDLE)hFile.DangerousGetHandle();
                    }
                    else
                    {
                        hFileLocal = default;
                    }
                    return GetCommMask(hFileLocal, lpEvtMaskLocal);
                }
            }
            finally
            {
                if (hFileAddRef)
                {
                    hFile.DangerousRelease();
                }
            }
        }

        /// <summary>
        /// dwFunc carries a single action, so raising both DTR and RTS takes two calls.
        /// </summary>
        internal static BOOL EscapeCommFunction(
            global::System.Runtime.InteropServices.SafeHandle hFile, 
            ESCAPE_COMM_FUNCTION dwFunc)
        {
            var hFileAddRef = false;
            try
            {
                Windows.Win32.Foundation.HANDLE hFileLocal = default;

                if (hFile is not null)
                {
                    hFile.DangerousAddRef(ref hFileAddRef);
                    hFileLocal = (Windows.Win32.Foundation.HANDLE)hFile.DangerousGetHandle();
                }
                else
                {
                    hFileLocal = default;
                }
                return EscapeCommFunction(hFileLocal, dwFunc);
            }
            finally
            {
                if (hFileAddRef)
                {
                    hFile.DangerousRelease();
                }
            }
        }

        /// <summary>
        /// The mask is a ref variable, so the same storage carries the reported events back. The
        /// OVERLAPPED pointer is passed as given: null when the handle was not opened for
        /// overlapped I/O.
        /// </summary>
        internal static unsafe BOOL WaitCommEvent(
            global::System.Runtime.InteropServices.SafeHandle hFile, 
            ref COMM_EVENT_MASK lpEvtMask, 
            OVERLAPPED* lpOverlapped)
        {
            var hFileAddRef = false;
            try
            {
                fixed (COMM_EVENT_MASK* lpEvtMaskLocal = &lpEvtMask)
                {
                    Windows.Win32.Foundation.HANDLE hFileLocal = default;

                    if (hFile is not null)
                    {
                        hFile.DangerousAddRef(ref hFileAddRef);
                        hFileLocal = (Windows.Win32.Foundation.HANDLE)hFile.DangerousGetHandle();
                    }
                    else
                    {
                        hFileLocal = default;
                    }
                    return WaitCommEvent(hFileLocal, lpEvtMaskLocal, lpOverlapped);
                }
            }
            finally
            {
                if (hFileAddRef)
                {
                    hFile.DangerousRelease();
                }
            }
        }

        /// <summary>
        /// Both output pointers pass through unchanged, so either may be null; only the handle is
        /// borrowed.
        /// </summary>
        internal static unsafe BOOL ClearCommError(
            global::System.Runtime.InteropServices.SafeHandle hFile, 
            CLEAR_COMM_ERROR_FLAGS* lpErrors, 
            COMSTAT* lpStat)
        {
            var hFileAddRef = false;
            try
            {
                Windows.Win32.Foundation.HANDLE hFileLocal = default;

                if (hFile is not null)
                {
                    hFile.DangerousAddRef(ref hFileAddRef);
                    hFileLocal = (Windows.Win32.Foundation.HANDLE)hFile.DangerousGetHandle();
                }
                else
                {
                    hFileLocal = default;
                }
                return ClearCommError(hFileLocal, lpErrors, lpStat);
            }
            finally
            {
                if (hFileAddRef)
                {
                    hFile.DangerousRelease();
                }
            }
        }

        /// <summary>
        /// Unlike the extern, the two flags are plain bool, so a call passing null for both the
        /// attributes and the name binds to this overload. A null name makes an unnamed event.
        /// The SafeFileHandle owns the event and closes it on dispose.
        /// </summary>
        internal static unsafe global::Microsoft.Win32.SafeHandles.SafeFileHandle CreateEvent(
            SECURITY_ATTRIBUTES? lpEventAttributes, 
            bool bManualReset, 
            bool bInitialState, 
            string lpName)
        {
            // fixed on a string gives a pointer to its first character, and the string is
            // null-terminated, so it can go straight to the import as a PCWSTR; a null string
            // gives a null pointer.
            fixed (char* lpNameLocal = lpName)
            {
                // The nullable struct is copied into a local so its address can be taken; that
                // address is passed only when a value was supplied, else null.
                var lpEventAttributesLocal = lpEventAttributes.GetValueOrDefault();
                var handle = CreateEvent(lpEventAttributes.HasValue ? &lpEventAttributesLocal : null, bManualReset, bInitialState, lpNameLocal);
                // CreateEvent returns zero on failure, and SafeFileHandle treats zero as invalid,
                // so a failure shows up as IsInvalid rather than an exception.
                return new global::Microsoft.Win32.SafeHandles.SafeFileHandle(handle, ownsHandle: true);
            }
        }

        /// <summary>
        /// A failed open gives a SafeFileHandle with IsInvalid set, since the native call returns
        /// INVALID_HANDLE_VALUE.
        /// </summary>
        internal static unsafe global::Microsoft.Win32.SafeHandles.SafeFileHandle CreateFile(
            string lpFileName, 
            FILE_ACCESS_FLAGS dwDesiredAccess, 
            FILE_SHARE_MODE dwShareMode, 
            SECURITY_ATTRIBUTES? lpSecurityAttributes, 
            FILE_CREATION_DISPOSITION dwCreationDisposition, 
            FILE_FLAGS_AND_ATTRIBUTES dwFlagsAndAttributes, 
            global::System.Runtime.InteropServices.SafeHandle hTemplateFile)
        {
            var hTemplateFileAddRef = false;
            try
            {
                fixed (char* lpFileNameLocal = lpFileName)
                {
                    var lpSecurityAttributesLocal = lpSecurityAttributes.GetValueOrDefault();
                    Windows.Win32.Foundation.HANDLE hTemplateFileLocal = default;

                    // A null template becomes a zero HANDLE, meaning the new file copies no
                    // attributes from another file.
                    if (hTemplateFile is not null)
                    {
                        hTemplateFile.DangerousAddRef(ref hTemplateFileAddRef);
                        hTemplateFileLocal = (Windows.Win32.Foundation.HANDLE)hTemplateFile.DangerousGetHandle();
                    }
                    else
                    {
                        hTemplateFileLocal = default;
                    }
                    var handle = CreateFile(lpFileNameLocal, dwDesiredAccess, dwShareMode, lpSecurityAttributes.HasValue ? &lpSecurityAttributesLocal : null, dwCreationDisposition, dwFlagsAndAttributes, hTemplateFileLocal);
                    // ownsHandle true means disposing the returned handle closes the file; the
                    // template keeps its own owner and only the reference taken above is released
                    // in finally.
                    return new global::Microsoft.Win32.SafeHandles.SafeFileHandle(handle, ownsHandle: true);
                }
            }
            finally
            {
                if (hTemplateFileAddRef)
                {
                    hTemplateFile.DangerousRelease();
                }
            }
        }

        /// <summary>
        /// The OVERLAPPED is taken by reference, because its address names the operation to
        /// cancel: it must be the variable that started the operation, not a copy.
        /// </summary>
        internal static unsafe BOOL CancelIoEx(
            global::System.Runtime.InteropServices.SafeHandle hFile, 
            in OVERLAPPED lpOverlapped)
        {
            var hFileAddRef = false;
            try
            {
                // The pinned address is compared by Windows with the OVERLAPPED address of each
                // pending operation on hFile.
                fixed (OVERLAPPED* lpOverlappedLocal = &lpOverlapped)
                {
                    Windows.Win32.Foundation.HANDLE hFileLocal = default;

                    if (hFile is not null)
                    {
                        hFile.DangerousAddRef(ref hFileAddRef);
                        hFileLocal = (Windows.Win32.Foundation.HANDLE)hFile.DangerousGetHandle();
                    }
                    else
                    {
                        hFileLocal = default;
                    }
                    // Fails with ERROR_NOT_FOUND when no matching operation is pending, for
                    // example because it already completed.
                    return CancelIoEx(hFileLocal, lpOverlappedLocal);
                }
            }
            finally
            {
                if (hFileAddRef)
                {
                    hFile.DangerousRelease();
                }
            }
        }
    }
}

namespace Windows.Win32.Foundation
{
    /// <summary>
    /// A one-byte wrapper with a byte's layout, so it can sit in native structs; converting to byte
    /// is implicit, and from byte it is explicit.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    [DebuggerDisplay("{Value}")]
    internal readonly struct CHAR : IEquatable<CHAR>
    {
        internal readonly byte Value;
        
        internal CHAR(byte value)
        {
            Value = value;
        }
        
        public static implicit operator byte(CHAR value) => value.Value;
        
        public static explicit operator CHAR(byte value) => new CHAR(value);
        
        public static bool operator ==(CHAR left, CHAR right) => left.Value == right.Value;
        
        public static bool operator !=(CHAR left, CHAR right) => !(left == right);
        
        public bool Equals(CHAR other) => Value == other.Value;
        
        public override bool Equals(object? obj) => obj is CHAR other && Equals(other);
        
        public override int GetHashCode() => Value.GetHashCode();
    }


    /// <summary>
    /// Wraps a pointer-sized native handle; one IntPtr field under sequential layout keeps it the
    /// size of the native type, so it passes to the imports as is.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    [DebuggerDisplay("{Value}")]
    internal readonly struct HANDLE : IEquatable<HANDLE>
    {
        internal readonly IntPtr Value;
        
        internal HANDLE(IntPtr value)
        {
            Value = value;
        }
        
        /// <summary>
        /// Checks only for zero, so an INVALID_HANDLE_VALUE of -1 gives false here.
        /// </summary>
        internal bool IsNull => Value == (IntPtr)(0);
        
        public static implicit operator IntPtr(HANDLE value) => value.Value;
        
        /// <summary>
        /// Converting from IntPtr needs an explicit cast, which the SafeHandle overloads above
        /// apply to DangerousGetHandle.
        /// </summary>
        public static explicit operator HANDLE(IntPtr value) => new HANDLE(value);
        
        public static bool operator ==(HANDLE left, HANDLE right) => left.Value == right.Value;
        
        public static bool operator !=(HANDLE left, HANDLE right) => !(left == right);
        
        public bool Equals(HANDLE other) => Value == other.Value;
        
        public override bool Equals(object? obj) => obj is HANDLE other && Equals(other);
        
        public override int GetHashCode() => Value.GetHashCode();
    }

    /// <summary>
    /// Pointer to a constant null-terminated UTF-16 string; nothing here allocates or frees the
    /// memory it points to.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    [DebuggerDisplay("{DebuggerDisplay}")]
    internal readonly unsafe struct PCWSTR : IEquatable<PCWSTR>
    {
        internal readonly char* Value;
        
        internal PCWSTR(char* value)
        {
            Value = value;
        }
        
        /// <summary>
        /// Getting the raw pointer back needs an explicit cast, while char* and PWSTR convert
        /// implicitly; that is how fixed char* locals in CreateFile and CreateEvent reach the
        /// imports.
        /// </summary>
        public static explicit operator char*(PCWSTR value) => value.Value;
        
        public static implicit operator PCWSTR(char* value) => new PCWSTR(value);
        
        public static implicit operator PCWSTR(PWSTR value) => new PCWSTR(value.Value);
        
        public bool Equals(PCWSTR other) => Value == other.Value;
        
        public override bool Equals(object? obj) => obj is PCWSTR other && Equals(other);
        
        /// <summary>
        /// Hashes the low 32 bits of the address, and Equals compares addresses, so equal text at
        /// two addresses counts as unequal.
        /// </summary>
        public override int GetHashCode() => unchecked((int)Value);
        
        /// <summary>
        /// Walks the memory to the first zero char on every call, so the cost grows with the
        /// string. A pointer to "COM3" followed by a zero gives 4, and a null pointer gives 0.
        /// </summary>
        internal int Length
        {
            get
            {
                if (Value == null)
                {
                    return 0;
                }
        
                char* end = Value;
                while (*end != 0)
                {
                    end++;
                }
        
                // checked turns a count above int.MaxValue into an OverflowException instead of a
                // wrapped negative length.
                return checked((int)(end - Value));
            }
        }
        
        /// <summary>
        /// A null pointer gives null, not an empty string; otherwise the chars up to the terminator
        /// are copied into a new managed string.
        /// </summary>
        public override string? ToString()
        {
            if (Value == null)
            {
                return null;
            }
        
            return new string(Value);
        }
        
        /// <summary>
        /// Lets the debugger show the pointed-to text instead of the address.
        /// </summary>
        private string? DebuggerDisplay => ToString();

        /// <summary>
        /// Views the native chars in place, without copying and without the terminator; a null
        /// pointer gives an empty span.
        /// </summary>
        internal ReadOnlySpan<char> AsSpan()
        {
            if (Value == null)
            {
                return default;
            }
        
            return new ReadOnlySpan<char>(Value, Length);
        }
    }

    /// <summary>
    /// Same as PCWSTR but for writable strings: the char* conversion is implicit both ways, == and
    /// != compare addresses, and AsSpan returns a writable span.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    [DebuggerDisplay("{Value}")]
    internal readonly unsafe struct PWSTR : IEquatable<PWSTR>
    {
        internal readonly char* Value;
        
        internal PWSTR(char* value)
        {
            Value = value;
        }
        
        public static implicit operator char*(PWSTR value) => value.Value;
        
        public static implicit operator PWSTR(char* value) => new PWSTR(value);
        
        public static bool operator ==(PWSTR left, PWSTR right) => left.Value == right.Value;
        
        public static bool operator !=(PWSTR left, PWSTR right) => !(left == right);
        
        public bool Equals(PWSTR other) => Value == other.Value;
        
        public override bool Equals(object? obj) => obj is PWSTR other && Equals(other);
        
        public override int GetHashCode() => unchecked((int)Value);
        
        internal int Length
        {
            get
            {
                if (Value == null)
                {
                    return 0;
                }
        
                char* end = Value;
                while (*end != 0)
                {
                    end++;
                }
        
                return checked((int)(end - Value));
            }
        }

        public override string? ToString()
        {
            if (Value == null)
            {
                return null;
            }
        
            return new string(Value);
        }

        /// <summary>
        /// Writes through this span change the native buffer directly; its length stops before the
        /// terminator, so the terminator cannot be overwritten through it.
        /// </summary>
        internal Span<char> AsSpan()
        {
            if (Value == null)
            {
                return default;
            }
        
            return new Span<char>(Value, Length);
        }
    }
}

namespace Windows.Win32.Devices.Communication
{
    /// <summary>
    /// Mirrors the status record that ClearCommError fills: flag bits in _bitfield first, then the
    /// two queue counts, in native field order.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct COMSTAT
    {
        internal uint _bitfield;

        /// <summary>
        /// Bytes received by the driver but not yet read by ReadFile.
        /// </summary>
        internal uint cbInQue;

        /// <summary>
        /// Bytes still waiting to be transmitted.
        /// </summary>
        internal uint cbOutQue;

        /// <summary>
        /// Each flag reads one bit of _bitfield: a value of 0b101 gives CtsHold and RlsdHold true
        /// and DsrHold false.
        /// </summary>
        public bool CtsHold
        {
            get => ((_bitfield >> 0) & 0x1) != 0;
        }

        public bool DsrHold
        {
            // Bit 1: transmission is waiting for the DSR signal.
            get => ((_bitfield >> 1) & 0x1) != 0;
        }

        public bool RlsdHold
        {
            // Bit 2: transmission is waiting for the receive-line-signal-detect signal.
            get => ((_bitfield >> 2) & 0x1) != 0;
        }
    }
}
