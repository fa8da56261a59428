using System;

namespace Windows.Win32.Storage.FileSystem
{
    [Flags]
    internal enum FILE_ACCESS_FLAGS : uint
    {
        FILE_READ_DATA = 0x00000001u,
        FILE_WRITE_DATA = 0x00000002u,
        FILE_APPEND_DATA = 0x00000004u,
        FILE_READ_EA = 0x00000008u,
        FILE_WRITE_EA = 0x00000010u,
        FILE_READ_ATTRIBUTES = 0x00000080u,
        FILE_WRITE_ATTRIBUTES = 0x00000100u,
        READ_CONTROL = 0x00020000u,
        SYNCHRONIZE = 0x00100000u,
    }

    [Flags]
    internal enum FILE_SHARE_MODE : uint
    {
        FILE_SHARE_NONE = 0x00000000u,
    }

    /// <summary>
    /// Values passed directly to CreateFile, so the numbers must stay as defined by the native API.
    /// </summary>
    internal enum FILE_CREATION_DISPOSITION : uint
    {
        OPEN_EXISTING = 3u,
    }

    [Flags]
    internal enum FILE_FLAGS_AND_ATTRIBUTES : uint
    {
        FILE_FLAG_OVERLAPPED = 0x40000000u,
    }
}
