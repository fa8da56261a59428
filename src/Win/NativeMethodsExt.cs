/*
 * Gives code outside NativeMethods a public entry point to the volume-information query: one
 * static method forwards every argument unchanged and returns the call's result.
 */
using Microsoft.Win32;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Versioning;
using System.Text;

namespace SELVEREN.Common.Win
{
    public static class NativeMethodsExt
    {
        /// <summary>
        /// The ref values and both StringBuilders pass straight through, so whatever the callee
        /// writes into them reaches the caller.
        /// </summary>
        public static long GetVolumeInformation(string? pathName, StringBuilder volumeNameBuffer, uint volumeNameSize, ref uint volumeSerialNumber, ref uint maximumComponentLength, ref uint fileSystemFlags, StringBuilder fileSystemNameBuffer, uint fileSystemNameSize) 
            => NativeMethods.GetVolumeInformation(pathName, volumeNameBuffer, volumeNameSize, ref volumeSerialNumber, ref maximumComponentLength, ref fileSystemFlags, fileSystemNameBuffer, fileSystemNameSize);
    }
}
