namespace SELVEREN.Common
{
    /// <summary>
    /// The endian byte order that we read and write bytes in.
    /// </summary>
    public enum Endianness
    {
        /// <summary>
        /// Big is zero, so an unset Endianness value means Big.
        /// </summary>
        Big,
        Little
    };
}
