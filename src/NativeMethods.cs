/*
 * Declares the Windows platform calls the library uses: a WinINet query for the machine's internet
 * connection state, and a kernel32 query for details of a disk volume, such as its serial number.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace SELVEREN.Common
{
	/// <summary>
	/// Marked as flags so that one returned value can combine several states, for example LAN plus
	/// configured gives 0x2 | 0x40 = 0x42.
	/// </summary>
	[Flags]
	enum InternetConnectionState : int
	{
		INTERNET_CONNECTION_MODEM = 0x1,
		INTERNET_CONNECTION_LAN = 0x2,
		INTERNET_CONNECTION_PROXY = 0x4,
		INTERNET_RAS_INSTALLED = 0x10,
		INTERNET_CONNECTION_OFFLINE = 0x20,
		INTERNET_CONNECTION_CONFIGURED = 0x40
	}

	static class NativeMethods
	{
		[DllImport("WININET", CharSet = CharSet.Auto)]
		internal static extern bool InternetGetConnectedState(ref InternetConnectionState lpdwFlags, int dwReserved);


		/// <summary>
		/// Each buffer-size argument should match the capacity of the StringBuilder passed next to
		/// it.
		/// </summary>
		[DllImport("kernel32.dll")]
		internal static extern long GetVolumeInformation(string pathName,
		                                                 StringBuilder volumeNameBuffer,
		                                                 uint volumeNameSize,
		                                                 out uint volumeSerialNumber,
		                                                 out uint maximumComponentLength,
		                                                 out uint fileSystemFlags,
		                                                 StringBuilder fileSystemNameBuffer,
		                                                 uint fileSystemNameSize);
	}
}
