using System;

namespace SELVEREN.Common
{
    /// <summary>
    /// BitConverter that writes in a given byte order rather than the machine's.
    /// </summary>
    public static class EndianAwareBitConverter
    {
        public static byte[] GetBytes(uint value, Endianness endianness)
        {
            var bytes = BitConverter.GetBytes(value);
            if (BitConverter.IsLittleEndian != (endianness == Endianness.Little))
                Array.Reverse(bytes);
            return bytes;
        }
    }
}
